/*
 * Tests the kinds of components on station 102's sub-form Alles. OpenAlles sets five server
 * values, opens the station and then the sub-form, and returns the screen once Sluiten shows. The
 * tests check that pushed values change what the components draw or select, that text sizes scale
 * with screen density, and that radio and combo choices are sent back to the server.
 */
using Android.Content.Res;
using Android.Widget;
using Xunit;

namespace VASP.Tests
{
    /// <summary>
    /// Station 102's sub-form Alles (valve, pump, heater, hot image, demo button, radio buttons in a group box, combo box, panel),
    /// driven through the device shell against the server stand-in.
    /// </summary>
    [Collection("App")]
    public class ScreenKindsTests : PhoneTests
    {
        public ScreenKindsTests(AppFixture fixture) : base(fixture)
        {
        }

        /// <summary>Sets the values of Alles (valve, pump, heater, radio buttons, combo box) and opens it as operator.</summary>
        private string OpenAlles(int valve, int pump, int heater, int mode, int stand)
        {
            Fixture.Server.SetValue("20000301", valve);
            Fixture.Server.SetValue("20000401", pump);
            Fixture.Server.SetValue("20000501", heater);
            Fixture.Server.SetValue("20000601", mode);
            Fixture.Server.SetValue("20000701", stand);
            // The values are set before opening, so the sub-form first draws with them.
            var screen = OpenStation("Rioolgemaal Dorpsstraat", "Alles");
            Phone.Run("click " + Id(screen, "YpButton \"Alles\""));
            return Until(s => s.Contains("YpButton \"Sluiten\""));
        }

        [Fact]
        public void APushChangesWhatTheKindsShow()
        {
            var screen = OpenAlles(1, 0, 1, 1, 1);
            // The values arrive after the sub-form opens, so the screen is polled until each
            // component shows them.
            screen = Until(s => s.Contains("YpValve [draws #FF00C000") && s.Contains("YpPump [draws #FFFFFFFF #FF808080]")
                && s.Contains("YpHeater [draws #FFFFFFFF #FFFF8000]") && s.Contains("YpRadioButton \"Hand\" [checked]") && s.Contains("YpComboBox \"Laag\""));
            Assert.Contains("YpPanel [bg #FFD8E0E8]", screen);
            Assert.Contains("YpGroupBox", screen);
            Assert.Contains("YpHotImage \"Info\"", screen);
            Assert.Contains("YpDemoButton \"Proef\"", screen);

            // Changing all five values while the sub-form is open must update each component on
            // the screen.
            Fixture.Server.SetValue("20000301", 2);
            Fixture.Server.SetValue("20000401", 1);
            Fixture.Server.SetValue("20000501", 0);
            Fixture.Server.SetValue("20000601", 2);
            Fixture.Server.SetValue("20000701", 2);

            // The line "Hand" followed by a line break has no [checked], so that radio button is
            // no longer checked.
            Until(s => s.Contains("YpValve [draws #FFFF0000") && s.Contains("YpPump [draws #FFFFFFFF #FF00C000]") && s.Contains("YpHeater [draws #FFFFFFFF #FF808080]")
                && s.Contains("YpRadioButton \"Hand\"\n") && s.Contains("YpRadioButton \"Automaat\" [checked]") && s.Contains("YpComboBox \"Hoog\""));
        }

        [Fact]
        public void TextSizesFollowTheDensityOfTheScreen()
        {
            // The density is changed for the whole system, so the finally block resets it to 1 for
            // later tests.
            Resources.System.DisplayMetrics.Density = 2;
            try
            {
                var screen = OpenStation("Rioolgemaal Dorpsstraat", "Alles");
                float Size(string line) => ((TextView)Phone.Find(Id(screen, line))).TextSize;
                // At density 2, labels and buttons are 24; radio buttons are 0.85 of that, 20.4.
                Assert.Equal(24f, Size("YpTextLabel"));
                Assert.Equal(24f, Size("YpButton \"Alles\""));

                Phone.Run("click " + Id(screen, "YpButton \"Alles\""));
                screen = Until(s => s.Contains("YpButton \"Sluiten\""));
                Assert.Equal(24f, Size("YpHotImage"));
                Assert.Equal(24f * 0.85f, Size("YpRadioButton"));
            }
            finally
            {
                Resources.System.DisplayMetrics.Density = 1;
            }
        }

        [Fact]
        public void RadioAndComboChangedOnThePhoneAreSent()
        {
            OpenAlles(0, 0, 0, 1, 0);
            var screen = Until(s => s.Contains("YpRadioButton \"Hand\" [checked]") && s.Contains("YpComboBox \"Uit\""));

            // Only the screen changes here; nothing reaches the server until Verzenden is clicked.
            Phone.Run("check " + Id(screen, "YpRadioButton \"Automaat\""));
            screen = Phone.Run("select " + Id(screen, "YpComboBox") + " 2");
            // The pattern ends in a line break so it only matches the enabled Verzenden button.
            Phone.Run("click " + Id(screen, "YpButton \"Verzenden\"\n"));

            Until(s => Fixture.Server.GetValue("20000601") == 2 && Fixture.Server.GetValue("20000701") == 2);
            // After sending, the screen keeps the new choices and Verzenden becomes disabled
            // again.
            Until(s => s.Contains("YpRadioButton \"Automaat\" [checked]") && s.Contains("YpComboBox \"Hoog\"") && s.Contains("YpButton \"Verzenden\" [disabled]"));
        }
    }
}
