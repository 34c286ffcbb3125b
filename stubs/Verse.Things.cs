// Stand-in for RimWorld's things, pawns and their trackers (Verse, Verse.AI): plain data that the host sets.
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using RimWorld.Planet;
using UnityEngine;
using Verse.AI;

namespace Verse
{
    public class Def
    {
        public string defName;
        public string label;
        public string LabelCap => string.IsNullOrEmpty(label) ? label : char.ToUpper(label[0]) + label.Substring(1);
    }

    public class ThingDef : Def
    {
        public Texture2D uiIcon;
        public Graphic graphic;
        public bool IsWeapon { get; set; }
    }

    public class HediffDef : Def
    {
        public bool makesImmunity;
        public bool PossibleToDevelopImmunityNaturally() => makesImmunity;
    }

    public class StatDef : Def
    {
        public float defaultBaseValue;
    }

    public class JobDef : Def
    {
    }

    public class Graphic
    {
        private readonly Material material;
        public Graphic(Texture2D texture)
        {
            material = new Material { mainTexture = texture };
        }
        public Material MatSingleFor(Thing thing) => material;
    }

    public static class GraphicUtility
    {
        /// <summary>
        /// Returns the graphic it is given; the game unwraps graphics such as random ones to the
        /// inner graphic for the thing.
        /// </summary>
        public static Graphic ExtractInnerGraphicFor(this Graphic outerGraphic, Thing thing) => outerGraphic;
    }

    public interface IThingHolder
    {
    }

    public enum Gender { None, Male, Female }

    public struct IntVec3
    {
        public int x, y, z;
        public IntVec3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct CellRect
    {
        public int minX, minZ, maxX, maxZ;
        public bool Contains(IntVec3 c) => c.x >= minX && c.x <= maxX && c.z >= minZ && c.z <= maxZ;
    }

    public struct Rot4
    {
        public static Rot4 South => new Rot4();
    }

    public class Map
    {
    }

    public class Thing
    {
        public int thingIDNumber;
        public ThingDef def;
        public Faction Faction;
        public IntVec3 Position;
        public IThingHolder ParentHolder;
        public bool Burning;
        public Color DrawColor { get; set; } = Color.white;
        public Graphic Graphic => def.graphic;
        public Dictionary<StatDef, float> stats = new Dictionary<StatDef, float>();
        public bool IsBurning() => Burning;
    }

    public class ThingWithComps : Thing
    {
    }

    public class Corpse : ThingWithComps
    {
    }

    public class ThingOwner : List<Thing>
    {
    }

    public class RaceProperties
    {
        public bool Humanlike = true;
    }

    public class Pawn : ThingWithComps
    {
        public string LabelShortCap;
        public Gender gender;
        public RaceProperties RaceProps = new RaceProperties();
        public Pawn_HealthTracker health = new Pawn_HealthTracker();
        public Pawn_NeedsTracker needs = new Pawn_NeedsTracker();
        public Pawn_EquipmentTracker equipment = new Pawn_EquipmentTracker();
        public Pawn_JobTracker jobs = new Pawn_JobTracker();
        public Pawn_StanceTracker stances = new Pawn_StanceTracker();
        public Pawn_MindState mindState = new Pawn_MindState();
        public Pawn_GuestTracker guest = new Pawn_GuestTracker();
        public Pawn_RelationsTracker relations;
        public Pawn_TimetableTracker timetable;
        public Ideo Ideo;
        public MentalStateDef MentalStateDef;
        public InspirationDef InspirationDef;
        public Building_Bed CurrentBed;
        public bool Drafted;
        public bool IsSlaveOfColony;
        public bool FormingCaravan;
        public Faction ExtraMiniFaction;
        public Faction ExtraHomeFaction;
        // A pawn is dead once it has a corpse.
        public Corpse Corpse;
        public bool Dead => Corpse != null;
        public Job CurJob => jobs.curJob;
        public bool InMentalState => MentalStateDef != null;
        public bool InAggroMentalState => MentalStateDef != null && MentalStateDef.IsAggro;
        public bool Inspired => InspirationDef != null;

        public Pawn()
        {
            relations = new Pawn_RelationsTracker(this);
        }
    }

    public class Pawn_HealthTracker
    {
        public HediffSet hediffSet = new HediffSet();
        public SummaryHealthHandler summaryHealth = new SummaryHealthHandler();
    }

    public class SummaryHealthHandler
    {
        public float SummaryHealthPercent = 1f;
    }

    public class HediffSet
    {
        public List<Hediff> hediffs = new List<Hediff>();
        public float BleedRateTotal;
    }

    public class Hediff
    {
        public HediffDef def;
        public float Severity;
        public int CurStageIndex;
        public bool Visible = true;
    }

    public class HediffWithComps : Hediff
    {
        public List<HediffComp> comps = new List<HediffComp>();
        public T TryGetComp<T>() where T : HediffComp => comps.OfType<T>().FirstOrDefault();
        public bool FullyImmune() => TryGetComp<HediffComp_Immunizable>()?.Immunity >= 1f;
    }

    public class Hediff_Injury : HediffWithComps
    {
    }

    public class Hediff_MissingPart : HediffWithComps
    {
    }

    public class HediffComp
    {
    }

    public class HediffComp_Immunizable : HediffComp
    {
        public float Immunity;
    }

    public static class HealthUtility
    {
        // Bleeding at BleedRateTotal of the blood per day (60000 ticks) from full blood.
        public static int TicksUntilDeathDueToBloodLoss(Pawn pawn) => (int)(60000f / pawn.health.hediffSet.BleedRateTotal);
    }

    public class Pawn_EquipmentTracker
    {
        private readonly ThingOwner equipment = new ThingOwner();
        public ThingOwner GetDirectlyHeldThings() => equipment;
    }

    public class Stance
    {
    }

    public class Stance_Busy : Stance
    {
        public LocalTargetInfo focusTarg;
    }

    public struct LocalTargetInfo
    {
        public Thing Thing;
        public bool IsValid => Thing != null;
    }

    public class Pawn_StanceTracker
    {
        public Stance curStance;
    }

    public class Selector
    {
        public List<object> SelectedObjects { get; } = new List<object>();
    }

    public class CameraDriver
    {
        public CellRect CurrentViewRect;
    }

    public static class Find
    {
        public static ColonistBar ColonistBar = new ColonistBar();
        public static Map CurrentMap;
        public static Selector Selector = new Selector();
        public static WorldSelector WorldSelector = new WorldSelector();
        public static CameraDriver CameraDriver = new CameraDriver();
    }
}

namespace Verse.AI
{
    public class MentalStateDef : Def
    {
        public bool IsAggro;
    }

    public class Job
    {
        public JobDef def;
    }

    public class JobDriver
    {
        public bool asleep;
    }

    public class Pawn_JobTracker
    {
        public Job curJob;
        public JobDriver curDriver = new JobDriver();
    }

    public class Pawn_MindState
    {
        public bool IsIdle;
    }
}
