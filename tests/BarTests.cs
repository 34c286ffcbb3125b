/*
 * Checks the colonist bar as drawn through the patched drawer. Each test sets up colonists and
 * Main.Settings, draws, and reads GUI.Drawn for textures, rectangles, colours and draw order. The
 * constructor runs Game.Reset before every test, since xUnit makes a new instance for each one and
 * the tests change static settings. Mood data is cached per colonist, so tests call
 * Find.ColonistBar.MarkColonistsDirty after changing a setting or a colonist, which empties
 * Main.MoodCache and makes the next draw read the new state. Unnamed textures are recorded by
 * their size, so boxes are found as "texture 42x42" and "texture 54x54".
 */
using System.Linq;
using System.Threading;
using RimWorld;
using RimWorld.Planet;
using UnityEngine;
using Verse;
using Verse.AI;
using Xunit;

namespace ColoredMoodBar13.Tests
{
    public class BarTests
    {
        public BarTests() => Game.Reset();

        /// <summary>
        /// A portrait is recognised by its label, which begins with "portrait of".
        /// </summary>
        private static bool HasPortrait(System.Collections.Generic.List<GUI.DrawCall> drawn) => drawn.Any(c => c.What.StartsWith("portrait of"));

        private static MoodCache DrawAndCache(Pawn pawn)
        {
            // Marking dirty first makes the draw build a fresh entry; the lookup then throws if
            // the draw cached nothing for this colonist.
            Find.ColonistBar.MarkColonistsDirty();
            Game.Draw(pawn);
            return Main.MoodCache[pawn.thingIDNumber];
        }

        [Fact]
        public void BreakBoxAndScheduleBoxOutlineTheEntry()
        {
            // Mood 0.04 is an extreme break, and the bleeding adds an icon to compare draw order
            // against once the box moves on top.
            var extreme = Game.Colonist(0.04f);
            extreme.health.hediffSet.BleedRateTotal = 1f;
            var drawn = Game.Draw(extreme);
            var box = drawn.Single(c => c.What == "texture 42x42");
            // The entry is (24, 8, 48, 48), and the break box sits 3 inside each side: 27 = 24 +
            // 3, 11 = 8 + 3, 42 = 48 − 6.
            Assert.Equal(new Rect(27f, 11f, 42f, 42f), box.Rect);
            Assert.Equal(Main.Settings.Extreme, box.Color);
            // Drawn keeps draw order, so an earlier index means that by default the box lies under
            // the portrait.
            Assert.True(drawn.IndexOf(box) < drawn.FindIndex(c => c.What.StartsWith("portrait of")));

            Main.Settings.BreakBoxOnTop = true;
            Find.ColonistBar.MarkColonistsDirty();
            drawn = Game.Draw(extreme);
            // With BreakBoxOnTop, the box comes after the status icons, here the bleeding one.
            Assert.True(drawn.FindIndex(c => c.What == "texture 42x42") > drawn.FindIndex(c => c.Texture == Main.bleeding));

            var neutral = Game.Colonist(0.5f);
            // A neutral mood gets no box until NeutralBreakBox is set, and then the box takes the
            // Neutral colour.
            Assert.DoesNotContain(Game.Draw(neutral), c => c.What == "texture 42x42");
            Main.Settings.NeutralBreakBox = true;
            Find.ColonistBar.MarkColonistsDirty();
            Assert.Equal(Main.Settings.Neutral, Game.Draw(neutral).Single(c => c.What == "texture 42x42").Color);

            Main.Settings.ScheduleBox = true;
            neutral.timetable = new Pawn_TimetableTracker { CurrentAssignment = TimeAssignmentDefOf.Anything };
            Find.ColonistBar.MarkColonistsDirty();
            // An Anything assignment draws no schedule box; Work draws one in the assignment's own
            // colour.
            Assert.DoesNotContain(Game.Draw(neutral), c => c.What == "texture 54x54");
            neutral.timetable.CurrentAssignment = TimeAssignmentDefOf.Work;
            Find.ColonistBar.MarkColonistsDirty();
            var schedule = Game.Draw(neutral).Single(c => c.What == "texture 54x54");
            // The schedule box sits 3 outside each side of the entry: 21 = 24 − 3, 5 = 8 − 3, 54 =
            // 48 + 6.
            Assert.Equal(new Rect(21f, 5f, 54f, 54f), schedule.Rect);
            Assert.Equal(TimeAssignmentDefOf.Work.color, schedule.Color);
            // Inside a caravan, the schedule box is left out.
            neutral.ParentHolder = new Caravan();
            Find.ColonistBar.MarkColonistsDirty();
            Assert.DoesNotContain(Game.Draw(neutral), c => c.What == "texture 54x54");
        }

        [Fact]
        public void StatusIconsAreDrawn()
        {
            Main.Settings.ShowGender = true;
            Main.Settings.RelationIcon = true;
            Main.Settings.DisplayWeapons = true;
            var pawn = Game.Colonist(0.5f);
            pawn.gender = Gender.Female;
            var hediffs = pawn.health.hediffSet.hediffs;
            hediffs.Add(new Hediff { def = HediffDefOf.PregnantHuman, Severity = 0.5f });
            hediffs.Add(new HediffWithComps { def = new HediffDef { makesImmunity = true }, Severity = 0.2f, comps = { new HediffComp_Immunizable { Immunity = 0.5f } } });
            hediffs.Add(new Hediff { def = HediffDefOf.Heatstroke, CurStageIndex = 2 });
            pawn.health.hediffSet.BleedRateTotal = 1f;
            var spouse = Game.Colonist(0.5f);
            pawn.relations.AddDirectRelation(PawnRelationDefOf.Spouse, spouse);
            var weaponIcon = new Texture2D(64, 64) { name = "rifle" };
            pawn.equipment.GetDirectlyHeldThings().Add(new ThingWithComps { def = new ThingDef { IsWeapon = true, uiIcon = weaponIcon, graphic = new Graphic(weaponIcon) } });
            pawn.Drafted = true;
            pawn.MentalStateDef = new MentalStateDef { label = "sad wander" };
            pawn.InspirationDef = new InspirationDef { label = "inspired creativity" };
            var role = new Precept_Role { Icon = new Texture2D(32, 32) { name = "leader" } };
            pawn.Ideo = new Ideo { Color = new Color(0.5f, 0f, 1f) };
            pawn.Ideo.Roles[pawn] = role;

            var drawn = Game.Draw(pawn);
            // Pregnancy at severity 0.5 shows the stork in yellow; an illness at severity 0.2
            // against immunity 0.5 shows green.
            Assert.Equal(new Color(1f, 1f, 0f, 1f), drawn.Drawn(Main.stork).Color);
            Assert.Equal(new Color(0f, 1f, 0f, 1f), drawn.Drawn(Main.illness).Color);
            Assert.Equal(Main.Settings.MinorHot, drawn.Drawn(Main.thermal).Color);
            // A bleed rate of 1 gives a 12-wide icon.
            Assert.Equal(12f, drawn.Drawn(Main.bleeding).Rect.width);
            Assert.Equal(Main.Settings.FemaleColor, drawn.Drawn(Main.female).Color);
            // The weapon covers the entry's width and is raised 10 from its bottom: 8 + 48 = 56,
            // so y is 46.
            Assert.Equal(new Rect(24f, 56f - 10f, 48f, 48f), drawn.Drawn(weaponIcon).Rect);
            // A non-aggressive mental state uses the game's icon at alpha 0.8, and the inspiration
            // icon is a third of 46 wide, about 15.333, compared to 3 decimals.
            Assert.Equal(new Color(1f, 1f, 1f, 0.8f), drawn.Drawn(Main.Icon_MentalStateNonAggro).Color);
            Assert.Equal(46f / 3f, drawn.Drawn(Main.Icon_Inspired).Rect.width, 3);
            // The role icon is tinted with the ideo's colour.
            Assert.Equal(pawn.Ideo.Color, drawn.Drawn(role.Icon).Color);
            var rings = drawn.Drawn(Main.rings);
            spouse.relations.AddDirectRelation(PawnRelationDefOf.Lover, Game.Colonist(0.5f));
            var spouseDrawn = Game.Draw(spouse);
            // Each relation keeps one colour seen from both partners: the spouse's rings match the
            // pawn's, while the spouse's heart for a second lover has another colour.
            Assert.Equal(rings.Color, spouseDrawn.Drawn(Main.rings).Color);
            Assert.NotEqual(rings.Color, spouseDrawn.Drawn(Main.heart).Color);

            pawn.Drafted = false;
            // In a cryptosleep casket, the icon covers the whole entry at (24, 8, 48, 48), and the
            // weapon of an undrafted pawn is hidden until WeaponShowMode is Always.
            pawn.ParentHolder = new Building_CryptosleepCasket();
            Find.ColonistBar.MarkColonistsDirty();
            drawn = Game.Draw(pawn);
            Assert.Equal(new Rect(24f, 8f, 48f, 48f), drawn.Drawn(Main.cryptosleep).Rect);
            Assert.DoesNotContain(drawn, c => c.Texture == weaponIcon);
            Main.Settings.WeaponShowMode = WeaponShowMode.Always;
            Find.ColonistBar.MarkColonistsDirty();
            Assert.Contains(Game.Draw(pawn), c => c.Texture == weaponIcon);
        }

        [Fact]
        public void PortraitModesHideColonists()
        {
            var happy = Game.Colonist(0.95f);
            var breaking = Game.Colonist(0.3f);
            happy.Position = breaking.Position = new IntVec3(5, 0, 5);
            // The view rect spans 0 to 10 on both axes, so the cell (5, 0, 5) is on screen.
            Find.CameraDriver.CurrentViewRect = new CellRect { minX = 0, minZ = 0, maxX = 10, maxZ = 10 };
            Main.Settings.PortraitMode = PortraitMode.ShowNone;
            // ShowNone draws nothing at all for the entry, not just no portrait.
            Assert.Empty(Game.Draw(happy));

            Main.Settings.PortraitMode = PortraitMode.ShowOnlyOnMap;
            Find.ColonistBar.MarkColonistsDirty();
            Assert.True(HasPortrait(Game.Draw(happy)));
            // When the current map is not the colonist's, ShowOnlyOnMap drops the portrait.
            Find.CurrentMap = new Map();
            Find.ColonistBar.MarkColonistsDirty();
            Assert.False(HasPortrait(Game.Draw(happy)));

            Main.Settings.PortraitMode = PortraitMode.ShowOnlyOnScreen;
            Find.CurrentMap = Game.Map;
            Find.ColonistBar.MarkColonistsDirty();
            Assert.True(HasPortrait(Game.Draw(happy)));
            // At x 50, the colonist is outside the view rect, so ShowOnlyOnScreen drops the
            // portrait.
            happy.Position = new IntVec3(50, 0, 5);
            Find.ColonistBar.MarkColonistsDirty();
            Assert.False(HasPortrait(Game.Draw(happy)));

            Main.Settings.PortraitMode = PortraitMode.ShowOnlyBreaking;
            Find.ColonistBar.MarkColonistsDirty();
            // Mood 0.95 is not breaking and 0.3 is, so only the second keeps its portrait.
            Assert.False(HasPortrait(Game.Draw(happy)));
            Assert.True(HasPortrait(Game.Draw(breaking)));
        }

        [Fact]
        public void HidingModesLeaveWhatTheySay()
        {
            var pawn = Game.Colonist(0.95f);
            Main.Settings.PortraitMode = PortraitMode.ShowNone;
            Main.Settings.HidingMode = HidingMode.ShowNameAndBox;
            // With no portrait, ShowNameAndBox leaves exactly two draws: the grey label background
            // and then the name.
            Assert.Equal(new[] { TexUI.GrayTextBG.name, pawn.LabelShortCap }, Game.Draw(pawn).Select(c => c.What));

            Main.Settings.HidingMode = HidingMode.ShowNameBoxPortrait;
            // The hiding mode changes with no MarkColonistsDirty, yet the next draw follows it.
            // ShowNameBoxPortrait keeps the background, portrait and name but drops the mood
            // texture.
            var drawn = Game.Draw(pawn);
            Assert.Contains(drawn, c => c.Texture == ColonistBar.BGTex);
            Assert.True(HasPortrait(drawn));
            Assert.Contains(drawn, c => c.What == pawn.LabelShortCap);
            Assert.DoesNotContain(drawn, c => c.Texture == Main.happyTex);
        }

        [Theory]
        [InlineData("ill")]
        [InlineData("bleeding")]
        [InlineData("hot")]
        [InlineData("cold")]
        [InlineData("mental state")]
        [InlineData("idle")]
        [InlineData("burning")]
        [InlineData("fleeing")]
        [InlineData("attacking")]
        public void TroubledColonistsShowUnderShowOnlyTroubled(string trouble)
        {
            Main.Settings.PortraitMode = PortraitMode.ShowOnlyTroubled;
            var pawn = Game.Colonist(0.95f);
            // A happy, untroubled colonist has no portrait under ShowOnlyTroubled, and each case
            // below adds exactly one trouble.
            Assert.False(HasPortrait(Game.Draw(pawn)));
            var hediffs = pawn.health.hediffSet.hediffs;
            switch (trouble)
            {
                // This illness has no immunity comp, only makesImmunity and a severity.
                case "ill": hediffs.Add(new HediffWithComps { def = new HediffDef { makesImmunity = true }, Severity = 0.1f }); break;
                case "bleeding": pawn.health.hediffSet.BleedRateTotal = 0.5f; break;
                case "hot": hediffs.Add(new Hediff { def = HediffDefOf.Heatstroke, CurStageIndex = 2 }); break;
                case "cold": hediffs.Add(new Hediff { def = HediffDefOf.Hypothermia, CurStageIndex = 2 }); break;
                case "mental state": pawn.MentalStateDef = new MentalStateDef { label = "wander" }; break;
                case "idle": pawn.mindState.IsIdle = true; GenDate.DaysPassed = 1; break;
                case "burning": pawn.Burning = true; break;
                case "fleeing": pawn.jobs.curJob = new Job { def = JobDefOf.FleeAndCower }; break;
                // Attacking needs both a combat job and a busy stance aimed at a thing.
                case "attacking": pawn.jobs.curJob = new Job { def = JobDefOf.Wait_Combat }; pawn.stances.curStance = new Stance_Busy { focusTarg = new LocalTargetInfo { Thing = new Thing() } }; break;
            }
            Find.ColonistBar.MarkColonistsDirty();
            Assert.True(HasPortrait(Game.Draw(pawn)));
        }

        /// <summary>
        /// With threshold 0.35, the break bounds are 0.05, 0.2 and 0.35, so 0.049 is extreme, 0.051
        /// major, 0.201 minor and 0.351 neutral. With 0.5, mood 0.45 is still minor. At 0.35, 0.65
        /// is neutral, 0.651 content and 0.901 happy.
        /// </summary>
        [Theory]
        [InlineData(0.35f, 0.049f, MoodLevel.Extreme)]
        [InlineData(0.35f, 0.051f, MoodLevel.Major)]
        [InlineData(0.35f, 0.201f, MoodLevel.Minor)]
        [InlineData(0.35f, 0.351f, MoodLevel.Neutral)]
        [InlineData(0.5f, 0.45f, MoodLevel.Minor)]
        [InlineData(0.35f, 0.65f, MoodLevel.Neutral)]
        [InlineData(0.35f, 0.651f, MoodLevel.Content)]
        [InlineData(0.35f, 0.901f, MoodLevel.Happy)]
        public void MoodLevelIsReadAgainstTheColonistsThresholdsFromTheFirstDraw(float breakThreshold, float mood, MoodLevel level)
        {
            var pawn = Game.Colonist(mood);
            pawn.stats[StatDefOf.MentalBreakThreshold] = breakThreshold;
            var cache = DrawAndCache(pawn);
            Assert.Equal(level, cache.MoodLevel);
            // The texture drawn is the cached one, and it is drawn exactly once.
            Assert.Equal(cache.MoodTexture, GUI.Drawn.Single(c => c.Texture == cache.MoodTexture).Texture);
        }

        /// <summary>
        /// Against immunity 0.5, severity 0.2 gives level 1 in green, 0.47 gives level 2 in yellow,
        /// and 0.6 and 0.9 give levels 3 and 4 in red.
        /// </summary>
        [Theory]
        [InlineData(0.2f, 0.5f, 1f, 0f, 1f, 0.4f)]
        [InlineData(0.47f, 0.5f, 2f, 1f, 1f, 0.4f)]
        [InlineData(0.6f, 0.5f, 3f, 1f, 0f, 0.4f)]
        [InlineData(0.9f, 0.5f, 4f, 1f, 0f, 0.4f)]
        public void IllnessColourFollowsSeverityAgainstImmunity(float severity, float immunity, float level, float red, float green, float alphaOffMap)
        {
            var pawn = Game.Colonist(0.5f);
            pawn.health.hediffSet.hediffs.Add(new HediffWithComps { def = new HediffDef { makesImmunity = true }, Severity = severity, comps = { new HediffComp_Immunizable { Immunity = immunity } } });
            // A new current map takes the colonist off the map in view, where the colour's alpha
            // is 0.4; level 4 instead flashes at 0.6 or more.
            Find.CurrentMap = new Map();
            var cache = DrawAndCache(pawn);
            Assert.Equal(level, cache.IllnessSeverity);
            Assert.Equal(new Color(red, green, 0f), new Color(cache.IllnessColor.r, cache.IllnessColor.g, cache.IllnessColor.b));
            Assert.True(level == 4f ? cache.IllnessColor.a >= 0.6f : cache.IllnessColor.a == alphaOffMap);
        }

        [Theory]
        [InlineData(true, 1, null)]
        [InlineData(true, 2, "MinorHot")]
        [InlineData(true, 3, "SeriousHot")]
        [InlineData(false, 2, "MinorCold")]
        [InlineData(false, 4, "SeriousCold")]
        public void ThermalColoursComeFromTheSettings(bool hot, int stage, string setting)
        {
            var pawn = Game.Colonist(0.5f);
            pawn.health.hediffSet.hediffs.Add(new Hediff { def = hot ? HediffDefOf.Heatstroke : HediffDefOf.Hypothermia, CurStageIndex = stage });
            Find.CurrentMap = new Map();
            Find.ColonistBar.MarkColonistsDirty();
            var icon = Game.Draw(pawn).Where(c => c.Texture == Main.thermal).ToList();
            // Heatstroke at stage 1 shows no icon.
            if (setting == null)
            {
                Assert.Empty(icon);
                return;
            }
            // The expected colour is read by field name, so each InlineData string must name a
            // public Color field of MoodPatchSettings; otherwise GetField returns null and the
            // test fails.
            var expected = (Color)typeof(MoodPatchSettings).GetField(setting).GetValue(Main.Settings);
            Assert.Equal(new Color(expected.r, expected.g, expected.b), new Color(icon[0].Color.r, icon[0].Color.g, icon[0].Color.b));
            // Only RGB is compared above; alpha is 0.4, except at stage 4, where it flashes at 0.6
            // or more.
            Assert.True(stage == 4 ? icon[0].Color.a >= 0.6f : icon[0].Color.a == 0.4f);
        }

        [Theory]
        [InlineData(10f, 20f, true)]
        [InlineData(4f, 20f, false)]
        [InlineData(2f, 16f, false)]
        [InlineData(0.5f, 12f, false)]
        public void BleedingIconSizeAndFlashFollowTimeToDeath(float bleedRate, float size, bool flash)
        {
            var pawn = Game.Colonist(0.5f);
            pawn.health.hediffSet.BleedRateTotal = bleedRate;
            Find.CurrentMap = new Map();
            DrawAndCache(pawn);
            var drawn = GUI.Drawn.Single(c => c.Texture == Main.bleeding);
            Assert.Equal(size, drawn.Rect.width);
            Assert.Equal(flash, drawn.Color.a >= 0.6f);
        }

        [Fact]
        public void CacheIsRebuiltAfterTheRefreshRateOrWhenTheRectMoves()
        {
            // With a refresh rate of 500, the 600 ms sleeps below let the cache expire in real
            // time.
            Main.Settings.RefreshRate = 500;
            var pawn = Game.Colonist(0.95f);
            Game.Draw(pawn);
            pawn.needs.mood.CurLevel = 0.5f;
            // Within the refresh window, the cached happy mood is still drawn, but a draw at a new
            // rect rebuilds at once and shows neutral.
            Assert.Contains(Game.Draw(pawn), c => c.Texture == Main.happyTex);
            Assert.Contains(Game.Draw(pawn, rect: new Rect(96f, 8f, 48f, 48f)), c => c.Texture == Main.neutralTex);
            pawn.needs.mood.CurLevel = 0.3f;
            Thread.Sleep(600);
            // After the wait, mood 0.3 is read again and gives a minor break at the same new rect.
            Assert.Contains(Game.Draw(pawn, rect: new Rect(96f, 8f, 48f, 48f)), c => c.Texture == Main.minorBreakTex);

            Find.ColonistBar.MarkColonistsDirty();
            // MarkColonistsDirty empties the whole cache, not just one entry.
            Assert.Empty(Main.MoodCache);

            Main.Settings.ForcePortrait = true;
            var portrait = Game.Draw(pawn).Single(c => c.What.StartsWith("portrait of")).What;
            pawn.Drafted = true;
            Thread.Sleep(600);
            // With ForcePortrait, drafting changes the portrait's label once the refresh period
            // has passed, so the portrait is rebuilt with the cache.
            Assert.NotEqual(portrait, Game.Draw(pawn).Single(c => c.What.StartsWith("portrait of")).What);
        }
    }
}
