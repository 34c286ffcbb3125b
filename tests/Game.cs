// The game's part in the tests: starts the mod once from the repository's root, with settings in a temporary folder,
// and draws colonists through the game's drawer, which Harmony hands to the mod.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using ColoredMoodBar13;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ColoredMoodBar13.Tests
{
    /// <summary>
    /// Tests share static state (Main.Settings, Find, GUI.Drawn), hence the assembly-wide ban on
    /// parallel tests.
    /// </summary>
    public static class Game
    {
        public static readonly Map Map = new Map();
        private static int nextId = 1;

        static Game()
        {
            // A fresh temporary folder per run, so settings never mix with another run's.
            GenFilePaths.ConfigFolderPath = Path.Combine(Path.GetTempPath(), "ColoredMoodBarTests" + Guid.NewGuid().ToString("N"));
            var root = AppContext.BaseDirectory;
            // Walks up from the build output to the folder holding About/About.xml; past the drive
            // root GetDirectoryName gives null and Path.Combine throws.
            while (!File.Exists(Path.Combine(root, "About", "About.xml")))
            {
                root = Path.GetDirectoryName(root);
            }
            LoadedModManager.LoadAllActiveMods(new ModContentPack(root, typeof(MoodPatchMod).Assembly));
            Find.CurrentMap = Map;
        }

        // Back to a fresh game: default settings, nothing selected, and the mod started again.
        public static void Reset()
        {
            var defaults = new MoodPatchSettings();
            // Defaults are copied into the existing Main.Settings instance instead of replacing
            // it; DeclaredOnly leaves inherited fields untouched.
            foreach (var field in typeof(MoodPatchSettings).GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            {
                field.SetValue(Main.Settings, field.GetValue(defaults));
            }
            Find.Selector.SelectedObjects.Clear();
            Find.CurrentMap = Map;
            Restart();
        }

        // Runs the mod's start again, with these other mods active and no others.
        public static void Restart(params string[] otherMods)
        {
            // Unpatching first keeps the rerun of Main from patching the same methods twice.
            new Harmony("LanraVio.ColoredMoodBar13").UnpatchAll("LanraVio.ColoredMoodBar13");
            ModsConfig.ActiveModIds.RemoveWhere(id => id != LoadedModManager.GetMod<MoodPatchMod>().Content.PackageId);
            ModsConfig.ActiveModIds.UnionWith(otherMods);
            RunMainAgain();
        }

        // Reflection runs a static constructor only once; a call of it in IL runs its body again.
        private static readonly Action RunMainAgain = CallStaticConstructor(typeof(Main));

        private static Action CallStaticConstructor(Type type)
        {
            // Owned by the type's module and skipping visibility checks, so it may call the type
            // initializer; a type without a static constructor gives null here, and Emit throws.
            var method = new DynamicMethod("RunAgain", null, Type.EmptyTypes, type.Module, true);
            var il = method.GetILGenerator();
            il.Emit(OpCodes.Call, type.TypeInitializer);
            il.Emit(OpCodes.Ret);
            return (Action)method.CreateDelegate(typeof(Action));
        }

        public static Pawn Colonist(float mood)
        {
            // nextId is already raised when the label is built, so the colonist with id 1 is
            // labelled "Colonist2"; ids never reset between tests.
            var pawn = new Pawn { thingIDNumber = nextId++, LabelShortCap = "Colonist" + nextId, Faction = new Faction { IsPlayer = true } };
            pawn.needs.mood.CurLevel = mood;
            return pawn;
        }

        public static List<GUI.DrawCall> Draw(Pawn pawn, bool highlight = false, Rect? rect = null)
        {
            GUI.Drawn.Clear();
            new ColonistBarColonistDrawer().DrawColonist(rect ?? new Rect(24f, 8f, 48f, 48f), pawn, Map, highlight, false);
            // A copy, so the next draw's clearing of GUI.Drawn leaves it intact.
            return GUI.Drawn.ToList();
        }

        // One frame of the settings page, in a window tall enough to hold it; the event is a click at a point, or none.
        public static List<GUI.DrawCall> SettingsPage(Vector2? click = null)
        {
            GUI.Drawn.Clear();
            Event.current = click == null ? new Event() : new Event { type = EventType.MouseDown, mousePosition = click.Value };
            LoadedModManager.GetMod<MoodPatchMod>().DoSettingsWindowContents(new Rect(0f, 0f, 800f, 2000f));
            // Cleared again so the click cannot reach a later frame.
            Event.current = new Event();
            return GUI.Drawn.ToList();
        }

        // Clicks the control with this label in the frame drawn before, at this share of its width.
        public static List<GUI.DrawCall> Click(this List<GUI.DrawCall> frame, string label, float at = 0.5f, string after = null)
        {
            // after skips to an earlier draw when a label repeats; if after is not found,
            // FindIndex gives -1 and nothing is skipped; First throws if the label is absent.
            var rect = frame.Skip(after == null ? 0 : frame.FindIndex(c => c.What == after)).First(c => c.What == label).Rect;
            return SettingsPage(new Vector2(rect.x + rect.width * at, rect.center.y));
        }

        /// <summary>
        /// Throws unless exactly one draw used this texture.
        /// </summary>
        public static GUI.DrawCall Drawn(this List<GUI.DrawCall> calls, Texture texture) => calls.Single(c => c.Texture == texture);
    }
}
