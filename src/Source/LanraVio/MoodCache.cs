/*
 * Keeps a per-colonist snapshot of everything the colored mood bar needs to draw, so the game
 * state is not queried on every frame. NeedsUpdate reports a refresh is due when a jittered
 * interval in milliseconds has passed or the entry's rect has moved. Update then stamps the time,
 * derives the entry alpha and geometry, and runs DoMood, DoIllness, DoBleeding, DoLoveRelations,
 * DoLabelVars, DoIconVars and DoWeaponVars in that order. Later steps read fields set by earlier
 * ones, and the portrait decision at the end reads the flags they produce. Love relations are
 * shared across colonists through Main.LoveRelations, and some portrait settings are read by
 * reflection from the types held in Main.
 */
using RimWorld;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RimWorld.Planet;
using UnityEngine;
using Verse;

namespace ColoredMoodBar13
{
    /// <summary>
    /// Public fields are the outputs of Update; private fields hold the refresh timing and cached
    /// break thresholds carried between updates.
    /// </summary>
    public class MoodCache
    {
        /// <summary>
        /// The colonist's thingIDNumber. It is also the hash code and the seed for the refresh
        /// jitter.
        /// </summary>
        public int PawnId;
        /// <summary>
        /// UTC time of the last Update in DateTime ticks (100 ns units); NeedsUpdate converts the
        /// difference to milliseconds. Starts at 0, so the first NeedsUpdate call is always true.
        /// </summary>
        private long LastUpdated;
        /// <summary>
        /// Milliseconds between refreshes, drawn from within about ±5% of the configured rate by
        /// UpdateRefreshRate.
        /// </summary>
        private int RefreshRate;
        /// <summary>
        /// Counts mood updates since the break thresholds were last read. DoMood reads the stat
        /// only once this exceeds ThresholdUpdateCounterMax, then resets it to 0.
        /// </summary>
        private int ThresholdUpdateCounter;
        /// <summary>
        /// 5 when the configured refresh rate is above 500 ms, otherwise 10. After a reset the
        /// counter needs max+2 mood updates to trigger the next read. That is every 7 updates with
        /// max 5, or every 12 with max 10.
        /// </summary>
        private readonly int ThresholdUpdateCounterMax;
        /// <summary>
        /// False when the pawn has no mood need. DoMood then forces MoodLevel to Neutral and the
        /// neutral texture, and leaves MoodColor as it was.
        /// </summary>
        public bool HasMood;
        /// <summary>
        /// Mood as a 0..1 fraction. DoMood uses it to scale the height of MoodRect.
        /// </summary>
        public float CurrentMoodLevelPercent;
        public MoodLevel MoodLevel;
        public Texture2D MoodTexture;
        /// <summary>
        /// For a dead colonist this tracks whether the corpse is selected, since the pawn itself is
        /// no longer the selectable object.
        /// </summary>
        public bool IsSelected;

        /// <summary>
        /// Alpha for the whole entry after the other-map cap of 0.4 and the halving while
        /// reordering. Most colors built here copy it into their alpha channel.
        /// </summary>
        public float EntryRectAlpha;

        /// <summary>
        /// The rect given to the last Update. NeedsUpdate compares against it, so moving the entry
        /// forces a refresh regardless of the timer.
        /// </summary>
        public Rect Rect;
        public Rect SmallerRect;
        public Rect BiggerRect;
        /// <summary>
        /// 2 for entries 22 units wide or narrower, otherwise 3. SmallerRect and BiggerRect are the
        /// rect inset and outset by this amount.
        /// </summary>
        public float Thickness;

        /// <summary>
        /// A fill rect inside the entry inset by 2, anchored to the bottom edge, with height
        /// proportional to mood.
        /// </summary>
        public Rect MoodRect;

        public Rect BleedingRect;
        /// <summary>
        /// Side length of the bleeding icon, from 12 to 20 times the bar scale. It is 0 when the
        /// icon is off or the pawn is not bleeding, and the troubled-portrait test reads that 0 as
        /// not bleeding.
        /// </summary>
        public float BleedingSize;
        /// <summary>
        /// Set when blood loss would kill the pawn within 7500 ticks.
        /// </summary>
        public bool BleedingFlash;

        public bool Illness;
        /// <summary>
        /// Highest illness level, 0 to 4, across the pawn's visible immunizable hediffs. DoIllness
        /// maps levels 1 to 4 onto IllnessColor.
        /// </summary>
        public float IllnessSeverity;
        public Rect IllnessRect;
        public Color IllnessColor;

        public Gender Gender;
        /// <summary>
        /// One icon-height above the entry; rebuilt only when the rect or the alpha changes.
        /// </summary>
        public Rect GenderRect;
        public Color GenderColor;

        public Color DefaultColor;
        public Color IconColor;

        /// <summary>
        /// The entry rect grown by 2 units times the bar scale on every side.
        /// </summary>
        public Rect SelectionRect;
        public Rect PawnTexturePosition;
        /// <summary>
        /// Horizontally centered on the entry, 4 units times scale above its bottom edge.
        /// DoLabelVars builds the name label from this point.
        /// </summary>
        public Vector2 LabelPos;

        public Color MoodColor;

        public bool IsCaravanMember;
        /// <summary>
        /// True only when the pawn's caravan is currently selected on the world map.
        /// </summary>
        public bool IsCaravanSelected;
        public Caravan Caravan;
        /// <summary>
        /// Chosen at the end of Update from Main.Settings.PortraitMode and the flags gathered
        /// during that update.
        /// </summary>
        public bool DrawPortrait;
        /// <summary>
        /// Written as a side effect of ApplyEntryInAnotherMapAlphaFactor, before the portrait modes
        /// read it.
        /// </summary>
        public bool OnCurrentMap;

        /// <summary>
        /// The pawn's mental break threshold stat in mood units. It is compared against the pawn's
        /// absolute mood level, not the percentage.
        /// </summary>
        private float MentalBreakThreshold;
        /// <summary>
        /// Derived from MentalBreakThreshold using Main.ExtremeBreakMoodFraction. It is recomputed
        /// only when the stat value changes.
        /// </summary>
        private float BreakThresholdExtreme;
        private float BreakThresholdMajor;
        /// <summary>
        /// Entry width plus the bar's horizontal gap minus 2. The pawn's short label is truncated
        /// to this width.
        /// </summary>
        public float LabelWidth;

        /// <summary>
        /// These six flags are cleared on every Update before DoIconVars runs, because DoIconVars
        /// only ever sets them to true.
        /// </summary>
        private bool InAggroMentalState;
        private bool InMentalState;
        private bool IsIdle;
        private bool IsBurning;
        private bool IsFleeing;
        private bool IsAttacking;

        public string LabelFormingCaravan;
        public string LabelMedicalRest;
        public string LabelSleeping;
        public string LabelFleeing;
        public string LabelAttacking;
        public string LabelIdle;
        public string LabelBurning;

        /// <summary>
        /// Summary health fraction. The label health bar rects are recomputed only while it is
        /// below 0.999.
        /// </summary>
        public float HealthLevelPercent;
        public Color PawnNameColor;
        public bool IsDrafted;
        public bool IsHumanLike;
        public string PawnLabel;
        /// <summary>
        /// Set to true whenever the drafted state flips. Nothing in this class sets it back to
        /// false.
        /// </summary>
        public bool DraftedChanged;
        /// <summary>
        /// Name label box: the text width (at least 20) plus 4 units of padding each side, 12 units
        /// tall.
        /// </summary>
        public Rect LabelRect;
        public Rect LabelTextRect;
        public Rect HealthBarRect;
        public Rect HealthBarFillRect;
        public Rect LabelRect5;
        public Rect DraftLine;

        public Texture2D LabelTexture;

        /// <summary>
        /// The current timetable assignment. It falls back to Anything when the pawn has no
        /// timetable.
        /// </summary>
        public TimeAssignmentDef Schedule = TimeAssignmentDefOf.Anything;

        public bool ThermalHot;
        public bool ThermalCold;
        /// <summary>
        /// Stage index of hypothermia or heatstroke, cast to the enum. It is only set for stage
        /// index 2 and above.
        /// </summary>
        public TemperatureInjuryStage HotSeverity;
        public TemperatureInjuryStage ColdSeverity;
        public Color HotColor;
        public Color ColdColor;
        public Rect HotRect;
        public Rect ColdRect;

        // Cryptostasis
        public bool InCrypto;
        /// <summary>
        /// Always the full entry rect.
        /// </summary>
        public Rect CryptoRect;

        public bool IsPregnant;
        public Rect PregnantRect;
        public Color PregnantColor;
        /// <summary>
        /// Pregnancy level 1 to 4 from the hediff severity. It stays at its previous value while
        /// the pawn is not pregnant.
        /// </summary>
        public int PregnantSeverity;

        public Vector2 PawnTextureSize;

        /// <summary>
        /// Reset to true on each Update. Only a drawer that is neither the vanilla drawer nor the
        /// Main.CGColonistBarColonistDrawer type can turn it off.
        /// </summary>
        public bool ShowExpanded = true;

        public Vector3 PawnTextureCameraOffset;

        public float PawnTextureCameraZoom = 1.28205f;

        /// <summary>
        /// The colonist bar's scale, copied on each Update. Icon sizes and portrait rects are
        /// multiplied by it.
        /// </summary>
        public float Scale;

        public float BarSizeY;

        /// <summary>
        /// Chooses which sizing GetPawnTextureRect uses. Nothing in this class assigns it.
        /// </summary>
        public bool ScalePortrait;
        /// <summary>
        /// Read by reflection in Update before GetPawnTextureRectCG runs, because that method
        /// multiplies by it.
        /// </summary>
        public float PawnScale;

        public bool ShowWeapon;
        public Rect WeaponRect;
        public Texture2D WeaponTexture;
        /// <summary>
        /// The held thing's draw color, using EntryRectAlpha as its alpha.
        /// </summary>
        public Color WeaponColour;

        /// <summary>
        /// Keys into Main.LoveRelations built from both pawns' ids by Main.IntsToLong. It is
        /// rebuilt only while the relation icon setting is on.
        /// </summary>
        public List<long> LoveRelations = new List<long>();
        public Rect RelationRect;

        /// <summary>
        /// Rebuilt on every Update by DoIconVars. Entries are added in this order: activity,
        /// burning, inspiration, then a slave, ideology-role or faction icon.
        /// </summary>
        public List<IconDrawCall> IconsToDraw = new List<IconDrawCall>();

        public MoodCache(Pawn colonist)
        {
            // PawnId must be set before UpdateRefreshRate, because the jitter is seeded from it.
            PawnId = colonist.thingIDNumber;
            // With a slow refresh fewer updates pass between threshold reads. At 1000 ms with one
            // update per interval, that is about every 7 s. At 250 ms it is every 12 updates,
            // about 3 s.
            if (Main.Settings.RefreshRate > 500)
            {
                ThresholdUpdateCounterMax = 5;
            }
            else
            {
                ThresholdUpdateCounterMax = 10;
            }
            // The first refresh reads the break thresholds
            ThresholdUpdateCounter = ThresholdUpdateCounterMax + 1;

            UpdateRefreshRate();
        }

        /// <summary>
        /// Seeding Random with PawnId gives each pawn a fixed rate, so refreshes of different
        /// colonists are spread out but stay stable between calls. For a setting of 1000 the result
        /// lies in [950, 1050), because Next excludes its upper bound. A setting of 0 gives Next(0,
        /// 0), which returns 0.
        /// </summary>
        public void UpdateRefreshRate()
        {
            var rnd = new System.Random(PawnId);
            RefreshRate = rnd.Next((int)(Main.Settings.RefreshRate * 0.95), (int)(Main.Settings.RefreshRate * 1.05));
        }

        public override int GetHashCode()
        {
            return PawnId;
        }

        /// <summary>
        /// Elapsed time is integer milliseconds. The timer clause is only true once that exceeds
        /// RefreshRate: at a rate of 1000, 1000.9 ms elapsed is not enough.
        /// </summary>
        public bool NeedsUpdate(Rect rect)
        {
            return (DateTime.UtcNow.Ticks - LastUpdated) / TimeSpan.TicksPerMillisecond > RefreshRate || rect != Rect;
        }

        /// <summary>
        /// Step order matters. LastUpdated and Rect are stored first, then Scale, BarSizeY,
        /// EntryRectAlpha, LabelPos and LabelWidth, because the Do* methods and the portrait rect
        /// helpers read them.
        /// </summary>
        public void Update(ref Rect rect, Pawn colonist, Map pawnMap, ref bool reordering, ColonistBar colonistBar, object drawer)
        {
            LastUpdated = DateTime.UtcNow.Ticks;
            // Captured before Rect is overwritten. DoIllness and DoBleeding use it to decide
            // whether to re-lay out their icons.
            var rectChanged = rect != Rect;
            Rect = rect;
            Scale = colonistBar.Scale;
            BarSizeY = colonistBar.Size.y;

            // Applies the 0.4 cap for pawns not on the shown map, and sets OnCurrentMap.
            var alpha = ApplyEntryInAnotherMapAlphaFactor(pawnMap, colonistBar.GetEntryRectAlpha(rect));
            if (reordering)
            {
                // Stacks with the cap: an off-map entry at full bar alpha ends at 0.4 × 0.5 = 0.2
                // while reordering.
                alpha *= 0.5f;
            }
            // Passed to DoIllness, which only recolors illness, thermal and gender markers when
            // their state or this alpha changes.
            var alphaChanged = alpha != EntryRectAlpha;
            EntryRectAlpha = alpha;
            DefaultColor = new Color(1f, 1f, 1f, EntryRectAlpha);
            IconColor = new Color(1f, 1f, 1f, EntryRectAlpha * 0.8f);

            IsSelected = colonist.Dead ? Find.Selector.SelectedObjects.Contains(colonist.Corpse) : Find.Selector.SelectedObjects.Contains(colonist);
            IsCaravanMember = colonist.IsCaravanMember();
            Caravan = colonist.GetCaravan();
            IsCaravanSelected = Caravan != null && Find.WorldSelector.IsSelected(Caravan);

            Thickness = rect.width <= 22f ? 2f : 3f;
            SmallerRect = rect.ContractedBy(Thickness);
            BiggerRect = rect.ContractedBy(-Thickness);
            SelectionRect = rect.ContractedBy(-2f * Scale);

            Schedule = colonist.timetable?.CurrentAssignment ?? TimeAssignmentDefOf.Anything;

            InCrypto = Main.Settings.CryptoIcon && colonist.ParentHolder is Building_CryptosleepCasket;
            CryptoRect = rect;

            // The vanilla drawer's size and offset are taken first. The branch below overrides the
            // position and offset when Main.CGColonistBarColonistDrawer is set and the drawer is
            // not the vanilla one.
            PawnTextureSize = ColonistBarColonistDrawer.PawnTextureSize;
            PawnTextureCameraOffset = ColonistBarColonistDrawer.PawnTextureCameraOffset;
            PawnTexturePosition = GetPawnTextureRect(rect.position);
            LabelPos = new Vector2(rect.center.x, rect.yMax - 4f * Scale);
            LabelWidth = rect.width + colonistBar.SpaceBetweenColonistsHorizontal - 2f;
            ShowExpanded = true;
            if (Main.CGColonistBarColonistDrawer != null && !(drawer is ColonistBarColonistDrawer))
            {
                PawnScale = (float)Main.CGModSettings.GetField("PawnScale").GetValue(Main.CGModSettingsInstance);
                // Must run before the camera offset is read on the next line. GetPawnTextureRectCG
                // may zero the z of that static field.
                PawnTexturePosition = GetPawnTextureRectCG(rect.position);
                PawnTextureCameraOffset = (Vector3)Main.CGColonistBarColonistDrawer.GetField("PawnTextureCameraOffset").GetValue(null);
                if (drawer.GetType() != Main.CGColonistBarColonistDrawer)
                {
                    // A group window shows names only when expanded
                    ShowExpanded = (bool)drawer.GetType().GetField("ShowExpanded").GetValue(drawer);
                }
            }

            // A local copy passed by ref. None of the Do* methods writes to it.
            var scale = Scale;
            DoMood(colonist, ref rect);
            DoIllness(colonist, ref rect, ref rectChanged, ref alphaChanged, ref scale);
            DoBleeding(colonist, ref rect, ref rectChanged, ref alphaChanged, ref scale);
            DoLoveRelations(colonist, ref rect, ref scale);
            // DoLabelVars needs LabelPos, LabelWidth and EntryRectAlpha from above. It sets
            // IsDrafted, which DoWeaponVars reads in the Drafted weapon mode, so it must come
            // first.
            DoLabelVars(colonist);
            InAggroMentalState = InMentalState = IsIdle = IsBurning = IsFleeing = IsAttacking = false;
            DoIconVars(colonist);
            DoWeaponVars(colonist, rect);

            // Uses the enum's numeric order to include every level at or below Minor.
            var breaking = HasMood && MoodLevel <= MoodLevel.Minor;
            switch (Main.Settings.PortraitMode)
            {
                case PortraitMode.ShowNone:
                    DrawPortrait = false;
                    break;
                case PortraitMode.ShowOnlyOnMap:
                    DrawPortrait = OnCurrentMap;
                    break;
                case PortraitMode.ShowOnlyOnScreen:
                    // Compares the pawn's map cell with the camera's visible cell rect, so off-map
                    // pawns never qualify.
                    DrawPortrait = OnCurrentMap && Find.CameraDriver.CurrentViewRect.Contains(colonist.Position);
                    break;
                case PortraitMode.ShowOnlyBreaking:
                    DrawPortrait = breaking;
                    break;
                case PortraitMode.ShowOnlyTroubled:
                    // Reads the results of every Do* step of this update. The portrait therefore
                    // shows if any warning flag is set, or if BleedingSize is non-zero.
                    DrawPortrait = breaking || Illness || BleedingSize > 0 || ThermalHot || ThermalCold || InMentalState || InAggroMentalState || IsIdle || IsBurning || IsFleeing || IsAttacking;
                    break;
                default:
                    DrawPortrait = true;
                    break;
            }
        }

        /// <summary>
        /// Adds a key to LoveRelations for each love relation whose partner belongs to the player
        /// faction. It creates the shared Main.LoveRelations entry on first sight, otherwise reuses
        /// it. With the setting off, the list and RelationRect keep their previous contents.
        /// </summary>
        private void DoLoveRelations(Pawn colonist, ref Rect rect, ref float scale)
        {
            if (Main.Settings.RelationIcon)
            {
                LoveRelations.Clear();
                foreach (var relation in SpouseRelationUtility.GetLoveRelations(colonist, false, false))
                {
                    var otherPawn = relation.otherPawn;
                    if (otherPawn != null && otherPawn.Faction != null && relation.def != null && otherPawn.Faction.IsPlayer)
                    {
                        var loveId = Main.IntsToLong(colonist.thingIDNumber, otherPawn.thingIDNumber);
                        LoveRelation love;
                        if (!Main.LoveRelations.ContainsKey(loveId))
                        {
                            love = new LoveRelation
                            {
                                Colonist1 = colonist,
                                Colonist2 = otherPawn,
                                Def = relation.def
                            };
                            // Seeded from the key, so a given pair gets the same color every time
                            // its entry is created. Red is fixed at 1 and green and blue are
                            // random, keeping the colors warm.
                            var rand = new System.Random(loveId.GetHashCode());
                            love.Color = new Color(1, (float)rand.NextDouble(), (float)rand.NextDouble(), 1);
                            // Marks the shared entry as seen during this pass, whether it was just
                            // created or already existed.
                            love.Exists = true;
                            Main.LoveRelations.Add(loveId, love);
                        }
                        else
                        {
                            love = Main.LoveRelations[loveId];
                            love.Exists = true;
                        }
                        LoveRelations.Add(loveId);
                    }
                }
                // RelationRect is a 16×scale square just outside the entry's right edge, level
                // with its top. It is only moved while at least one relation exists.
                if (LoveRelations.Count > 0)
                {
                    var size = 16f * scale;
                    var x = rect.x + rect.width;
                    var y = rect.y;
                    RelationRect = new Rect(x, y, size, size);
                }
            }
        }

        /// <summary>
        /// Resets ShowWeapon and sets it again only if every check passes. Only the first directly
        /// held equipment item is considered, and only in Always mode or while drafted.
        /// </summary>
        private void DoWeaponVars(Pawn colonist, Rect rect)
        {
            ShowWeapon = false;
            var IsDisplayWeapons = Main.Settings.DisplayWeapons;
            var WeaponShowMode = Main.Settings.WeaponShowMode;
            var WeaponShowScale = Main.Settings.WeaponShowScale;
            var WeaponPlacementOffset = Main.Settings.WeaponPlacementOffset;

            if (IsDisplayWeapons)
            {
                var curWeapon = colonist.equipment.GetDirectlyHeldThings();
                if (curWeapon != null && curWeapon.Any())
                {
                    if (WeaponShowMode == WeaponShowMode.Always || IsDrafted)
                    {
                        var thingWithComps = curWeapon[0] as ThingWithComps;
                        if (thingWithComps?.def != null && thingWithComps.def.IsWeapon && thingWithComps.def.uiIcon != null)
                        {
                            // The icon is scaled from the entry width and centered under it. For
                            // example, width 48 at scale 1.5 gives 72, and the extra 24 shifts x
                            // left by 12. It sits below the entry's bottom edge, lowered by the
                            // placement offset.
                            var weaponSize = rect.width * WeaponShowScale;
                            var extraSize = weaponSize - rect.width;
                            WeaponRect = new Rect(rect.x - extraSize / 2f, rect.yMax + WeaponPlacementOffset, weaponSize, weaponSize); // Y+ is DOWN :S
                            // Uses the main texture of the weapon's inner graphic material,
                            // falling back to the def's UI icon when that is not a Texture2D.
                            WeaponTexture = GraphicUtility.ExtractInnerGraphicFor(thingWithComps.Graphic, thingWithComps).MatSingleFor(thingWithComps).mainTexture as Texture2D ?? thingWithComps.def.uiIcon;
                            WeaponColour = new Color(thingWithComps.DrawColor.r, thingWithComps.DrawColor.g, thingWithComps.DrawColor.b, EntryRectAlpha);
                            if (WeaponTexture != null)
                            {
                                ShowWeapon = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lays out the name label from LabelPos and the truncated label width. It also computes
        /// the health bar and draft line rects inside that label.
        /// </summary>
        private void DoLabelVars(Pawn colonist)
        {
            HealthLevelPercent = colonist.health.summaryHealth.SummaryHealthPercent;
            PawnNameColor = PawnNameColorUtility.PawnNameColorOf(colonist);
            PawnNameColor.a = EntryRectAlpha;
            var isDrafted = colonist.Drafted;
            if (isDrafted != IsDrafted)
            {
                IsDrafted = isDrafted;
                DraftedChanged = true;
            }
            PawnLabel = colonist.LabelShortCap.Truncate(LabelWidth, Main.pawnLabelsCache);
            var labelWidth = PawnLabel.GetWidthCached();
            // For a fractional UI scale such as 1.25, |1 − 1.25| = 0.25 exceeds epsilon, so half a
            // unit is added to the width.
            if (Math.Abs(Math.Round(Prefs.UIScale) - Prefs.UIScale) > float.Epsilon)
            {
                labelWidth += 0.5f;
            }
            if (labelWidth < 20f)
            {
                labelWidth = 20f;
            }
            // For a 30-unit label the box is 38 wide, starting 19 left of LabelPos.x.
            LabelRect = new Rect(LabelPos.x - ((labelWidth / 2) + 4), LabelPos.y, labelWidth + 8, 12);
            if (!colonist.RaceProps.Humanlike)
            {
                // Non-humanlike pawns get their label raised 4 units.
                LabelRect.y -= 4f;
            }
            // A 100-unit-tall text area starting 2 units above the label box, so the text is never
            // clipped vertically.
            var rect = new Rect(LabelRect.center.x - labelWidth / 2, (LabelRect.y - 2), labelWidth, 100);
            LabelTextRect = rect;
            float halfUIScale = Prefs.UIScale / 2f;
            // Snaps the text rect to the pixel grid when the UI scale is above 1 and half of it is
            // not whole. At 1.5 the half is 0.75, so it snaps; at 2 the half is 1, so it does not;
            // at 3 the half is 1.5, so it snaps.
            if ((Prefs.UIScale > 1f) && (Math.Abs(halfUIScale - Mathf.Floor(halfUIScale)) > float.Epsilon))
            {
                LabelTextRect.xMin = Widgets.AdjustCoordToUIScalingFloor(rect.xMin);
                LabelTextRect.yMin = Widgets.AdjustCoordToUIScalingFloor(rect.yMin);
                LabelTextRect.xMax = Widgets.AdjustCoordToUIScalingCeil(rect.xMax + 0.00001f);
                LabelTextRect.yMax = Widgets.AdjustCoordToUIScalingCeil(rect.yMax + 0.00001f);
            }
            if (HealthLevelPercent < 0.999f)
            {
                var healthBarRect = LabelRect.ContractedBy(1);
                HealthBarRect = healthBarRect;
                HealthBarFillRect = healthBarRect;
                // The fill covers the same inner rect with its width scaled by health. At 60%
                // health with a 36-unit inner width the fill is 21.6 units.
                HealthBarFillRect.width *= HealthLevelPercent;
            }
            if (IsDrafted)
            {
                DraftLine = new Rect(LabelRect.center.x - (labelWidth / 2), LabelRect.y + 11f, labelWidth, 1f);
            }
        }

        private void DrawLabelTexture(Pawn colonist)
        {
            var healthLevelPercent = colonist.health.summaryHealth.SummaryHealthPercent;
            var pawnNameColor = PawnNameColorUtility.PawnNameColorOf(colonist);
            pawnNameColor.a = EntryRectAlpha;
            var isDrafted = colonist.Drafted;
            if (isDrafted != IsDrafted)
            {
                IsDrafted = isDrafted;
                DraftedChanged = true;
            }
            PawnLabel = colonist.LabelShortCap.Truncate(LabelWidth, Main.pawnLabelsCache);
            var labelWidth = PawnLabel.GetWidthCached();
            if (Math.Abs(Math.Round(Prefs.UIScale) - Prefs.UIScale) > float.Epsilon)
            {
                labelWidth += 0.5f;
            }
            if (labelWidth < 20f)
            {
                labelWidth = 20f;
            }
            LabelRect = new Rect(LabelPos.x - ((labelWidth / 2) + 4), LabelPos.y, labelWidth + 8, 12);
            var rect = new Rect(0, 0, LabelRect.width, LabelRect.height);
            var textRect = new Rect(rect.center.x - labelWidth / 2, (rect.y - 2), labelWidth, 100);
            var scaledTextRect = textRect;
            float halfUIScale = Prefs.UIScale / 2f;
            if ((Prefs.UIScale > 1f) && (Math.Abs(halfUIScale - Mathf.Floor(halfUIScale)) > float.Epsilon))
            {
                scaledTextRect.xMin = Widgets.AdjustCoordToUIScalingFloor(textRect.xMin);
                scaledTextRect.yMin = Widgets.AdjustCoordToUIScalingFloor(textRect.yMin);
                scaledTextRect.xMax = Widgets.AdjustCoordToUIScalingCeil(textRect.xMax + 0.00001f);
                scaledTextRect.yMax = Widgets.AdjustCoordToUIScalingCeil(textRect.yMax + 0.00001f);
            }

            if (LabelTexture == null)
            {
                LabelTexture = new Texture2D((int)LabelRect.width, (int)LabelRect.height, TextureFormat.ARGB32, false);
            }

            var currentRenderTexture = RenderTexture.active;
            var tempTex = new RenderTexture((int)LabelRect.width, (int)LabelRect.height, 16, RenderTextureFormat.ARGB32);
            RenderTexture.active = tempTex;
            Text.Font = GameFont.Tiny;
            GUI.color = new Color(1, 1, 1, EntryRectAlpha);
            GUI.DrawTexture(rect, TexUI.GrayTextBG);
            if (HealthLevelPercent < 0.999f)
            {
                var healthBarRect = rect.ContractedBy(1);
                var healthBarFillRect = healthBarRect;
                healthBarFillRect.width *= healthLevelPercent;
                GUI.DrawTexture(healthBarRect, BaseContent.ClearTex);
                GUI.DrawTexture(healthBarFillRect, GenMapUI2.OverlayHealthTex);
            }
            GUI.color = PawnNameColor;
            Text.Anchor = TextAnchor.UpperCenter;
            GUI.Label(scaledTextRect, PawnLabel, Text.CurFontStyle);
            if (IsDrafted)
            {
                GUI.DrawTexture(new Rect(rect.center.x - labelWidth / 2, (rect.y + 11f), labelWidth, 1f), BaseContent.WhiteTex);
            }
            GUI.color = Color.white;
            Text.Anchor = TextAnchor.UpperLeft;
            Text.Font = GameFont.Small;
            Graphics.CopyTexture(tempTex, LabelTexture);
            RenderTexture.active = currentRenderTexture;
            tempTex.Release();
            UnityEngine.Object.Destroy(tempTex);
        }

        /// <summary>
        /// Rebuilds IconsToDraw and sets the activity flags. Dead pawns get no icons at all. Only
        /// one activity icon is chosen, by priority: aggressive mental state, other mental state,
        /// medical bed, sleeping, fleeing, attacking, then idle. The forming-caravan, burning and
        /// inspiration icons are added independently.
        /// </summary>
        private void DoIconVars(Pawn colonist)
        {
            IconsToDraw.Clear();
            if (colonist.Dead)
            {
                return;
            }
            var attacking = false;
            if (colonist.CurJob != null)
            {
                var curJobDef = colonist.CurJob.def;
                if (curJobDef == JobDefOf.AttackMelee || curJobDef == JobDefOf.AttackStatic)
                {
                    attacking = true;
                }
                else if (curJobDef == JobDefOf.Wait_Combat)
                {
                    // Waiting in combat counts as attacking only while the busy stance has a valid
                    // focus target.
                    if (colonist.stances.curStance is Stance_Busy busy)
                    {
                        if (busy.focusTarg.IsValid)
                        {
                            attacking = true;
                        }
                    }
                }
            }

            if (CaravanFormingUtility.IsFormingCaravan(colonist))
            {
                IconsToDraw.Add(new IconDrawCall(Main.Icon_FormingCaravan, "ActivityIconFormingCaravan".Translate()));
            }
            if (colonist.InAggroMentalState)
            {
                IconsToDraw.Add(new IconDrawCall(Main.Icon_MentalStateAggro, colonist.MentalStateDef.LabelCap));
                InAggroMentalState = true;
            }
            else if (colonist.InMentalState)
            {
                IconsToDraw.Add(new IconDrawCall(Main.Icon_MentalStateNonAggro, colonist.MentalStateDef.LabelCap));
                InMentalState = true;
            }
            else if (RestUtility.InBed(colonist) && RestUtility.CurrentBed(colonist).Medical)
            {
                IconsToDraw.Add(new IconDrawCall(Main.Icon_MedicalRest, "ActivityIconMedicalRest".Translate()));
            }
            else if ((colonist.CurJob != null && colonist.jobs.curDriver.asleep) || (CaravanUtility.GetCaravan(colonist) != null && (colonist.needs?.rest?.Resting ?? false)))
            {
                IconsToDraw.Add(new IconDrawCall(Main.Icon_Sleeping, "ActivityIconSleeping".Translate()));
            }
            else if (colonist.CurJob != null && colonist.CurJob.def == JobDefOf.FleeAndCower)
            {
                IconsToDraw.Add(new IconDrawCall(Main.Icon_Fleeing, "ActivityIconFleeing".Translate()));
                IsFleeing = true;
            }
            else if (attacking)
            {
                IconsToDraw.Add(new IconDrawCall(Main.Icon_Attacking, "ActivityIconAttacking".Translate()));
                IsAttacking = true;
            }
            else if (colonist.mindState.IsIdle && GenDate.DaysPassed >= 1)
            {
                IconsToDraw.Add(new IconDrawCall(Main.Icon_Idle, "ActivityIconIdle".Translate()));
                IsIdle = true;
            }

            if (colonist.IsBurning())
            {
                IconsToDraw.Add(new IconDrawCall(Main.Icon_Burning, "ActivityIconBurning".Translate()));
                IsBurning = true;
            }
            if (colonist.Inspired)
            {
                IconsToDraw.Add(new IconDrawCall(Main.Icon_Inspired, colonist.InspirationDef.LabelCap));
            }
            // Slaves get the slave icon and the method returns, so they never get a role or
            // faction icon.
            if (colonist.IsSlaveOfColony)
            {
                IconsToDraw.Add(new IconDrawCall(colonist.guest.GetIcon()));
                return;
            }
            var drewIdeoIcon = false;
            if (colonist.Ideo != null)
            {
                var ideo = colonist.Ideo;
                var role = ideo.GetRole(colonist);
                if (role != null)
                {
                    IconsToDraw.Add(new IconDrawCall(role.Icon, null, ideo.Color));
                    drewIdeoIcon = true;
                }
            }
            // Without an ideology role, the icon shows the pawn's extra mini faction if present,
            // otherwise its extra home faction, otherwise nothing.
            if (!drewIdeoIcon)
            {
                Faction faction = null;
                if (colonist.HasExtraMiniFaction(null))
                {
                    faction = colonist.GetExtraMiniFaction(null);
                }
                else if (colonist.HasExtraHomeFaction(null))
                {
                    faction = colonist.GetExtraHomeFaction(null);
                }
                if (faction != null)
                {
                    IconsToDraw.Add(new IconDrawCall(faction.def.FactionIcon, null, faction.Color));
                }
            }
        }

        /// <summary>
        /// Recomputes illness, pregnancy and temperature markers from the hediff list, then lays
        /// out their icons in a row along the entry's top-left. It then places the gender marker.
        /// The previous values are kept in locals so that icons are only re-laid out or recolored
        /// when something actually changes.
        /// </summary>
        private void DoIllness(Pawn colonist, ref Rect rect, ref bool rectChanged, ref bool alphaChanged, ref float scale)
        {
            var diffIllness = Illness;
            var diffIllnessSeverity = IllnessSeverity;
            var diffThermalHot = ThermalHot;
            var diffThermalCold = ThermalCold;
            var diffHotSeverity = HotSeverity;
            var diffColdSeverity = ColdSeverity;
            var diffPregnant = IsPregnant;

            // With both settings off, the previous illness, thermal and pregnancy values stay as
            // they were. The layout below still runs on them.
            if (Main.Settings.IllnessIcon || Main.Settings.ThermalIcon)
            {
                IllnessSeverity = 0f;
                Illness = false;
                HotSeverity = 0;
                ColdSeverity = 0;
                ThermalHot = false;
                ThermalCold = false;
                IsPregnant = false;

                for (var i = 0; i < colonist.health.hediffSet.hediffs.Count; i++)
                {
                    var sev = 0;
                    var hediff = colonist.health.hediffSet.hediffs[i];
                    var hediffWComps = hediff as HediffWithComps;

                    if (Main.Settings.IllnessIcon)
                    {
                        // An illness is a visible hediff, neither an injury nor a missing part,
                        // that can build natural immunity and that the pawn is not yet fully
                        // immune to.
                        if (hediffWComps != null &&
                            !(hediffWComps is Hediff_Injury) &&
                            !(hediffWComps is Hediff_MissingPart) &&
                            hediffWComps.Visible == true &&
                            hediffWComps.def != null &&
                            hediffWComps.def.PossibleToDevelopImmunityNaturally() &&
                            !hediffWComps.FullyImmune())
                        {
                            Illness = true;
                            if (colonist.health.hediffSet.hediffs[i] != null)
                            {
                                var immuneComp = hediffWComps.TryGetComp<HediffComp_Immunizable>();
                                if (immuneComp != null)
                                {
                                    // Compares severity with immunity. For example, with immunity
                                    // 0.5: severity 0.9 gives level 4, 0.6 gives 3, 0.47 gives 2
                                    // because it is within 0.05, and 0.3 gives 1.
                                    if (hediffWComps.Severity >= immuneComp.Immunity)
                                    {
                                        if (hediffWComps.Severity > 0.8f)
                                        {
                                            sev = 4;
                                        }
                                        else
                                        {
                                            sev = 3;
                                        }
                                    }
                                    else
                                    {
                                        if (hediffWComps.Severity > immuneComp.Immunity - 0.05)
                                        {
                                            sev = 2;
                                        }
                                        else
                                        {
                                            sev = 1;
                                        }
                                    }
                                }
                            }
                        }
                        // Pregnancy is only detected while the illness icon setting is on.
                        if (hediff != null && hediff.def != null && hediff.Visible)
                        {
                            if (hediff.def == HediffDefOf.PregnantHuman)
                            {
                                IsPregnant = true;
                                var pregnancySeverity = hediff.Severity;
                                // The bands are below 0.333 green (1), above 0.95 opaque red (4),
                                // above 0.666 red (3), and otherwise yellow (2). The 0.95 test
                                // must come before 0.666, or level 4 could never be reached.
                                if (pregnancySeverity < 0.333)
                                {
                                    PregnantSeverity = 1;
                                    PregnantColor = new Color(0f, 1f, 0f, EntryRectAlpha);
                                }
                                else if (pregnancySeverity > 0.95)
                                {
                                    PregnantSeverity = 4;
                                    PregnantColor = new Color(1f, 0f, 0f);
                                }
                                else if (pregnancySeverity > 0.666)
                                {
                                    PregnantSeverity = 3;
                                    PregnantColor = new Color(1f, 0f, 0f, EntryRectAlpha);
                                }
                                else
                                {
                                    PregnantSeverity = 2;
                                    PregnantColor = new Color(1f, 1f, 0f, EntryRectAlpha);
                                }
                            }
                        }
                        // Keeps the worst level across all illnesses.
                        if (sev > IllnessSeverity)
                        {
                            IllnessSeverity = sev;
                        }
                    }

                    if (Main.Settings.ThermalIcon)
                    {
                        if (hediff != null && hediff.def != null)
                        {
                            // Only stage index 2 and higher counts. When several hediffs qualify,
                            // the last one in the list sets the stage.
                            if (hediff.def == HediffDefOf.Hypothermia && hediff.CurStageIndex > 1)
                            {
                                ThermalCold = true;
                                ColdSeverity = (TemperatureInjuryStage)hediff.CurStageIndex;
                            }

                            if (hediff.def == HediffDefOf.Heatstroke && hediff.CurStageIndex > 1)
                            {
                                ThermalHot = true;
                                HotSeverity = (TemperatureInjuryStage)hediff.CurStageIndex;
                            }
                        }
                    }
                }

                // Level 4 ignores EntryRectAlpha and stays fully opaque. The other levels fade
                // with the entry.
                if (Illness && (IllnessSeverity != diffIllnessSeverity || alphaChanged))
                {
                    switch (IllnessSeverity)
                    {
                        case 1f:
                            IllnessColor = new Color(0, 1, 0, EntryRectAlpha);
                            break;
                        case 2f:
                            IllnessColor = new Color(1, 1, 0, EntryRectAlpha);
                            break;
                        case 3f:
                            IllnessColor = new Color(1, 0, 0, EntryRectAlpha);
                            break;
                        case 4f:
                            IllnessColor = new Color(1, 0, 0);
                            break;
                    }
                }

                // Minor uses the minor color and Major the serious color, both faded by the entry
                // alpha. Serious and Deadly use the serious color at its configured alpha.
                if (ThermalHot && (HotSeverity != diffHotSeverity || alphaChanged))
                {
                    switch (HotSeverity)
                    {
                        case TemperatureInjuryStage.Minor:
                            HotColor = Main.Settings.MinorHot;
                            HotColor.a = EntryRectAlpha;
                            break;
                        case TemperatureInjuryStage.Major:
                            HotColor = Main.Settings.SeriousHot;
                            HotColor.a = EntryRectAlpha;
                            break;
                        case TemperatureInjuryStage.Serious:
                        case TemperatureInjuryStage.Deadly:
                            HotColor = Main.Settings.SeriousHot;
                            break;
                    }
                }

                if (ThermalCold && (ColdSeverity != diffColdSeverity || alphaChanged))
                {
                    switch (ColdSeverity)
                    {
                        case TemperatureInjuryStage.Minor:
                            ColdColor = Main.Settings.MinorCold;
                            ColdColor.a = EntryRectAlpha;
                            break;
                        case TemperatureInjuryStage.Major:
                            ColdColor = Main.Settings.SeriousCold;
                            ColdColor.a = EntryRectAlpha;
                            break;
                        case TemperatureInjuryStage.Serious:
                        case TemperatureInjuryStage.Deadly:
                            ColdColor = Main.Settings.SeriousCold;
                            break;
                    }
                }
            }

            var size = 16 * scale;
            var halfSize = size / 2;
            var x = rect.x;
            var y = rect.y;
            // Re-lays out the row only when the rect moved or a marker appeared that was absent
            // before. A marker that disappears leaves the existing rects in place.
            if (((IsPregnant && (rectChanged || diffPregnant == false)) ||
                (Illness && (rectChanged || diffIllness == false))) ||
                ((ThermalHot && (rectChanged || diffThermalHot == false)) ||
                (ThermalCold && (rectChanged || diffThermalCold == false))))
            {
                // At scale 1 with all four markers, the rects fall at x, x+16 and x+32 (8 wide),
                // with cold at x+40 (8 wide); all are 16 tall.
                if (IsPregnant)
                {
                    PregnantRect = new Rect(x, y, size, size);
                    x += size;
                }

                if (Illness)
                {
                    IllnessRect = new Rect(x, y, size, size);
                    x += size;
                }

                if (ThermalHot)
                {
                    HotRect = new Rect(x, y, halfSize, size);
                    x += halfSize;
                }

                if (ThermalCold)
                {
                    ColdRect = new Rect(x, y, halfSize, size);
                }
            }

            // The gender marker goes one icon-height above the entry, at the running x position
            // left by the row layout.
            if (Main.Settings.ShowGender && (rectChanged || alphaChanged))
            {
                Gender = colonist.gender;
                GenderRect = new Rect(x, y - size, size, size);
                switch (Gender)
                {
                    case Gender.Male:
                        GenderColor = Main.Settings.MaleColor;
                        break;

                    case Gender.Female:
                        GenderColor = Main.Settings.FemaleColor;
                        break;

                    default:
                        GenderColor = Main.Settings.NeutColor;
                        break;
                }
                GenderColor.a = EntryRectAlpha;
            }
        }

        /// <summary>
        /// Sizes and flags the bleeding icon from the estimated ticks until death by blood loss,
        /// placing it in the entry's top-right corner.
        /// </summary>
        private void DoBleeding(Pawn colonist, ref Rect rect, ref bool rectChanged, ref bool alphaChanged, ref float scale)
        {
            var diffBleedingSize = BleedingSize;

            if (Main.Settings.BleedingIcon && colonist.health.hediffSet.BleedRateTotal > 0f)
            {
                int ticksUntilDeath = HealthUtility.TicksUntilDeathDueToBloodLoss(colonist);
                BleedingFlash = false;
                // Under 7500 ticks: size 20 and flashing. Under 20000: 20. Under 60000: 16.
                // Otherwise: 12, each times the bar scale.
                if (ticksUntilDeath < 7500)
                {
                    BleedingSize = 20f * scale;
                    BleedingFlash = true;
                }
                else if (ticksUntilDeath < 20000)
                {
                    BleedingSize = 20f * scale;
                }
                else if (ticksUntilDeath < 60000)
                {
                    BleedingSize = 16f * scale;
                }
                else
                {
                    BleedingSize = 12f * scale;
                }
                // The rect is recomputed only when the entry moved or the size band changed.
                if (rectChanged || diffBleedingSize != BleedingSize)
                {
                    BleedingRect = new Rect(rect.x + rect.width - BleedingSize, rect.y, BleedingSize, BleedingSize);
                }
            }
            else
            {
                BleedingSize = 0;
            }
        }

        /// <summary>
        /// Sets the mood fill rect and classifies mood into six levels with their texture and
        /// color. The break thresholds are refreshed only periodically.
        /// </summary>
        private void DoMood(Pawn colonist, ref Rect rect)
        {
            if (colonist.needs?.mood != null)
            {
                HasMood = true;
                var currentMood = colonist.needs.mood.CurLevel;

                CurrentMoodLevelPercent = colonist.needs.mood.CurLevelPercentage;

                // Height of mood box

                MoodRect = rect.ContractedBy(2);

                // At height 48 the inset rect is 44. At 50% mood the fill is 22 tall, with its top
                // moved down so the bottom stays fixed.
                float newHeight = (MoodRect.height) * CurrentMoodLevelPercent;

                MoodRect.yMin = MoodRect.yMax - newHeight;

                MoodRect.height = newHeight;

                // Reading the stat is the expensive part, so it is throttled by the counter. The
                // derived thresholds are only recomputed when the stat value differs.
                if (ThresholdUpdateCounter > ThresholdUpdateCounterMax)
                {
                    var newBreakThreshold = colonist.GetStatValue(StatDefOf.MentalBreakThreshold);
                    if (newBreakThreshold != MentalBreakThreshold)
                    {
                        BreakThresholdExtreme = newBreakThreshold * Main.ExtremeBreakMoodFraction;
                        BreakThresholdMajor = newBreakThreshold * Main.MajorBreakMoodFraction;
                        MentalBreakThreshold = newBreakThreshold;
                    }
                    ThresholdUpdateCounter = 0;
                }
                else
                {
                    ThresholdUpdateCounter++;
                }

                // Checks run from worst to best, so the first match wins. For a pawn with mood 0.7
                // above all three thresholds, 0.65 < 0.7 ≤ 0.9 gives Content.
                if (currentMood <= BreakThresholdExtreme)
                {
                    MoodLevel = MoodLevel.Extreme;
                    MoodTexture = Main.extremeBreakTex;
                    MoodColor = Main.Settings.Extreme;
                }
                else if (currentMood <= BreakThresholdMajor)
                {
                    MoodLevel = MoodLevel.Major;
                    MoodTexture = Main.majorBreakTex;
                    MoodColor = Main.Settings.Major;
                }
                else if (currentMood <= MentalBreakThreshold)
                {
                    MoodLevel = MoodLevel.Minor;
                    MoodTexture = Main.minorBreakTex;
                    MoodColor = Main.Settings.Minor;
                }
                else if (currentMood <= 0.65f)
                {
                    MoodLevel = MoodLevel.Neutral;
                    MoodTexture = Main.neutralTex;
                    MoodColor = Main.Settings.Neutral;
                }
                else if (currentMood <= 0.9f)
                {
                    MoodLevel = MoodLevel.Content;
                    MoodTexture = Main.contentTex;
                    MoodColor = Main.Settings.Content;
                }
                else
                {
                    MoodLevel = MoodLevel.Happy;
                    MoodTexture = Main.happyTex;
                    MoodColor = Main.Settings.Happy;
                }
            }
            else
            {
                HasMood = false;
                MoodLevel = MoodLevel.Neutral;
                MoodTexture = Main.neutralTex;
            }
        }

        /// <summary>
        /// Caps the entry's alpha at 0.4 and clears OnCurrentMap when the pawn is not on the map
        /// being viewed. A null map (for example a caravan pawn) is dimmed only while the world
        /// view is not shown. A pawn with a map is dimmed when that map is not current or the world
        /// view is shown. Mathf.Min keeps an alpha that is already lower.
        /// </summary>
        private float ApplyEntryInAnotherMapAlphaFactor(Map map, float alpha)
        {
            OnCurrentMap = true;
            if (map == null)
            {
                if (!WorldRendererUtility.WorldRenderedNow)
                {
                    alpha = Mathf.Min(alpha, 0.4f);
                    OnCurrentMap = false;
                }
            }
            else if (map != Find.CurrentMap || WorldRendererUtility.WorldRenderedNow)
            {
                alpha = Mathf.Min(alpha, 0.4f);
                OnCurrentMap = false;
            }
            return alpha;
        }

        /// <summary>
        /// Scale and BarSizeY must be set before this is called; Update sets them first. In the
        /// default branch, y = pos.y − (size.y − BarSizeY) − 1, so the portrait's bottom edge lands
        /// at pos.y + BarSizeY − 1 before the 1-unit inset.
        /// </summary>
        public Rect GetPawnTextureRect(Vector2 pos)
        {
            if (ScalePortrait)
            {
                var x = pos.x;
                var y = pos.y;
                var offset = ColonistBarColonistDrawer.PawnTextureSize;
                return new Rect(x + 1f, (float)(y - (offset.y - 48.0) * Scale - 1.0), offset.x * Scale, offset.y * Scale).ContractedBy(1);
            }
            else
            {
                var x = pos.x;
                var y = pos.y;
                var size = PawnTextureSize * Scale;
                return new Rect(x + 1f, y - (size.y - BarSizeY) - 1f, size.x, size.y).ContractedBy(1);
            }
        }

        /// <summary>
        /// Reads PawnBoxHeight and PawnCameraOffsetZ from Main.CGModSettings by reflection. The
        /// portrait height is PawnBoxHeight × 1.630435, and the rect is bottom-aligned to the bar
        /// like GetPawnTextureRect.
        /// </summary>
        public Rect GetPawnTextureRectCG(Vector2 pos)
        {
            var x = pos.x;
            var y = pos.y;
            var size = (float)Main.CGModSettings.GetField("PawnBoxHeight").GetValue(Main.CGModSettingsInstance);
            var portraitHeight = size * 1.630435f;
            var portraitSize = new Vector2(size, portraitHeight) * Scale;
            var rect = new Rect(x + 1f, (float)(y - (portraitSize.y - BarSizeY) - 1.0), portraitSize.x, portraitSize.y).ContractedBy(1);
            // Here portraitHeight is unscaled while BarSizeY is the bar's current size.
            if (((float)Main.CGModSettings.GetField("PawnCameraOffsetZ").GetValue(Main.CGModSettingsInstance)) < 0 && portraitHeight < BarSizeY)
            {
                var v = (Vector3)Main.CGColonistBarColonistDrawer.GetField("PawnTextureCameraOffset").GetValue(null);
                v.z = 0f;
                // Writes z = 0 into the static PawnTextureCameraOffset on the
                // Main.CGColonistBarColonistDrawer type. This changes what every later reader of
                // that field sees, including Update right after this call.
                Main.CGColonistBarColonistDrawer.GetField("PawnTextureCameraOffset").SetValue(null, v);
                // Moves the rect up by its own height times |PawnCameraOffsetZ| times PawnScale.
                // For example, height 40, offset −0.25 and scale 1 gives 10 units up.
                rect.y -= rect.height * Mathf.Abs((float)Main.CGModSettings.GetField("PawnCameraOffsetZ").GetValue(Main.CGModSettingsInstance)) * PawnScale;
            }

            return rect;
        }
    }
}
