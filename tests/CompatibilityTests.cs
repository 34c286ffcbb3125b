/*
 * Checks how the mod behaves alongside three other colony bar mods, identified only by their ids.
 * With those ids active, drawing through their drawers must still show this mod's mood fill next
 * to their badges and job labels. With only this mod active, their drawers stay unpatched and
 * nothing of theirs is drawn. Each test starts from Game.Reset, which reruns the mod's start with
 * no other mods active.
 */
using System.Linq;
using HarmonyLib;
using RimWorld;
using TacticalGroups;
using UnityEngine;
using Verse;
using Verse.AI;
using Xunit;

namespace ColoredMoodBar13.Tests
{
    public class CompatibilityTests
    {
        public CompatibilityTests() => Game.Reset();

        private static readonly Rect Entry = new Rect(24f, 8f, 48f, 48f);

        [Fact]
        public void ColonyGroupsDrawersPawnBadgesAndJobInBarDrawThroughTheMod()
        {
            // Restart removes the mod's patches, makes these three ids the only other active mods
            // and runs Main's start again, so its patching sees them.
            Game.Restart("derekbickley.ltocolonygroupsfinal", "saucypigeon.pawnbadge", "dark.jobinbar");
            var pawn = Game.Colonist(0.3f);
            pawn.jobs.curJob = new Job { def = JobDefOf.Wait_Combat };
            // The portrait width asserted below is recorded during this draw at height 40; the
            // height goes back to 46 right after so later draws don't use 40.
            TacticalGroupsSettings.PawnBoxHeight = 40f;
            GUI.Drawn.Clear();
            new TacticalGroups_ColonistBarColonistDrawer().DrawColonist(Entry, pawn, Game.Map, false, false);
            TacticalGroupsSettings.PawnBoxHeight = 46f;
            Assert.Contains(GUI.Drawn, c => c.Texture == Main.minorBreakTex);
            Assert.Equal(38f, GUI.Drawn.Single(c => c.What.StartsWith("portrait of")).Rect.width);
            Assert.Contains(GUI.Drawn, c => c.What == pawn.LabelShortCap);
            Assert.Contains(GUI.Drawn, c => c.What == "UI/Icons/Badge");
            Assert.Contains(GUI.Drawn, c => c.What == "Wait_Combat");

            GUI.Drawn.Clear();
            // A collapsed group draws the mood fill but no name label, and it stores the pawn's
            // mood under its id in GroupMoodCache.
            new ColonistGroup { ShowExpanded = false }.DrawColonist(Entry, pawn, Game.Map, false);
            Assert.Contains(GUI.Drawn, c => c.Texture == Main.minorBreakTex);
            Assert.DoesNotContain(GUI.Drawn, c => c.What == pawn.LabelShortCap);
            Assert.True(Main.GroupMoodCache.ContainsKey(pawn.thingIDNumber));

            var bar = new TacticalColonistBar();
            // This call has to both clear GroupMoodCache and leave the bar's entries marked dirty.
            bar.MarkColonistsDirty();
            Assert.Empty(Main.GroupMoodCache);
            Assert.True(bar.EntriesDirty);
        }

        [Fact]
        public void InactiveModsAreNeitherPatchedNorCalled()
        {
            // Reset left no other mod active, so neither drawer of the other mods may carry a
            // patch.
            Assert.Null(Harmony.GetPatchInfo(AccessTools.Method(typeof(TacticalGroups_ColonistBarColonistDrawer), "DrawColonist")));
            Assert.Null(Harmony.GetPatchInfo(AccessTools.Method(typeof(ColonistGroup), "DrawColonist")));
            var pawn = Game.Colonist(0.3f);
            pawn.jobs.curJob = new Job { def = JobDefOf.Wait_Combat };
            var drawn = Game.Draw(pawn);
            Assert.DoesNotContain(drawn, c => c.What == "UI/Icons/Badge" || c.What == "Wait_Combat");
        }
    }
}
