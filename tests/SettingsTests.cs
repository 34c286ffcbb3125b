/*
 * Drives the settings page the way a player would and checks that the settings change, the
 * textures follow and the settings survive a write and a read. Game.SettingsPage draws one frame.
 * Click finds a control by its label in that frame, sends a mouse-down at a share of its width and
 * returns the next frame, so calls can be chained. A later click can start its search after
 * another label when the same label appears more than once.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using Verse;
using Xunit;

namespace ColoredMoodBar13.Tests
{
    public class SettingsTests
    {
        public SettingsTests() => Game.Reset();

        [Fact]
        public void ClicksOnTheSettingsPageChangeTheSettings()
        {
            var settings = Main.Settings;
            var page = Game.SettingsPage();
            Assert.Contains(page, c => c.What == "Version: 1.4.3580.1");

            // Each click searches the frame returned by the click before it, so a control that
            // moved after a change is found at its new place.
            page = page.Click("Include Break Box").Click("Show Weapon").Click("ShowNone").Click("ShowNameAndBox");
            Assert.False(settings.BreakBox);
            Assert.Equal(PortraitMode.ShowNone, settings.PortraitMode);
            Assert.Equal(HidingMode.ShowNameAndBox, settings.HidingMode);
            // Clicking at 0 hits the left end of the refresh slider, which the assertion shows as
            // 15.
            page = page.Click("Always").Click("slider 1", 0.5f, "Weapon Size").Click("slider 150", 0f);
            Assert.Equal(WeaponShowMode.Always, settings.WeaponShowMode);
            Assert.Equal(2.55f, settings.WeaponShowScale, 3);
            Assert.Equal(15, settings.RefreshRate);

            // The first click opens the extreme color's controls. The second clicks the G control
            // after that label at a quarter of its width, which sets green to 0.25.
            page = page.Click("Extreme Break Color").Click("G", 0.25f, "Extreme Break Color");
            Assert.Equal(new Color(1f, 0.25f, 0f, 0.44f), settings.Extreme);
            // The clicks above switched to ShowNone; ShowAll puts the colonist back on the bar so
            // its fill can be checked.
            settings.PortraitMode = PortraitMode.ShowAll;
            // A mood of 0.04 selects the extreme break fill.
            var extreme = Game.Colonist(0.04f);
            var fill = Game.Draw(extreme).Single(c => c.Texture == Main.extremeBreakTex);
            // The fill texture must already carry the color chosen on the page.
            Assert.Equal(settings.Extreme, ((Texture2D)fill.Texture).GetPixel(0, 0));

            // This draw fills MoodCache, so its emptiness after Apply shows that Apply cleared it.
            Game.Draw(extreme);
            page.Click("Apply");
            Assert.Empty(Main.MoodCache);
        }

        [Fact]
        public void ResetToDefaultRestoresWhatItsLinesSet()
        {
            Game.SettingsPage().Click("Include Break Box").Click("Show Gender").Click("ShowOnlyBreaking").Click("Happy Color").Click("R", 0f, "Happy Color")
                .Click("slider 150", 1f).Click("Reset");
            var settings = Main.Settings;
            Assert.True(settings.BreakBox);
            Assert.False(settings.ShowGender);
            Assert.Equal(PortraitMode.ShowAll, settings.PortraitMode);
            Assert.Equal(settings.DefaultHappy, settings.Happy);
            Assert.Equal(150, settings.RefreshRate);
            // A mood of 0.95 selects the happy fill, whose texture must be rebuilt from the
            // default color.
            var fill = Game.Draw(Game.Colonist(0.95f)).Single(c => c.Texture == Main.happyTex);
            Assert.Equal(settings.DefaultHappy, ((Texture2D)fill.Texture).GetPixel(0, 0));
        }

        [Fact]
        public void WrittenSettingsAreReadBackAtTheNextStart()
        {
            var content = LoadedModManager.GetMod<MoodPatchMod>().Content;
            Main.Settings.Extreme = new Color(0.2f, 0.4f, 0.6f, 0.8f);
            Main.Settings.PortraitMode = PortraitMode.ShowOnlyTroubled;
            Main.Settings.BreakBox = false;
            Main.Settings.RefreshRate = 700;
            Main.Settings.WeaponShowScale = 2.5f;
            Main.Settings.Write();
            var file = LoadedModManager.GetSettingsFilename(content.PackageId, typeof(MoodPatchSettings));
            var xml = XDocument.Load(file);
            // With Happy removed from the file, reading must fall back to the default happy color
            // asserted at the end.
            xml.Root.Element("Happy").Remove();
            xml.Save(file);

            // A new mod instance reads the file into its own settings object, which is why it must
            // not be the object that wrote the file.
            var read = new MoodPatchMod(content).GetSettings<MoodPatchSettings>();
            Assert.NotSame(Main.Settings, read);
            Assert.Equal(new Color(0.2f, 0.4f, 0.6f, 0.8f), read.Extreme);
            Assert.Equal(PortraitMode.ShowOnlyTroubled, read.PortraitMode);
            Assert.False(read.BreakBox);
            Assert.Equal(700, read.RefreshRate);
            Assert.Equal(2.5f, read.WeaponShowScale);
            Assert.Equal(new Color(0.1f, 0.75f, 0.2f, 0.44f), read.Happy);
        }
    }
}
