/*
 * Sets the mod up once at game startup. The static constructor reads the mod's settings, turns the
 * six mood colours into solid textures, loads the status and colonist bar icons, and patches the
 * game's colonist bar drawing and its MarkColonistsDirty with prefixes from MoodPatch. When Colony
 * Groups is active, its own bar drawer, group windows and bar get the same prefixes. The static
 * dictionaries are caches that the patches share, and the tests find MoodCache empty after
 * MarkColonistsDirty. Settings must be loaded before the textures, since those are built from its
 * colours.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;

namespace ColoredMoodBar13
{
    /// <summary>
    /// The attribute makes the game run the static constructor once at startup, after mods are
    /// loaded, so GetMod can find MoodPatchMod.
    /// </summary>
    [StaticConstructorOnStartup]
    public static class Main
    {
        /// <summary>
        /// Filled by the static constructor and null before it runs.
        /// </summary>
        public static MoodPatchSettings Settings;

        /// <summary>
        /// Per-colonist mood data keyed by Pawn.thingIDNumber; the tests read an entry right after
        /// a draw.
        /// </summary>
        public static Dictionary<int, MoodCache> MoodCache = new Dictionary<int, MoodCache>();
        public static Dictionary<int, MoodCache> GroupMoodCache = new Dictionary<int, MoodCache>();
        public static Dictionary<long, LoveRelation> LoveRelations = new Dictionary<long, LoveRelation>();
        /// <summary>
        /// Keyed by Rect, whose equality compares x, y, width and height, so two entries at the
        /// same place and size share one value.
        /// </summary>
        public static Dictionary<Rect, TextureCache> TextureCache = new Dictionary<Rect, TextureCache>();
        public static Dictionary<string, string> pawnLabelsCache = new Dictionary<string, string>();
        public static Vector2[] bracketLocs = new Vector2[4];

        public static Texture2D extremeBreakTex;
        public static Texture2D majorBreakTex;
        public static Texture2D minorBreakTex;
        public static Texture2D neutralTex;
        public static Texture2D contentTex;
        public static Texture2D happyTex;

        public static Texture2D cryptosleep;
        public static Texture2D stork;
        public static Texture2D illness;
        public static Texture2D thermal;
        public static Texture2D bleeding;
        public static Texture2D male;
        public static Texture2D female;
        public static Texture2D neut;
        public static Texture2D rings;
        public static Texture2D heart;

        public static Texture2D Icon_FormingCaravan;
        public static Texture2D Icon_MentalStateAggro;
        public static Texture2D Icon_MentalStateNonAggro;
        public static Texture2D Icon_MedicalRest;
        public static Texture2D Icon_Sleeping;
        public static Texture2D Icon_Fleeing;
        public static Texture2D Icon_Attacking;
        public static Texture2D Icon_Idle;
        public static Texture2D Icon_Burning;
        public static Texture2D Icon_Inspired;
        public static Texture2D DeadColonistTex;

        /// <summary>
        /// Static initializers run before the constructor body, so this reads the game's portrait
        /// width once, before any patch is applied.
        /// </summary>
        public static float BaseIconAreaWidth = ColonistBarColonistDrawer.PawnTextureSize.x;
        public static float BaseIconMaxSize = 20f;

        // Extreme and major breaks begin at these shares of the MentalBreakThreshold stat
        public static float ExtremeBreakMoodFraction = 1f / 7f;
        /// <summary>
        /// With a MentalBreakThreshold of 0.35, extreme breaks begin below 0.05 (0.35 / 7) and
        /// major ones below 0.2 (0.35 × 4 / 7), as the tests' mood rows show.
        /// </summary>
        public static float MajorBreakMoodFraction = 4f / 7f;

        // Colony Groups
        public static Type CGModSettings;
        public static object CGModSettingsInstance;
        public static Type CGColonistBarColonistDrawer;

        // Pawn Badges
        public static bool BadgeActive;
        public static MethodInfo BadgePatchMethod;

        // Job In Bar
        public static bool JIBActive;
        public static MethodInfo JIBPatchMethod;

        static Main()
        {
            // GetSettings loads the saved settings or the defaults; every line below that reads
            // Settings depends on this one coming first.
            Settings = LoadedModManager.GetMod<MoodPatchMod>().GetSettings<MoodPatchSettings>();

            // The mood textures are made once, from the colours as loaded here.
            extremeBreakTex = SolidColorMaterials.NewSolidColorTexture(Settings.Extreme);
            majorBreakTex = SolidColorMaterials.NewSolidColorTexture(Settings.Major);
            minorBreakTex = SolidColorMaterials.NewSolidColorTexture(Settings.Minor);
            neutralTex = SolidColorMaterials.NewSolidColorTexture(Settings.Neutral);
            contentTex = SolidColorMaterials.NewSolidColorTexture(Settings.Content);
            happyTex = SolidColorMaterials.NewSolidColorTexture(Settings.Happy);

            // Icons from the mod's own texture folder; the ones below come from the game's
            // colonist bar set.
            cryptosleep = ContentFinder<Texture2D>.Get("ColoredMoodBar/cryptosleep");
            stork = ContentFinder<Texture2D>.Get("ColoredMoodBar/stork");
            illness = ContentFinder<Texture2D>.Get("ColoredMoodBar/illness");
            thermal = ContentFinder<Texture2D>.Get("ColoredMoodBar/thermal");
            bleeding = ContentFinder<Texture2D>.Get("ColoredMoodBar/bleeding");
            male = ContentFinder<Texture2D>.Get("ColoredMoodBar/male");
            female = ContentFinder<Texture2D>.Get("ColoredMoodBar/female");
            neut = ContentFinder<Texture2D>.Get("ColoredMoodBar/neut");
            rings = ContentFinder<Texture2D>.Get("ColoredMoodBar/rings");
            heart = ContentFinder<Texture2D>.Get("ColoredMoodBar/heart");

            Icon_FormingCaravan = ContentFinder<Texture2D>.Get("UI/Icons/ColonistBar/FormingCaravan");
            Icon_MentalStateAggro = ContentFinder<Texture2D>.Get("UI/Icons/ColonistBar/MentalStateAggro");
            Icon_MentalStateNonAggro = ContentFinder<Texture2D>.Get("UI/Icons/ColonistBar/MentalStateNonAggro");
            Icon_MedicalRest = ContentFinder<Texture2D>.Get("UI/Icons/ColonistBar/MedicalRest");
            Icon_Sleeping = ContentFinder<Texture2D>.Get("UI/Icons/ColonistBar/Sleeping");
            Icon_Fleeing = ContentFinder<Texture2D>.Get("UI/Icons/ColonistBar/Fleeing");
            Icon_Attacking = ContentFinder<Texture2D>.Get("UI/Icons/ColonistBar/Attacking");
            Icon_Idle = ContentFinder<Texture2D>.Get("UI/Icons/ColonistBar/Idle");
            Icon_Burning = ContentFinder<Texture2D>.Get("UI/Icons/ColonistBar/Burning");
            Icon_Inspired = ContentFinder<Texture2D>.Get("UI/Icons/ColonistBar/Inspired");
            DeadColonistTex = ContentFinder<Texture2D>.Get("UI/Misc/DeadColonist");

            // One Harmony instance with a fixed id owns every patch applied below.
            var harmony = new Harmony("LanraVio.ColoredMoodBar13");
            // The same prefix serves the game's drawer and, further down, Colony Groups' drawer,
            // so both bars go through one drawing path.
            harmony.Patch(AccessTools.Method(typeof(ColonistBarColonistDrawer), "DrawColonist"),
                new HarmonyMethod(typeof(MoodPatch), nameof(MoodPatch.CGColonistBarColonistDrawerPrefix)));
            // Patching this lets a dirty bar also clear the mod's caches; the tests call it to
            // force a fresh draw.
            harmony.Patch(AccessTools.Method(typeof(ColonistBar), "MarkColonistsDirty"),
                new HarmonyMethod(typeof(MoodPatch), nameof(MoodPatch.CGMarkColonistsDirty)));

            // Colony Groups draws the colonist bar and its group windows with its own drawers
            var colonyGroupsActive = ModsConfig.IsActive("derekbickley.ltocolonygroupsfinal");
            // Types are only looked up while Colony Groups is active, so both fields stay null
            // otherwise.
            CGModSettings = colonyGroupsActive ? AccessTools.TypeByName("TacticalGroups.TacticalGroupsSettings") : null;
            CGColonistBarColonistDrawer = colonyGroupsActive ? AccessTools.TypeByName("TacticalGroups.TacticalGroups_ColonistBarColonistDrawer") : null;
            if (colonyGroupsActive)
            {
                harmony.Patch(AccessTools.Method(CGColonistBarColonistDrawer, "DrawColonist"),
                    new HarmonyMethod(typeof(MoodPatch), nameof(MoodPatch.CGColonistBarColonistDrawerPrefix)));
                // Group windows draw colonists one at a time through this method, so they need
                // their own prefix.
                harmony.Patch(AccessTools.Method("TacticalGroups.ColonistGroup:DrawColonist"),
                    new HarmonyMethod(typeof(MoodPatch), nameof(MoodPatch.CGColonistGroupPrefix)));
                harmony.Patch(AccessTools.Method("TacticalGroups.TacticalColonistBar:MarkColonistsDirty"),
                    new HarmonyMethod(typeof(MoodPatch), nameof(MoodPatch.CGMarkColonistsDirty)));
            }

            // Pawn Badges and Job In Bar draw after the colonist, which the mod's prefix skips
            BadgeActive = ModsConfig.IsActive("saucypigeon.pawnbadge");
            // Each MethodInfo stays null when its mod is inactive.
            BadgePatchMethod = BadgeActive ? AccessTools.Method("RR_PawnBadge.RimWorld_ColonistBarColonistDrawer_DrawColonist:Postfix") : null;
            JIBActive = ModsConfig.IsActive("dark.jobinbar");
            JIBPatchMethod = JIBActive ? AccessTools.Method("JobInBar.ColonistBarColonistDrawer_DrawColonist_Patch:Postfix") : null;
        }

        // One id for a pair of pawns, whichever comes first
        public static long IntsToLong(int a, int b)
        {
            // The smaller id goes into the high 32 bits and the larger into the low 32, so (3, 1)
            // and (1, 3) both give 4294967299, and equal ids put the same value in both halves.
            // The uint cast keeps a negative id from sign-extending over the high half.
            return a < b ? ((long)a << 32) | (uint)b : ((long)b << 32) | (uint)a;
        }

        public static string GetVersion()
        {
            // Reports the version of the assembly this code runs in, that is, the mod's own DLL.
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }
}
