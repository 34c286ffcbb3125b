// The game's part in the tests: starts the mod once from the repository's root, with settings in a temporary folder,
// and draws colonists through the game's drawer, which Harmony hands to the mod.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ColoredMoodBar13;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ColoredMoodBar13.Tests
{
    public static class Game
    {
        public static readonly string Root;
        public static readonly Map Map = new Map();
        private static int nextId = 1;

        static Game()
        {
            GenFilePaths.ConfigFolderPath = Path.Combine(Path.GetTempPath(), "ColoredMoodBarTests" + Guid.NewGuid().ToString("N"));
            Root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(Root, "About", "About.xml")))
            {
                Root = Path.GetDirectoryName(Root);
            }
            LoadedModManager.LoadAllActiveMods(new ModContentPack(Root, typeof(MoodPatchMod).Assembly));
            Find.CurrentMap = Map;
        }

        // Back to a fresh game: default settings, nothing selected, caches cleared through the game's MarkColonistsDirty.
        public static void Reset()
        {
            var defaults = new MoodPatchSettings();
            foreach (var field in typeof(MoodPatchSettings).GetFields())
            {
                field.SetValue(Main.Settings, field.GetValue(defaults));
            }
            Find.Selector.SelectedObjects.Clear();
            Find.CurrentMap = Map;
            Find.ColonistBar.MarkColonistsDirty();
        }

        // Runs the mod's start again, with these other mods active and no others.
        public static void Restart(params string[] otherMods)
        {
            new Harmony("LanraVio.ColoredMoodBar13").UnpatchAll("LanraVio.ColoredMoodBar13");
            ModsConfig.ActiveModIds.RemoveWhere(id => id != LoadedModManager.GetMod<MoodPatchMod>().Content.PackageId);
            ModsConfig.ActiveModIds.UnionWith(otherMods);
            typeof(Main).TypeInitializer.Invoke(null, null);
        }

        public static Pawn Colonist(float mood)
        {
            var pawn = new Pawn { thingIDNumber = nextId++, LabelShortCap = "Colonist" + nextId, Faction = new Faction { IsPlayer = true } };
            pawn.needs.mood.CurLevel = mood;
            return pawn;
        }

        public static List<GUI.DrawCall> Draw(Pawn pawn, bool highlight = false, Rect? rect = null)
        {
            GUI.Drawn.Clear();
            new ColonistBarColonistDrawer().DrawColonist(rect ?? new Rect(24f, 8f, 48f, 48f), pawn, Map, highlight, false);
            return GUI.Drawn.ToList();
        }

        public static GUI.DrawCall Drawn(this List<GUI.DrawCall> calls, Texture texture) => calls.Single(c => c.Texture == texture);
    }
}
