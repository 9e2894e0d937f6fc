/*
 * Tests station 101's process image on the device shell. Server values are set before or after
 * OpenStation, which waits until the Verzenden button shows, and the screen or the view objects
 * are then polled for the result. The tests cover the first render, pushed changes to labels,
 * levels and scripts, editing and sending a value, edit box text events, a hidden level, and
 * opening and closing a sub-form. Because the app is shared between tests, any change made to a
 * view model is undone in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Android.OS;
using Android.Views;
using Android.Widget;
using App.ViewModel;
using CommonServiceLocator;
using TorvoLia.ViewModel.Component;
using Xunit;

namespace VASP.Tests
{
    /// <summary>
    /// The station's process image, driven through the device shell against the server stand-in (station 101's MainScreen and Pomp1).
    /// </summary>
    [Collection("App")]
    public class ProcessImageTests : PhoneTests
    {
        public ProcessImageTests(AppFixture fixture) : base(fixture)
        {
        }

        /// <summary>Logs in (as operator) and opens station 101 (Gemaal Zuiderpolder) at its process image.</summary>
        private string OpenStation(string user = "operator") => OpenStation("Gemaal Zuiderpolder", "Verzenden", user);

        [Fact]
        public void TheStationShowsItsComponentsWithTheirValues()
        {
            // The values are set before the station opens, so the first image already shows them.
            Fixture.Server.SetValue("10000101", 42);
            Fixture.Server.SetValue("10000301", 70);

            OpenStation();
            // The values arrive after the image has loaded, so the screen is polled for both of
            // them.
            var screen = Until(s => s.Contains("YpLabel \"42\"") && s.Contains("YpEditBox \"70\""));

            Assert.Contains("YpScreenView [bg #FFE8E8E8]", screen);
            Assert.Contains("YpLabel \"Gemaal Zuiderpolder\"", screen);
            Assert.Contains("YpLevel", screen);
            Assert.Contains("YpPicture", screen);
            Assert.Contains("YpTextLabel \"Pomp 1 aan\"", screen);
            Assert.Contains("YpButton \"Details\"", screen);
            Assert.Contains("YpCheckBox \"Automaat\" [checked]", screen);
            // Verzenden stays disabled until an edit is finished.
            Assert.Contains("YpButton \"Verzenden\" [disabled]", screen);
            // The loading status view stays on the screen but is gone once the image has loaded.
            Assert.Contains("tvImageStatus \"Procesbeeld laden…\" [gone]", screen);
        }

        [Fact]
        public void AValueChangeReachesALabelALevelAndItsScript()
        {
            OpenStation();

            // The value changes while the station is open; the label must show it, and the script
            // must set the "Niveau hoog" label.
            Fixture.Server.SetValue("10000101", 91);

            var screen = Until(s => s.Contains("YpLabel \"91\"") && s.Contains("YpLabel \"Niveau hoog\""));
            var level = (ViewGroup)Phone.Find(Id(screen, "YpLevel"));
            // The level view is fetched through the shell, and the height of its first child must
            // reach 182 after this change.
            Until(s => level.GetChildAt(0).LayoutParameters.Height == 182);
        }

        [Fact]
        public void EditAndSendChangesTheServersValueAfterAViewerSawTheStation()
        {
            Fixture.Server.SetValue("10000301", 70);
            // A viewer sees Verzenden disabled; after logging out, the operator must be able to
            // edit and send on the same station.
            Assert.Contains("YpButton \"Verzenden\" [disabled]", OpenStation("viewer"));
            Phone.Run("back");
            Phone.Run("menu mnuLogout");
            var screen = OpenStation();
            screen = Until(s => s.Contains("YpEditBox \"70\""));
            var edit = Id(screen, "YpEditBox");

            Phone.Run("type " + edit + " 64");
            screen = Phone.Run("done " + edit);
            // After "done", the button's screen line ends right after its caption, meaning it is
            // enabled.
            Assert.Contains("YpButton \"Verzenden\"\n", screen);
            Phone.Run("click " + Id(screen, "YpButton \"Verzenden\""));

            // The server must receive 64, and the screen then shows 64 with Verzenden disabled
            // again.
            Until(s => Fixture.Server.GetValue("10000301") == 64);
            Until(s => s.Contains("YpEditBox \"64\"") && s.Contains("YpButton \"Verzenden\" [disabled]"));
        }

        [Fact]
        public void TypingAfterDoneIsNotWrittenBackIntoTheEditBox()
        {
            Fixture.Server.SetValue("10000301", 70);
            OpenStation();
            var edit = Id(Until(s => s.Contains("YpEditBox \"70\"")), "YpEditBox");
            Phone.Run("type " + edit + " 6");
            Phone.Run("done " + edit);
            var box = (EditText)Phone.Find(edit);
            var texts = new List<string>();
            // The handler is added on the main looper and records the box text after each change.
            Looper.MainLooper.Invoke(() => box.TextChanged += (s, e) => texts.Add(box.Text));

            Phone.Run("type " + edit + " 64");
            Phone.Run("type " + edit + " 70");
            Phone.Run("done " + edit);

            // Only the two typed texts appear, so after "done" the value coming back is not
            // written into the box again.
            Assert.Equal(new[] { "64", "70" }, texts);
        }

        [Fact]
        public void ALevelHiddenInItsModelIsMadeHidden()
        {
            var screen = OpenStation();
            // Single requires exactly one level on the main screen.
            var level = ServiceLocator.Current.GetInstance<LocationImageViewModel>().MainScreen.ImageItems.OfType<YPLevelViewModel>().Single();
            // The view model is changed on the main looper, and the finally block resets it for
            // later tests.
            Looper.MainLooper.Invoke(() => level.IsVisible = false);
            try
            {
                Phone.Run("click " + Id(screen, "YpButton \"Details\""));
                screen = Until(s => s.Contains("YpButton \"Sluiten\""));
                Phone.Run("click " + Id(screen, "YpButton \"Sluiten\""));
                // After the sub-form is opened and closed, the rebuilt main screen must show the
                // level as gone.
                Until(s => s.Contains("YpButton \"Details\"") && Regex.IsMatch(s, "YpLevel[^\n]*\\[gone\\]"));
            }
            finally
            {
                Looper.MainLooper.Invoke(() => level.IsVisible = true);
            }
        }

        [Fact]
        public void TheSubFormOpensAndItsCloseButtonReturns()
        {
            var screen = OpenStation();

            Phone.Run("click " + Id(screen, "YpButton \"Details\""));
            // The sub-form shows its own label and Sluiten, and not the main screen's level.
            screen = Until(s => s.Contains("YpButton \"Sluiten\"") && s.Contains("YpLabel \"70123\""));
            Assert.DoesNotContain("YpLevel", screen);

            Phone.Run("click " + Id(screen, "YpButton \"Sluiten\""));
            Until(s => s.Contains("YpButton \"Details\"") && s.Contains("YpLevel"));
        }
    }
}
