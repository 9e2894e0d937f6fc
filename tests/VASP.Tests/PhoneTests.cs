using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using Device;
using Xunit;

namespace VASP.Tests
{
    /// <summary>
    /// Drives the app on the device shell against the server stand-in of the fixture.
    /// </summary>
    public abstract class PhoneTests : IDisposable
    {
        protected readonly AppFixture Fixture;
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own shell.
        /// </summary>
        protected readonly Shell Phone = new Shell();

        protected PhoneTests(AppFixture fixture)
        {
            Fixture = fixture;
            // The app stays in this process from test to test: each start is as after a logout, not logged in by an earlier test's remembered log-in.
            global::App.App.Locator.LogService.IgnoreAutoLogin = true;
        }

        /// <summary>Leaves the activities as a user would (a station clears its selection), then ends.</summary>
        public void Dispose()
        {
            // At most three backs, so a screen that never closes cannot keep the loop going.
            for (int i = 0; i < 3 && Phone.Top != null; i++)
                Phone.Run("back");
            Phone.Run("quit");
            // Errors the shell gathered fail the test even when every assert passed, and the
            // message lists them.
            Assert.True(Phone.Errors.Count == 0, string.Join("\n", Phone.Errors));
        }

        /// <summary>Runs "wait 100" until the screen satisfies done (fails with the last screen after 15 s).</summary>
        protected string Until(Func<string, bool> done)
        {
            var clock = Stopwatch.StartNew();
            // The current screen is checked first, so a condition already met costs no wait.
            var screen = Phone.Screen();
            while (!done(screen))
            {
                // After 15 s the test fails, showing the last screen and any shell errors.
                Assert.True(clock.ElapsedMilliseconds < 15000, "timed out on:\n" + screen + string.Join("\n", Phone.Errors));
                screen = Phone.Run("wait 100");
            }
            return screen;
        }

        /// <summary>The texts of the views with that id, in screen order (one a row in a list).</summary>
        protected static List<string> Texts(string screen, string id) =>
            Regex.Matches(screen, "#\\d+ \\w+ " + id + " \"([^\"]*)\"").Select(match => match.Groups[1].Value).ToList();

        /// <summary>The #n of the first view whose screen line starts with that text.</summary>
        protected static string Id(string screen, string line) => "#" + Regex.Match(screen, @"#(\d+) " + line).Groups[1].Value;

        /// <summary>Starts the app and logs in; returns the screen after the click.</summary>
        protected string LogIn(string user = "operator", string password = "vasp")
        {
            Phone.Start();
            Phone.Run("type txtServer " + Fixture.Address);
            Phone.Run("type txtUsername " + user);
            Phone.Run("type txtPassword " + password);
            return Phone.Run("click btnLogin");
        }

        /// <summary>Logs in (as operator) and waits for the dashboard and its first alarm load (a filter picked during that load is not applied).</summary>
        protected string Dashboard(string user = "operator")
        {
            LogIn(user);
            // A filter picked while the first load runs is not applied, so this waits until
            // ItemsLoading is false.
            return Until(s => s.Contains("activity DashboardActivity") && !global::App.App.Locator.AlarmListViewModel.ItemsLoading);
        }

        /// <summary>Logs in (as operator) and opens the station of that name at its process image, until the button with that caption shows.</summary>
        protected string OpenStation(string name, string button, string user = "operator")
        {
            Dashboard(user);
            Phone.Run("tab 1");
            var list = Until(s => s.Contains("\"" + name + "\""));
            // The row index is the name's position in the location list texts.
            Phone.Run("item locationListView " + Texts(list, "LocationButtonText").IndexOf(name));
            return Until(s => s.Contains("activity StationActivity") && s.Contains("YpButton \"" + button + "\""));
        }
    }
}
