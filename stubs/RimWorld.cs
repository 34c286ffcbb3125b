// Stand-in for RimWorld's game code (RimWorld, RimWorld.Planet): the colonist bar, defs, factions and utilities that the
// mod calls, as plain data that the host sets and the plain rules the callers rely on.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RimWorld.Planet;
using UnityEngine;
using Verse;

namespace RimWorld
{
    public class ColonistBar
    {
        public static readonly Vector2 BaseSize = new Vector2(48f, 48f);
        public static readonly Texture2D BGTex = ContentFinder<Texture2D>.Get("UI/Widgets/DesButBG");
        public float Scale = 1f;
        public bool EntriesDirty;
        public Vector2 Size => BaseSize * Scale;
        public float SpaceBetweenColonistsHorizontal => 24f * Scale;
        /// <summary>
        /// Fixed at 1 here; the game lowers it where a message on screen overlaps the rect.
        /// </summary>
        public float GetEntryRectAlpha(Rect rect) => 1f;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MarkColonistsDirty() => EntriesDirty = true;
    }

    public class ColonistBarColonistDrawer
    {
        public static readonly Vector2 PawnTextureSize = new Vector2(ColonistBar.BaseSize.x - 2f, 75f);
        public static Vector3 PawnTextureCameraOffset = new Vector3(0f, 0f, 0.3f);

        // The game's own drawing of one colonist; the mod's prefix replaces it. Not inlined, so that a patch takes.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DrawColonist(Rect rect, Pawn colonist, Map pawnMap, bool highlight, bool reordering)
        {
            // Only the background and the portrait are drawn here; the game also draws the mood
            // level, label and status icons.
            GUI.DrawTexture(rect, ColonistBar.BGTex);
            GUI.DrawTexture(rect, PortraitsCache.Get(colonist, PawnTextureSize, Rot4.South, PawnTextureCameraOffset, 1.28205f));
        }
    }

    public static class PortraitsCache
    {
        private static readonly Dictionary<Pawn, RenderTexture> cache = new Dictionary<Pawn, RenderTexture>();
        private static int renders;

        /// <summary>
        /// Keyed by pawn alone, so later calls with another size, rotation, offset or zoom get the
        /// first texture; the game keeps a portrait for each set of parameters.
        /// </summary>
        public static RenderTexture Get(Pawn pawn, Vector2 size, Rot4 rotation, Vector3 cameraOffset, float cameraZoom)
        {
            if (!cache.TryGetValue(pawn, out var texture))
            {
                texture = new RenderTexture((int)size.x, (int)size.y, 24, RenderTextureFormat.ARGB32) { name = $"portrait of {pawn.LabelShortCap} #{++renders}" };
                cache[pawn] = texture;
            }
            return texture;
        }

        /// <summary>
        /// Drops the texture, so the next Get makes a new one; the game instead marks the pawn's
        /// portraits for re-rendering.
        /// </summary>
        public static void SetDirty(Pawn pawn) => cache.Remove(pawn);
    }

    public static class TexUI
    {
        public static readonly Texture2D GrayTextBG = ContentFinder<Texture2D>.Get("UI/Overlays/GrayTextBG");
    }

    public class TimeAssignmentDef : Def
    {
        public Color color;
    }

    public static class TimeAssignmentDefOf
    {
        public static TimeAssignmentDef Anything = new TimeAssignmentDef { defName = "Anything", color = new Color(0.6f, 0.6f, 0.6f) };
        public static TimeAssignmentDef Work = new TimeAssignmentDef { defName = "Work", color = new Color(1f, 0.8f, 0.2f) };
        public static TimeAssignmentDef Joy = new TimeAssignmentDef { defName = "Joy", color = new Color(0.2f, 0.4f, 1f) };
        public static TimeAssignmentDef Sleep = new TimeAssignmentDef { defName = "Sleep", color = new Color(0.2f, 0.2f, 0.6f) };
    }

    public class Pawn_TimetableTracker
    {
        public TimeAssignmentDef CurrentAssignment;
    }

    public static class JobDefOf
    {
        public static JobDef AttackMelee = new JobDef { defName = "AttackMelee" };
        public static JobDef AttackStatic = new JobDef { defName = "AttackStatic" };
        public static JobDef Wait_Combat = new JobDef { defName = "Wait_Combat" };
        public static JobDef FleeAndCower = new JobDef { defName = "FleeAndCower" };
    }

    public static class HediffDefOf
    {
        public static HediffDef PregnantHuman = new HediffDef { defName = "PregnantHuman" };
        public static HediffDef Hypothermia = new HediffDef { defName = "Hypothermia" };
        public static HediffDef Heatstroke = new HediffDef { defName = "Heatstroke" };
    }

    public static class StatDefOf
    {
        public static StatDef MentalBreakThreshold = new StatDef { defName = "MentalBreakThreshold", defaultBaseValue = 0.35f };
    }

    public static class StatExtension
    {
        /// <summary>
        /// Gives a value the host put in thing.stats, else the stat's base value; the game computes
        /// stats from many factors through their workers.
        /// </summary>
        public static float GetStatValue(this Thing thing, StatDef stat, bool applyPostProcess = true, int cacheStaleAfterTicks = -1) =>
            thing.stats.TryGetValue(stat, out var value) ? value : stat.defaultBaseValue;
    }

    public class InspirationDef : Def
    {
    }

    public class Need
    {
        // Levels of the needs the mod reads run from 0 to 1.
        public float CurLevel;
        public float CurLevelPercentage => CurLevel;
    }

    public class Need_Mood : Need
    {
    }

    public class Need_Rest : Need
    {
        public bool Resting;
    }

    public class Pawn_NeedsTracker
    {
        public Need_Mood mood = new Need_Mood { CurLevel = 0.5f };
        public Need_Rest rest = new Need_Rest();
    }

    public class PawnRelationDef : Def
    {
    }

    public static class PawnRelationDefOf
    {
        public static PawnRelationDef Spouse = new PawnRelationDef { defName = "Spouse" };
        public static PawnRelationDef Fiance = new PawnRelationDef { defName = "Fiance" };
        public static PawnRelationDef Lover = new PawnRelationDef { defName = "Lover" };
    }

    public class DirectPawnRelation
    {
        public PawnRelationDef def;
        public Pawn otherPawn;
    }

    public class Pawn_RelationsTracker
    {
        private readonly Pawn pawn;
        public List<DirectPawnRelation> DirectRelations = new List<DirectPawnRelation>();

        public Pawn_RelationsTracker(Pawn pawn)
        {
            this.pawn = pawn;
        }

        // The relations set here stand both ways, as the game's do.
        public void AddDirectRelation(PawnRelationDef def, Pawn otherPawn)
        {
            DirectRelations.Add(new DirectPawnRelation { def = def, otherPawn = otherPawn });
            otherPawn.relations.DirectRelations.Add(new DirectPawnRelation { def = def, otherPawn = pawn });
        }
    }

    public static class SpouseRelationUtility
    {
        public static List<DirectPawnRelation> GetLoveRelations(Pawn pawn, bool includeDead, bool includeFutureLoveRelations = true) =>
            pawn.relations.DirectRelations.Where(r => (r.def == PawnRelationDefOf.Spouse || r.def == PawnRelationDefOf.Fiance || r.def == PawnRelationDefOf.Lover)
                && (includeDead || !r.otherPawn.Dead)).ToList();
    }

    public class FactionDef : Def
    {
        public Texture2D FactionIcon;
    }

    public class Faction
    {
        public FactionDef def = new FactionDef();
        public bool IsPlayer;
        public Color Color = Color.white;
    }

    public static class QuestUtility
    {
        public static bool HasExtraMiniFaction(this Pawn pawn, object forQuest = null) => pawn.ExtraMiniFaction != null;
        public static Faction GetExtraMiniFaction(this Pawn pawn, object forQuest = null) => pawn.ExtraMiniFaction;
        public static bool HasExtraHomeFaction(this Pawn pawn, object forQuest = null) => pawn.ExtraHomeFaction != null;
        public static Faction GetExtraHomeFaction(this Pawn pawn, object forQuest = null) => pawn.ExtraHomeFaction;
    }

    public class Precept_Role
    {
        public Texture2D Icon;
    }

    public class Ideo
    {
        public Color Color = Color.white;
        public Dictionary<Pawn, Precept_Role> Roles = new Dictionary<Pawn, Precept_Role>();
        public Precept_Role GetRole(Pawn pawn) => Roles.TryGetValue(pawn, out var role) ? role : null;
    }

    public class Pawn_GuestTracker
    {
        public Texture2D GetIcon() => ContentFinder<Texture2D>.Get("UI/Icons/Slavery");
    }

    public static class PawnNameColorUtility
    {
        /// <summary>
        /// Always white here; the game picks the color from the pawn's faction and status.
        /// </summary>
        public static Color PawnNameColorOf(Pawn pawn) => Color.white;
    }

    public class Building_Bed : ThingWithComps
    {
        public bool Medical;
    }

    public class Building_CryptosleepCasket : ThingWithComps, IThingHolder
    {
    }

    public static class RestUtility
    {
        public static Building_Bed CurrentBed(this Pawn p) => p.CurrentBed;
        public static bool InBed(this Pawn p) => p.CurrentBed != null;
    }

    public static class GenDate
    {
        public static int DaysPassed;
    }

    public static class SelectionDrawer
    {
        public static Dictionary<object, float> SelectTimes = new Dictionary<object, float>();
    }

    public static class SelectionDrawerUtility
    {
        public static readonly Texture2D SelectedTexGUI = ContentFinder<Texture2D>.Get("UI/Overlays/SelectionBracketGUI");

        // One bracket at each corner of the rect, clockwise from the top left.
        public static void CalculateSelectionBracketPositionsUI<T>(Vector2[] bracketLocs, T obj, Rect rect, Dictionary<T, float> selectTimes, Vector2 textureSize, float jumpDistanceFactor = 1f)
        {
            // selectTimes and jumpDistanceFactor go unused, so the brackets sit at rest; the game
            // moves them outward briefly after a selection.
            var halfX = textureSize.x / 2f;
            var halfY = textureSize.y / 2f;
            bracketLocs[0] = new Vector2(rect.xMin + halfX, rect.yMin + halfY);
            bracketLocs[1] = new Vector2(rect.xMax - halfX, rect.yMin + halfY);
            bracketLocs[2] = new Vector2(rect.xMax - halfX, rect.yMax - halfY);
            bracketLocs[3] = new Vector2(rect.xMin + halfX, rect.yMax - halfY);
        }
    }
}

namespace RimWorld.Planet
{
    public class WorldObject
    {
    }

    public class Caravan : WorldObject, IThingHolder
    {
    }

    public static class CaravanUtility
    {
        public static Caravan GetCaravan(this Pawn pawn) => pawn.ParentHolder as Caravan;
        public static bool IsCaravanMember(this Pawn pawn) => pawn.GetCaravan() != null;
    }

    public static class CaravanFormingUtility
    {
        public static bool IsFormingCaravan(this Pawn p) => p.FormingCaravan;
    }

    public class WorldSelector
    {
        public List<WorldObject> SelectedObjects = new List<WorldObject>();
        public bool IsSelected(WorldObject obj) => SelectedObjects.Contains(obj);
    }

    public static class WorldSelectionDrawer
    {
        public static Dictionary<WorldObject, float> SelectTimes = new Dictionary<WorldObject, float>();
    }

    public static class WorldRendererUtility
    {
        public static bool WorldRenderedNow;
    }
}
