/*
 * Checks the mod's start and one colonist drawn on the vanilla bar. The start must load the
 * settings into Main.Settings, write their file and fill the textures with the settings' colors.
 * It must also load the named textures without logging errors and add prefixes to the bar drawer
 * and to MarkColonistsDirty. The drawing test then checks the background, the mood fill, the
 * portrait, the label and the selection brackets, and after a corpse is set, the dead marker.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;
using Xunit;

namespace ColoredMoodBar13.Tests
{
    public class StartAndDrawTests
    {
        public StartAndDrawTests() => Game.Reset();

        [Fact]
        public void StartLoadsSettingsBuildsTexturesAndPatchesTheColonistBar()
        {
            var mod = LoadedModManager.GetMod<MoodPatchMod>();
            // Main.Settings must be the same object the mod holds, so changes made on the settings
            // page reach the drawing.
            Assert.Same(mod.GetSettings<MoodPatchSettings>(), Main.Settings);
            Assert.True(File.Exists(LoadedModManager.GetSettingsFilename(mod.Content.PackageId, typeof(MoodPatchSettings))));
            // Each fill texture is a plain color, so one pixel shows whether it was built from the
            // setting.
            Assert.Equal(Main.Settings.Extreme, Main.extremeBreakTex.GetPixel(0, 0));
            Assert.Equal(Main.Settings.Happy, Main.happyTex.GetPixel(0, 0));
            Assert.Equal("ColoredMoodBar/heart", Main.heart.name);
            Assert.Equal("UI/Icons/ColonistBar/Idle", Main.Icon_Idle.name);
            Assert.Empty(Log.Errors);
            Assert.Contains(Harmony.GetPatchInfo(AccessTools.Method(typeof(ColonistBarColonistDrawer), "DrawColonist")).Prefixes,
                p => p.PatchMethod.Name == nameof(MoodPatch.CGColonistBarColonistDrawerPrefix));
            Assert.Contains(Harmony.GetPatchInfo(AccessTools.Method(typeof(ColonistBar), "MarkColonistsDirty")).Prefixes,
                p => p.PatchMethod.Name == nameof(MoodPatch.CGMarkColonistsDirty));
        }

        [Fact]
        public void DrawnColonistHasMoodFillPortraitLabelHighlightAndBrackets()
        {
            var pawn = Game.Colonist(0.3f);
            Find.Selector.SelectedObjects.Add(pawn);
            var drawn = Game.Draw(pawn, highlight: true);

            Assert.Equal(new Rect(24f, 8f, 48f, 48f), drawn.Drawn(ColonistBar.BGTex).Rect);
            var fill = drawn.Drawn(Main.minorBreakTex).Rect;
            // The fill ends 2 above the entry's bottom at 8 + 48 = 56. Its height scales 44, the
            // 48 height less 4, by the mood: 44 × 0.3 = 13.2.
            Assert.Equal(56f - 2f, fill.yMax, 3);
            Assert.Equal(44f * 0.3f, fill.height, 3);
            Assert.Contains(drawn, c => c.What.StartsWith($"portrait of {pawn.LabelShortCap} "));
            Assert.Contains(drawn, c => c.What == pawn.LabelShortCap);
            Assert.Contains(drawn, c => c.What == "texture 48x48" && c.Rect == new Rect(24f, 8f, 48f, 48f));
            // The pawn was selected above, so four selection brackets are drawn, one per texture
            // draw.
            Assert.Equal(4, drawn.Count(c => c.Texture == SelectionDrawerUtility.SelectedTexGUI));
            Assert.DoesNotContain(drawn, c => c.Texture == Main.DeadColonistTex);

            // Setting a corpse makes the pawn draw as dead. MarkColonistsDirty drops the bar's
            // cached state so the next draw sees the change.
            pawn.Corpse = new Corpse();
            Main.Settings.AltLabel = false;
            Find.ColonistBar.MarkColonistsDirty();
            drawn = Game.Draw(pawn);
            Assert.Equal(new Rect(24f, 8f, 48f, 48f), drawn.Drawn(Main.DeadColonistTex).Rect);
            // With AltLabel off, no gray background is drawn behind the label, but the label is
            // still drawn.
            Assert.DoesNotContain(drawn, c => c.Texture == TexUI.GrayTextBG);
            Assert.Contains(drawn, c => c.What == pawn.LabelShortCap);
        }
    }
}
