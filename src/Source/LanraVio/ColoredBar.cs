/*
 * Stores the mood bar's user options, draws its scrollable settings page, and builds a reusable
 * outlined box texture. MoodPatchSettings holds colors, toggles, modes and numbers and saves and
 * loads them through Scribe_Values in ExposeData. MoodPatchMod loads that object once, maps three
 * enums' member names to values for radio lists, and on each draw of the settings window edits the
 * settings fields directly through Listing_Standard widgets. Changing any of the six mood colors
 * also replaces the matching shared texture on Main; the reset and apply buttons clear
 * Main.MoodCache, and every draw ends by calling MoodPatch.CGMarkColonistsDirty. TextureCache
 * rebuilds its white outline texture only when size or thickness changes.
 */
using System;
using System.Collections.Generic;
using SettingsHelper;
using UnityEngine;
using Verse;

namespace ColoredMoodBar13
{
	/// <summary>
	/// Field initializers are the values a fresh install starts with. ExposeData repeats the same
	/// values as fallbacks for missing keys, and the reset button sets most of them again by hand,
	/// so a changed default has to be edited in all three places to stay consistent.
	/// </summary>
	public class MoodPatchSettings : ModSettings
	{
		/// <summary>
		/// The six mood colors are all partly transparent, with alpha 0.44.
		/// </summary>
		public Color Extreme = new Color(1, 0, 0, 0.44f);
		public Color Major = new Color(1, 0.5f, 0.31f, 0.44f);
		public Color Minor = new Color(1, 0.96f, 0.016f, 0.44f);
		public Color Neutral = new Color(.87f, .96f, .79f, 0.44f);
		public Color Content = new Color(0, 1, 1, 0.44f);
		public Color Happy = new Color(0.1f, 0.75f, 0.2f, 0.44f);

		public bool BreakBox = true;
		public bool BreakBoxOnTop = false;
		public bool NeutralBreakBox = false;
		public bool ScheduleBox = false;
		public bool IllnessIcon = true;
		public bool BleedingIcon = true;
		public bool AltLabel = true;
		public bool ForcePortrait = false;
		public bool CryptoIcon = true;
		public bool RelationIcon = false;

		public bool ShowGender = false;
		public Color MaleColor = new Color(0f, 0f, 1f);
		public Color FemaleColor = new Color(1f, 0f, 0f);
		public Color NeutColor = new Color(0f, 1f, 0f);

		public bool ThermalIcon = true;
		public Color MinorHot = new Color(1f, 1f, 0f, 1f);
		public Color SeriousHot = new Color(1f, .5f, .0f, 1f);
		public Color MinorCold = new Color(.5f, .5f, 1f, 1f);
		public Color SeriousCold = new Color(.0f, 1f, 1f, 1f);

		/// <summary>
		/// Measured in milliseconds, going by the settings label. The slider keeps it between 15
		/// and 2000.
		/// </summary>
		public int RefreshRate = 150;

		/// <summary>
		/// ExposeData never saves or loads these, so after loading they still hold their
		/// initializer values. The reset button copies them back into the six mood colors above.
		/// </summary>
		public Color DefaultExtreme = new Color(1, 0, 0, 0.44f);
		public Color DefaultMajor = new Color(1, 0.5f, 0.31f, 0.44f);
		public Color DefaultMinor = new Color(1, 0.96f, 0.016f, 0.44f);
		public Color DefaultNeutral = new Color(.87f, .96f, .79f, 0.44f);
		public Color DefaultContent = new Color(0, 1, 1, 0.44f);
		public Color DefaultHappy = new Color(0.1f, 0.75f, 0.2f, 0.44f);

		public PortraitMode PortraitMode = PortraitMode.ShowAll;

		public HidingMode HidingMode = HidingMode.HideAll;

		public bool DisplayWeapons = false;
		public WeaponShowMode WeaponShowMode = WeaponShowMode.Drafted;
		public float WeaponShowScale = 1f;
		/// <summary>
		/// Set by a slider ranging from -200 to 200 and truncated to an int.
		/// </summary>
		public int WeaponPlacementOffset = -10;

		/// <summary>
		/// Each key string names the saved entry. Renaming a key makes existing saves fall back to
		/// the third argument. The key list here has to stay in step with the public fields above.
		/// </summary>
		public override void ExposeData()
        {
			Scribe_Values.Look(ref Extreme, "Extreme", new Color(1f, 0f, 0f, 0.44f));
			Scribe_Values.Look(ref Major, "Major", new Color(1f, 0.5f, 0.31f, 0.44f));
			Scribe_Values.Look(ref Minor, "Minor", new Color(1, 0.96f, 0.016f, 0.44f));
			Scribe_Values.Look(ref Neutral, "Neutral", new Color(.87f, .96f, .79f, 0.44f));
			Scribe_Values.Look(ref Content, "Content", new Color(0, 1, 1, 0.44f));
			Scribe_Values.Look(ref Happy, "Happy", new Color(0.1f, 0.75f, 0.2f, 0.44f));
			
			Scribe_Values.Look(ref BreakBox, "BreakBox", true);
			Scribe_Values.Look(ref BreakBoxOnTop, "BreakBoxOnTop", false);
			Scribe_Values.Look(ref NeutralBreakBox, "NeutralBreakBox", false);
			Scribe_Values.Look(ref ScheduleBox, "ScheduleBox", false);
			Scribe_Values.Look(ref IllnessIcon, "IllnessIcon", true);
			Scribe_Values.Look(ref BleedingIcon, "BleedingIcon", true);
			Scribe_Values.Look(ref AltLabel, "AltLabel", true);
			Scribe_Values.Look(ref ForcePortrait, "ForcePortrait", false);
			Scribe_Values.Look(ref CryptoIcon, "CryptoIcon", true);
			Scribe_Values.Look(ref RelationIcon, "RelationIcon", false);

			Scribe_Values.Look(ref ShowGender, "ShowGender", false);
			Scribe_Values.Look(ref MaleColor, "MaleColor", new Color(0f, 0f, 1f));
			Scribe_Values.Look(ref FemaleColor, "FemaleColor", new Color(1f, 0f, 0f));
			Scribe_Values.Look(ref NeutColor, "NeutColor", new Color(0f, 1f, 0f));

			Scribe_Values.Look(ref ThermalIcon, "ThermalIcon", true);
			Scribe_Values.Look(ref MinorHot, "MinorHot", new Color(1f, 1f, 0f, 1f));
			Scribe_Values.Look(ref SeriousHot, "SeriousHot", new Color(1f, .5f, .0f, 1f));
			Scribe_Values.Look(ref MinorCold, "MinorCold", new Color(.5f, .5f, 1f, 1f));
			Scribe_Values.Look(ref SeriousCold, "SeriousCold", new Color(.0f, 1f, 1f, 1f));
			Scribe_Values.Look(ref RefreshRate, "RefreshRate", 150);
			Scribe_Values.Look(ref PortraitMode, "PortraitMode", PortraitMode.ShowAll);
			Scribe_Values.Look(ref HidingMode, "HidingMode", HidingMode.HideAll);
			Scribe_Values.Look(ref DisplayWeapons, "DisplayWeapons", false);
			Scribe_Values.Look(ref WeaponShowMode, "WeaponShowMode", WeaponShowMode.Drafted);
			Scribe_Values.Look(ref WeaponShowScale, "WeaponShowScale", 1f);
			Scribe_Values.Look(ref WeaponPlacementOffset, "WeaponPlacementOffset", -10);
			base.ExposeData();
		}
	}

	public class MoodPatchMod : Mod
	{
		/// <summary>
		/// This is the instance GetSettings returns, so every widget edit below writes straight
		/// into the live settings object.
		/// </summary>
		MoodPatchSettings settings;
		/// <summary>
		/// Keys are the raw enum member names from Enum.GetName, and those names appear as the
		/// radio button labels.
		/// </summary>
		Dictionary<string, PortraitMode> PortraitModes;
		Dictionary<string, HidingMode> HidingModes;
		Dictionary<string, WeaponShowMode> WeaponShowModes;
		/// <summary>
		/// Kept between frames so the scroll offset survives redraws.
		/// </summary>
		private Vector2 ScrollPosition = Vector2.zero;
		private Listing_Standard listingStandard = new Listing_Standard();
		/// <summary>
		/// Content height measured at the end of the previous draw and used as the scroll view's
		/// inner height. It is 500 until the first draw has measured it.
		/// </summary>
		private float _height = 500f;

		public MoodPatchMod(ModContentPack content)
            : base(content)
        {
			settings = GetSettings<MoodPatchSettings>();
			// Writes the freshly loaded settings back out right after loading them.
			settings.Write();

			PortraitModes = new Dictionary<string, PortraitMode>();

			// Each of these enums has distinct values, so every name is unique. A member sharing
			// another's value would make GetName repeat a name, and Add would then throw.
			foreach (PortraitMode mode in Enum.GetValues(typeof(PortraitMode)))
			{
				PortraitModes.Add(Enum.GetName(typeof(PortraitMode), mode), mode);
			}

			HidingModes = new Dictionary<string, HidingMode>();

			foreach (HidingMode mode in Enum.GetValues(typeof(HidingMode)))
			{
				HidingModes.Add(Enum.GetName(typeof(HidingMode), mode), mode);
			}

			WeaponShowModes = new Dictionary<string, WeaponShowMode>();

			foreach (WeaponShowMode mode in Enum.GetValues(typeof(WeaponShowMode)))
			{
				WeaponShowModes.Add(Enum.GetName(typeof(WeaponShowMode), mode), mode);
			}
		}

		public override void DoSettingsWindowContents(Rect inRect)
        {
			// Puts the inner rectangle at the origin and sizes it from the last measured height,
			// so the scroll view shows inRect as a viewport over it.
			Rect outRect = inRect.AtZero();
			outRect.height = _height;
			Widgets.BeginScrollView(inRect, ref ScrollPosition, outRect, true);
			GUI.BeginGroup(outRect);
			// Raised to 9999 after the scroll view and group have been opened, so the listing can
			// lay out every row. The real height is measured later from the listing's last row.
			outRect.height = 9999f;
			listingStandard.Begin(outRect.ContractedBy(20));

			listingStandard.Label("Version: " + Main.GetVersion());

			// Each mood color callback destroys the old Texture2D on Main before creating one in
			// the new color. Unity objects are not freed by garbage collection, so dropping the
			// reference alone would leave the old texture alive.
			SettingsHelper.ListingStandardHelper.AddColorPickerButton(listingStandard, "Extreme Break Color", settings.Extreme, s =>
			{
				settings.Extreme = s;
				UnityEngine.Object.Destroy(Main.extremeBreakTex);
				Main.extremeBreakTex = SolidColorMaterials.NewSolidColorTexture(settings.Extreme);
			});
			SettingsHelper.ListingStandardHelper.AddColorPickerButton(listingStandard, "Major Break Color", settings.Major, s =>
			{
				settings.Major = s;
				UnityEngine.Object.Destroy(Main.majorBreakTex);
				Main.majorBreakTex = SolidColorMaterials.NewSolidColorTexture(settings.Major);
			});
			SettingsHelper.ListingStandardHelper.AddColorPickerButton(listingStandard, "Minor Break Color", settings.Minor, s =>
			{
				settings.Minor = s;
				UnityEngine.Object.Destroy(Main.minorBreakTex);
				Main.minorBreakTex = SolidColorMaterials.NewSolidColorTexture(settings.Minor);
			});
			SettingsHelper.ListingStandardHelper.AddColorPickerButton(listingStandard, "Neutral Color", settings.Neutral, s =>
			{
				settings.Neutral = s;
				UnityEngine.Object.Destroy(Main.neutralTex);
				Main.neutralTex = SolidColorMaterials.NewSolidColorTexture(settings.Neutral);
			});
			SettingsHelper.ListingStandardHelper.AddColorPickerButton(listingStandard, "Content Color", settings.Content, s =>
			{
				settings.Content = s;
				UnityEngine.Object.Destroy(Main.contentTex);
				Main.contentTex = SolidColorMaterials.NewSolidColorTexture(settings.Content);
			});
			SettingsHelper.ListingStandardHelper.AddColorPickerButton(listingStandard, "Happy Color", settings.Happy, s =>
			{
				settings.Happy = s;
				UnityEngine.Object.Destroy(Main.happyTex);
				Main.happyTex = SolidColorMaterials.NewSolidColorTexture(settings.Happy);
			});
			listingStandard.Gap();
			listingStandard.CheckboxLabeled("Include Break Box", ref settings.BreakBox, "This adds an outline to mood bar item when the colonist is at risk having a mood break.");
			listingStandard.CheckboxLabeled("Break Box On Top", ref settings.BreakBoxOnTop, "This puts the Break Box on top of the colonist portrait to make it more visible.");
			listingStandard.CheckboxLabeled("Neutral Break Box", ref settings.NeutralBreakBox, "This adds a Break Box when the colonist is in a Neutral mood.");
			listingStandard.CheckboxLabeled("Schedule Box", ref settings.ScheduleBox, "This adds an outline to the mood bar item that corresponds with colonist's current schedule.");
			listingStandard.CheckboxLabeled("Illness Icon", ref settings.IllnessIcon, "This adds an icon to the mood bar item when a colonist has illness that requires immunity." +
				"\r\nRed = Infection > Immunity," +
				"\r\nYellow = Immunity > Infection by less than 5%," +
				"\r\nGreen Immunity > Infection by more than 5%");
			listingStandard.CheckboxLabeled("Bleeding Icon", ref settings.BleedingIcon, "This adds an icon to the mood bar item when a colonist is bleeding. The size of the icon depends on how close the colonist is to death.");
			listingStandard.CheckboxLabeled("Alternate Label (Faster But Experimental)", ref settings.AltLabel, "This uses a different method to draw the colonist name label which should be faster then the vanilla method.");
			listingStandard.CheckboxLabeled("Force Portrait Refresh On Draft", ref settings.ForcePortrait, "This forces a portrait refresh when a colonist is drafted or undrafted (by request of Robin).");
			listingStandard.CheckboxLabeled("Cryptosleep Icon", ref settings.CryptoIcon, "This will add an icon showing when a colonist is in cryptosleep.");
			listingStandard.CheckboxLabeled("Relationship Icon", ref settings.RelationIcon, "This will add icons showing when colonists are in a love relationship.");

			listingStandard.GapLine();

			listingStandard.CheckboxLabeled("Show Gender", ref settings.ShowGender, "This adds an idon to the mood bar items that shows the colonist's gender.");
			// Gender colors are only offered while the option is on. Unlike the mood colors, they
			// are only stored and no texture on Main is rebuilt.
			if (settings.ShowGender)
            {
				SettingsHelper.ListingStandardHelper.AddColorPickerButton(listingStandard, "Male Color", settings.MaleColor, s =>
				{
					settings.MaleColor = s;
				});
				SettingsHelper.ListingStandardHelper.AddColorPickerButton(listingStandard, "Female Color", settings.FemaleColor, s =>
				{
					settings.FemaleColor = s;
				});
				SettingsHelper.ListingStandardHelper.AddColorPickerButton(listingStandard, "Neutral Color", settings.NeutColor, s =>
				{
					settings.NeutColor = s;
				});
			}

			listingStandard.GapLine();

			listingStandard.CheckboxLabeled("Thermal Icon", ref settings.ThermalIcon, "This adds an icon to the mood bar item when the colonist is hypothermic or heat stroking. The colors can be defined below.");
			// The thermal colors are stored only, like the gender colors, and are hidden while the
			// icon is off.
			if (settings.ThermalIcon)
            {
				SettingsHelper.ListingStandardHelper.AddColorPickerButton(listingStandard, "Minor Hot Color", settings.MinorHot, s =>
				{
					settings.MinorHot = s;
				});
				SettingsHelper.ListingStandardHelper.AddColorPickerButton(listingStandard, "Serious Hot Color", settings.SeriousHot, s =>
				{
					settings.SeriousHot = s;
				});
				SettingsHelper.ListingStandardHelper.AddColorPickerButton(listingStandard, "Minor Cold Color", settings.MinorCold, s =>
				{
					settings.MinorCold = s;
				});
				SettingsHelper.ListingStandardHelper.AddColorPickerButton(listingStandard, "Serious Cold Color", settings.SeriousCold, s =>
				{
					settings.SeriousCold = s;
				});
			}

			listingStandard.GapLine();

			listingStandard.CheckboxLabeled("Show Weapon", ref settings.DisplayWeapons, "This adds the ability to show the colonists weapon.");
			if (settings.DisplayWeapons)
            {
				listingStandard.Label("Show Weapon Mode", -1, "This allows you to select between always showing the weapon or only when drafted.");
				AddRadioList<WeaponShowMode>(listingStandard, GenerateLabeledRadioValues(WeaponShowModes), ref settings.WeaponShowMode);
				listingStandard.Label("Weapon Placement Offset", -1, "The vertial position of the Weapon.");
				// The cast truncates toward zero. For example, a slider value of 12.7 becomes 12,
				// and -12.7 becomes -12.
				settings.WeaponPlacementOffset = (int)listingStandard.Slider(settings.WeaponPlacementOffset, -200, 200);
				listingStandard.Label("Weapon Size", -1, "The size of the Weapon.");
				// Scale is kept as a float between 0.1 and 5.
				settings.WeaponShowScale = listingStandard.Slider(settings.WeaponShowScale, 0.1f, 5f);
			}

			listingStandard.GapLine();

			listingStandard.Label("Portrait Mode", -1, "This allows you to hide colonists based on different critria. This will help improve performance." +
				"\r\nShowAll = Show all colonists." +
				"\r\nShowNone = Hide All Colonists." +
				"\r\nShowOnlyOnMap = Only show colonists on the curently viewed map." +
				"\r\nShowOnlyOnScreen = Only show colonists that are currently on screen." +
				"\r\nShowOnlyBreaking = Only show colonists that are at risk of mood breaks." +
				"\r\nShowOnlyTroubled = Only show colonists that have an issue such as mood, health, etc.");
			// The radio list writes the chosen value through ref into settings.PortraitMode during
			// this draw.
			AddRadioList<PortraitMode>(listingStandard, GenerateLabeledRadioValues(PortraitModes), ref settings.PortraitMode);
			// Relies on ShowAll being the first PortraitMode member. Any later mode has a greater
			// value and shows the Hiding Mode options.
			if (settings.PortraitMode > PortraitMode.ShowAll)
			{
				listingStandard.GapLine();
				listingStandard.Label("Hiding Mode", -1, "This lets you define what is hidden by the Portrait Mode." +
					"\r\nHideAll = Hide the entire mood bar item." +
					"\r\nShowOnlyName = Only show the colonist's name label when hidden." +
					"\r\nShowNameAndBox = Only show the colonist's name label and the box (without the portrate, mood or icons)." +
					"\r\nShowNameBoxPortrate = Only show the colonist's name label, the box and the portrate (but not mood or icons).");
				AddRadioList<HidingMode>(listingStandard, GenerateLabeledRadioValues(HidingModes), ref settings.HidingMode);
            }

			

			listingStandard.GapLine();
			listingStandard.Label($"Refresh Rate - {settings.RefreshRate.ToString()}ms", -1, "How often the data cache is updated for each colonist. The higher this is the longer it will take for changes to by applied to the mood bar.");
			// Sliders return floats, and the cast truncates. For example, 149.9 is stored as 149.
			settings.RefreshRate = (int)listingStandard.Slider(settings.RefreshRate, 15, 2000);

			listingStandard.GapLine();
			// Restores the listed fields, rebuilds the six mood textures from the restored colors,
			// and clears MoodCache. The textures must be rebuilt after the colors are assigned, or
			// they would keep the old colors.
			if (listingStandard.ButtonTextLabeled("Reset To Default", "Reset"))
			{
				settings.Extreme = settings.DefaultExtreme;
				settings.Major = settings.DefaultMajor;
				settings.Minor = settings.DefaultMinor;
				settings.Neutral = settings.DefaultNeutral;
				settings.Content = settings.DefaultContent;
				settings.Happy = settings.DefaultHappy;
				settings.BreakBox = true;
				settings.BreakBoxOnTop = false;
				settings.NeutralBreakBox = false;
				settings.ScheduleBox = false;
				settings.IllnessIcon = true;
				settings.BleedingIcon = true;
				settings.AltLabel = true;
				settings.ForcePortrait = false;
				settings.CryptoIcon = true;
				settings.RelationIcon = true;
				settings.ShowGender = false;
				settings.MaleColor = new UnityEngine.Color(0f, 0f, 1f, 1f);
				settings.FemaleColor = new UnityEngine.Color(1f, 0f, 0f, 1f);
				settings.NeutColor = new UnityEngine.Color(0f, 1f, 0f, 1f);
				settings.ThermalIcon = true;
				settings.MinorHot = new UnityEngine.Color(1f, 1f, 0f, 1f);
				settings.SeriousHot = new UnityEngine.Color(1f, .5f, .0f, 1f);
				settings.MinorCold = new UnityEngine.Color(.5f, .5f, 1f, 1f);
				settings.SeriousCold = new UnityEngine.Color(.0f, 1f, 1f, 1f);
				settings.RefreshRate = 150;
				settings.PortraitMode = PortraitMode.ShowAll;
				settings.DisplayWeapons = false;
				settings.WeaponShowMode = WeaponShowMode.Drafted;
				settings.WeaponShowScale = 1f;
				settings.WeaponPlacementOffset = -10;
				UnityEngine.Object.Destroy(Main.extremeBreakTex);
				Main.extremeBreakTex = SolidColorMaterials.NewSolidColorTexture(settings.Extreme);
				UnityEngine.Object.Destroy(Main.majorBreakTex);
				Main.majorBreakTex = SolidColorMaterials.NewSolidColorTexture(settings.Major);
				UnityEngine.Object.Destroy(Main.minorBreakTex);
				Main.minorBreakTex = SolidColorMaterials.NewSolidColorTexture(settings.Minor);
				UnityEngine.Object.Destroy(Main.neutralTex);
				Main.neutralTex = SolidColorMaterials.NewSolidColorTexture(settings.Neutral);
				UnityEngine.Object.Destroy(Main.contentTex);
				Main.contentTex = SolidColorMaterials.NewSolidColorTexture(settings.Content);
				UnityEngine.Object.Destroy(Main.happyTex);
				Main.happyTex = SolidColorMaterials.NewSolidColorTexture(settings.Happy);
				Main.MoodCache.Clear();
			}
			listingStandard.Gap();
			// Only clears MoodCache, which makes cached colonist data get recomputed on the next
			// refresh instead of waiting for RefreshRate.
			if (listingStandard.ButtonTextLabeled("Apply Now", "Apply"))
			{
				Main.MoodCache.Clear();
			}

			// Reserves a final 25-pixel row and records its bottom edge as the total content
			// height. Because the scroll view already began with the old value, the scroll area
			// catches up one draw after sections expand or collapse.
			_height = listingStandard.GetRect(25).yMax;
			listingStandard.End();
			GUI.EndGroup();
			Widgets.EndScrollView();

			// Runs after the scroll view is closed, so anything the base class draws sits outside
			// the scrolled content.
			base.DoSettingsWindowContents(inRect);
			// Called with null on every draw of the settings window, so setting changes reach the
			// colonist bar without a separate trigger.
			MoodPatch.CGMarkColonistsDirty(null);
		}
		/// <summary>
		/// Draws one radio row per item, marked as selected when EqualityComparer.Default finds its
		/// value equal to val. A click assigns that item's value through ref, so the caller's field
		/// changes in the same draw. The list ends with the helper's standard gap.
		/// </summary>
		private static void AddRadioList<T>(Listing_Standard listing_Standard, List<ListingStandardHelper.LabeledRadioValue<T>> items, ref T val, float? height = null)
		{
			foreach (var item in items)
			{
				if (Widgets.RadioButtonLabeled(ListingStandardHelper.GetRect(listing_Standard, height), item.Label, EqualityComparer<T>.Default.Equals(item.Value, val)))
				{
					val = item.Value;
				}
			}
			listing_Standard.Gap(ListingStandardHelper.Gap);
		}

		/// <summary>
		/// Wraps each dictionary pair as a LabeledRadioValue, with the name as the label. Rows
		/// appear in the dictionary's enumeration order.
		/// </summary>
		private static List<ListingStandardHelper.LabeledRadioValue<T>> GenerateLabeledRadioValues<T>(Dictionary<string, T> dict)
		{
			var items = new List<ListingStandardHelper.LabeledRadioValue<T>>();
			foreach (KeyValuePair<string, T> kvp in dict)
			{
				items.Add(new ListingStandardHelper.LabeledRadioValue<T>(kvp.Key, kvp.Value));
			}
			return items;
		}


		/// <summary>
		/// The title of this mod's entry in the game's mod settings list.
		/// </summary>
		public override string SettingsCategory()
        {
			return "Color Coded Mood Bar";
		}
    }

	/// <summary>
	/// Six levels from Extreme to Happy, matching the six mood color fields in the same order.
	/// </summary>
	public enum MoodLevel
    {
		Extreme,
		Major,
		Minor,
		Neutral,
		Content,
		Happy,
    }

	/// <summary>
	/// ShowAll must stay the first member, because the settings page compares PortraitMode with
	/// ShowAll using the &gt; operator.
	/// </summary>
	public enum PortraitMode
    {
		ShowAll,
		ShowNone,
		ShowOnlyOnMap,
		ShowOnlyOnScreen,
		ShowOnlyBreaking,
		ShowOnlyTroubled
    }

	/// <summary>
	/// The member names appear directly as radio labels, so renaming a member changes the text the
	/// user sees.
	/// </summary>
	public enum HidingMode
    {
		HideAll,
		ShowOnlyName,
		ShowNameAndBox,
		ShowNameBoxPortrait
    }

	public enum MessageType
    {
		Message,
		Warning,
		Error
    }

	/// <summary>
	/// Drafted is the first member and is the default in the settings.
	/// </summary>
	public enum WeaponShowMode
    {
		Drafted,
		Always
    }

	// In the order of the temperature hediffs' stages, since CurStageIndex is cast to it
	public enum TemperatureInjuryStage
	{
		/// <summary>
		/// By that cast, stage index 0 maps to Hidden and index 5 maps to Deadly.
		/// </summary>
		Hidden,
		Initial,
		Minor,
		Major,
		Serious,
		Deadly
	}

	/// <summary>
	/// Holds one texture per instance and reuses it between calls. Callers share the returned
	/// Texture2D, so a later call with a different size changes a texture they may still be
	/// holding.
	/// </summary>
	public class TextureCache
    {
		private Texture2D Texture;
		private int _width;
		private int _height;
		private int _thick;

		private bool _hasTexture;

		/// <summary>
		/// Truncates width, height and thickness to ints, and returns the cached texture untouched
		/// when all three match the last build. Otherwise it fills the texture with transparent
		/// pixels plus a white border thick pixels wide. For example, 5x4 with thickness 1 paints
		/// rows 0 and 3 fully, then columns 0 and 4 in rows 1 to 2, leaving a 3x2 clear interior of
		/// 6 pixels. The ref parameters are only read.
		/// </summary>
		public Texture2D CreateBox(ref Rect rect, ref float thickness)
        {
			var Width = (int)rect.width;
			var Height = (int)rect.height;
			var thick = (int)thickness;
			if (_hasTexture)
            {
				if (_width == Width && _height == Height && _thick == thick)
                {
					return Texture;
                }
				// Resize reuses the existing Texture2D object, so references handed out earlier
				// now point at the resized box.
				Texture.Resize(Width, Height);
            } else
            {
				Texture = new Texture2D(Width, Height);
            }
			_width = Width;
			_height = Height;
			_thick = thick;
			// Pixels are stored row by row, with the pixel at column i and row j at index j *
			// Width + i.
			var cols = new Color[Width * Height];
			for (int i = 0; i < cols.Length; i++)
			{
				cols[i] = Color.clear;
			}
			for (int i = 0; i < Width; i++)
			{
				for (int j = 0; j < thick; j++)
				{
					cols[j * Width + i] = Color.white;
				}
			}
			// Paints the last thick rows, forming the opposite horizontal edge.
			for (int i = 0; i < Width; i++)
			{
				for (int j = Height - thick; j < Height; j++)
				{
					cols[j * Width + i] = Color.white;
				}
			}
			// The side columns cover only rows thick through Height - thick - 1, because the top
			// and bottom loops already painted the corner rows.
			for (int i = 0; i < thick; i++)
			{
				for (int j = thick; j < Height - thick; j++)
				{
					cols[j * Width + i] = Color.white;
				}
			}
			for (int i = Width - thick; i < Width; i++)
			{
				for (int j = thick; j < Height - thick; j++)
				{
					cols[j * Width + i] = Color.white;
				}
			}
			// SetPixels takes the whole array in one call, so its length must equal Width *
			// Height; the array is sized that way above.
			Texture.SetPixels(cols);
			// Apply uploads the pixel changes to the GPU. Without it, the new border would not be
			// drawn.
			Texture.Apply();
			// Set only after the first successful build, so later calls know a Texture exists and
			// can resize it instead of creating a new one.
			_hasTexture = true;
			return Texture;
		}
	}
}
