/*
 * Runs the app's log-in, dashboard, alarm, location and station screens end to end by sending text
 * commands to the device shell and checking the screen text each command returns. Server data is
 * changed or read through Fixture.Server, and Until from PhoneTests polls the screen until the app
 * shows the result. Most tests first call Dashboard, which logs in as operator and waits for the
 * first alarm load, before they switch tabs or filters. Tests in the "App" collection share one
 * app in the process, so each one logs out or leaves its screens before it ends.
 */
using System;
using System.Linq;
using Android.OS;
using Android.Widget;
using App.Activities;
using DataModel.Model;
using Xunit;

namespace VASP.Tests
{
    /// <summary>
    /// Log-in, dashboard, alarms, locations and the station, driven through the device shell.
    /// </summary>
    [Collection("App")]
    public class AppScreenTests : PhoneTests
    {
        /// <summary>
        /// The base constructor turns off auto-login, so every test starts from the log-in screen.
        /// </summary>
        public AppScreenTests(AppFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void LogInShowsTheDashboardAndLogoutReturns()
        {
            // Phone.Start returns the first screen, where the log-in button is disabled while no
            // fields are filled in.
            Assert.Contains("Button btnLogin \"Inloggen\" [disabled]", Phone.Start());

            var dashboard = Dashboard();
            Assert.Contains("tab 0 \"Alarmen\" [selected]", dashboard);
            Assert.Contains("tab 1 \"Locaties\"", dashboard);

            // The menu command returns the screen after logout, which must be the log-in activity
            // again.
            Assert.Contains("activity LoginActivity", Phone.Run("menu mnuLogout"));
        }

        [Fact]
        public void AnotherUserLoggingInSeesOnlyTheirLocationsAndAlarms()
        {
            Dashboard();
            Phone.Run("tab 1");
            // Waiting for all three locations of the operator makes sure the list has loaded
            // before logging out.
            Until(s => Texts(s, "LocationButtonText").Count == 3);
            Phone.Run("menu mnuLogout");

            // The server field is not typed again, so this log-in relies on the address entered
            // during Dashboard's log-in still being there.
            Phone.Run("type txtUsername guest");
            Phone.Run("type txtPassword vasp");
            Phone.Run("click btnLogin");
            // The wait also reads ItemsLoading on the app's locator, so the checks below see the
            // guest's finished list and not an empty one or the operator's.
            var alarms = Until(s => s.Contains("activity DashboardActivity") && !global::App.App.Locator.AlarmListViewModel.ItemsLoading);
            Assert.NotEmpty(Texts(alarms, "descentName"));
            // Every alarm row must belong to the single location the guest can see.
            Assert.All(Texts(alarms, "descentName"), name => Assert.Equal("Rioolgemaal Dorpsstraat", name));
            Phone.Run("tab 1");
            var locations = Until(s => Texts(s, "LocationButtonText").Count > 0);
            Assert.Equal(new[] { "Rioolgemaal Dorpsstraat" }, Texts(locations, "LocationButtonText"));
        }

        [Fact]
        public void ARememberedLogInOpensTheDashboardAtTheNextStartAndLogoutStays()
        {
            Phone.Start();
            Phone.Run("type txtServer " + Fixture.Address);
            Phone.Run("type txtUsername operator");
            Phone.Run("type txtPassword vasp");
            // The checkbox is only checked when it is not already checked, so the test works
            // whatever state an earlier test left it in.
            if (!((CheckBox)Phone.Find("chkRememberPassword")).Checked)
                Phone.Run("check chkRememberPassword");
            Phone.Run("click btnLogin");
            Until(s => s.Contains("activity DashboardActivity"));
            // Quitting after a log-in with remembered password keeps the saved credentials for the
            // next start.
            Phone.Run("quit");

            // This undoes the base constructor's IgnoreAutoLogin, so the next start can log in on
            // its own and open the dashboard.
            global::App.App.Locator.LogService.IgnoreAutoLogin = false;
            Phone.Start();
            Until(s => s.Contains("activity DashboardActivity"));

            Phone.Run("menu mnuLogout");
            // After logout the screen must still be the log-in activity 1.5 s later, meaning
            // auto-login does not reopen the dashboard.
            Assert.Contains("activity LoginActivity", Phone.Run("wait 1500"));
        }

        [Fact]
        public void AWrongPasswordShowsTheFailedText()
        {
            LogIn(password: "wrong");

            // The failure text appears only after the server has answered, so the screen is polled
            // for it.
            var screen = Until(s => s.Contains("Inloggen mislukt"));
            Assert.Contains("activity LoginActivity", screen);
        }

        [Fact]
        public void TheAlarmListFiltersAndShowsAlarmsNewestFirst()
        {
            Dashboard();

            // Spinner entry 2 lists the alarms of every state; the rows must match, in order, the
            // server's alarms that have a descent name.
            Phone.Run("select AlarmFilterSpinner 2");
            var mine = Fixture.Server.GetAlarms().Where(a => a.DescentName != null).Select(a => a.AlarmText).ToList();
            var all = Until(s => Texts(s, "alarmName").Count == mine.Count);
            Assert.Equal(mine, Texts(all, "alarmName"));

            Phone.Run("select AlarmFilterSpinner 1");
            // Entry 1 must give a non-empty list that is shorter than the full one, and every
            // row's alarmtype must contain "opgeheven".
            var confirmed = Until(s => Texts(s, "alarmName").Count > 0 && Texts(s, "alarmName").Count < mine.Count);
            Assert.All(Texts(confirmed, "alarmtype"), text => Assert.Contains("opgeheven", text, StringComparison.OrdinalIgnoreCase));
        }

        [Fact]
        public void AcknowledgingTwoSelectedAlarmsChangesTheirState()
        {
            // Both alarms are raised on location 102 before the log-in, so they are already in the
            // first load.
            var first = Fixture.Server.RaiseAlarm(102, "Overstort");
            var second = Fixture.Server.RaiseAlarm(102, "Pompstoring");
            Dashboard();
            Phone.Run("select AlarmFilterSpinner 2");
            var screen = Until(s => Texts(s, "alarmName").Contains("Pompstoring"));

            // Rows are looked up by name because their position depends on the other alarms; both
            // are selected before OkImage acknowledges them together.
            Phone.Run("item alarmListView " + Texts(screen, "alarmName").IndexOf("Overstort"));
            Phone.Run("item alarmListView " + Texts(screen, "alarmName").IndexOf("Pompstoring"));
            Phone.Run("click OkImage");

            // The test passes only when at least two rows show "bevestigd" and the server records
            // both raised alarms as Acknowledged.
            Until(s => Texts(s, "alarmtype").Count(text => text.Contains("bevestigd", StringComparison.OrdinalIgnoreCase)) >= 2
                && Fixture.Server.GetAlarms().Count(a => (a.ID == first.ID || a.ID == second.ID) && a.State.Type == AlarmState.AlarmStateType.Acknowledged) == 2);
        }

        [Fact]
        public void AssigningACauseToAConfirmedAlarm()
        {
            Dashboard();
            Phone.Run("select AlarmFilterSpinner 1");
            var screen = Until(s => Texts(s, "alarmName").Count > 0);
            // The name of the first row is kept to follow that alarm on the screen and on the
            // server.
            var name = Texts(screen, "alarmName")[0];

            Phone.Run("item alarmListView 0");
            // With a selected alarm, CancelImage opens the cause dialog, and "dialog 0" picks its
            // first entry.
            Assert.Contains("dialog \"Kies een oorzaak\"", Phone.Run("click CancelImage"));
            Phone.Run("dialog 0");

            // Once it has a cause, the alarm leaves this filtered list and its server state
            // becomes Assigned with a non-empty text.
            Until(s => !Texts(s, "alarmName").Contains(name)
                && Fixture.Server.GetAlarms().First(a => a.AlarmText == name).State.Type == AlarmState.AlarmStateType.Assigned);
            Assert.False(string.IsNullOrEmpty(Fixture.Server.GetAlarms().First(a => a.AlarmText == name).State.Text));
        }

        [Fact]
        public void ACauseAskedForAndDismissedWithBackCanBeAskedForAgain()
        {
            Dashboard();
            var alarms = global::App.App.Locator.AlarmListViewModel;

            // The command is run on the main looper because it opens a dialog.
            Looper.MainLooper.Invoke(() => alarms.AssignCommand.Execute(null));
            Until(s => s.Contains("dialog \"Kies een oorzaak\""));
            // Back must close the dialog, so the returned screen has no dialog line left.
            Assert.DoesNotContain("dialog \"", Phone.Run("back"));

            // A second run must show the dialog again, which proves that dismissing it with back
            // did not block later requests.
            Looper.MainLooper.Invoke(() => alarms.AssignCommand.Execute(null));
            Until(s => s.Contains("dialog \"Kies een oorzaak\""));
            Phone.Run("back");
        }

        [Fact]
        public void AnAlarmRaisedOnTheServerAppears()
        {
            Dashboard();
            Phone.Run("select AlarmFilterSpinner 2");
            // Waiting for the first rows makes the new alarm arrive as an update and not as part
            // of the first load.
            Until(s => Texts(s, "alarmName").Count > 0);

            Fixture.Server.RaiseAlarm(101, "Inbraak");

            Until(s => Texts(s, "alarmName").Contains("Inbraak"));
        }

        [Fact]
        public void TheLocationSearchNarrowsAndAnEmptyOrNoSearchRestores()
        {
            Dashboard();
            Phone.Run("tab 1");
            // The full list is kept so the later searches can check that the same rows come back
            // in the same order.
            var all = Until(s => Texts(s, "LocationButtonText").Count == 3);

            Phone.Run("search locationsearch Riool");
            Until(s => Texts(s, "LocationButtonText").SequenceEqual(new[] { "Rioolgemaal Dorpsstraat" }));
            // An empty query must restore all three locations.
            Phone.Run("search locationsearch ");
            Until(s => Texts(s, "LocationButtonText").SequenceEqual(Texts(all, "LocationButtonText")));

            // The query "103" matches a location number, not a shown name, and leaves exactly one
            // row.
            Phone.Run("search locationsearch 103");
            Until(s => Texts(s, "LocationButtonText").Count == 1);
            var adapter = (LocationListAdapter)((ListView)Phone.Find("locationListView")).Adapter;
            // The shell cannot send a null query, so the adapter's filter is called directly on
            // the main looper, and that must also restore the full list.
            Looper.MainLooper.Invoke(() => adapter.Filter.InvokeFilter((Java.Lang.ICharSequence)null));
            Until(s => Texts(s, "LocationButtonText").SequenceEqual(Texts(all, "LocationButtonText")));
        }

        [Fact]
        public void ALocationUpdatedOnTheServerShows()
        {
            Dashboard();
            Phone.Run("tab 1");
            Until(s => Texts(s, "LocationButtonText").Count == 3);

            // The rename happens while the list is open; the new name must show without logging in
            // again.
            Fixture.Server.RenameLocation(103, "Meetpunt Nieuwe Vaart");

            Until(s => Texts(s, "LocationButtonText").Contains("Meetpunt Nieuwe Vaart"));
        }

        [Fact]
        public void AStationShowsOnlyItsAlarmsAndItsDetails()
        {
            Dashboard();
            Phone.Run("tab 1");
            Until(s => Texts(s, "LocationButtonText").Count == 3);
            Phone.Run("search locationsearch 102");
            Until(s => Texts(s, "LocationButtonText").Count == 1);

            Phone.Run("item locationListView 0");
            Until(s => s.Contains("activity StationActivity"));
            Phone.Run("tab 1");
            // The station's alarm tab opens with "Bevestigd" selected; the test waits for that
            // before choosing entry 2, as it does on the dashboard.
            Until(s => s.Contains("\"Bevestigd\" [selected]"));
            Phone.Run("select AlarmFilterSpinner 2");
            var alarms = Until(s => Texts(s, "descentName").Count > 0);
            // The station's alarm list holds only alarms of that station.
            Assert.All(Texts(alarms, "descentName"), name => Assert.Equal("Rioolgemaal Dorpsstraat", name));

            var details = Phone.Run("tab 2");
            // Tab 2 shows the details of the station that was opened.
            Assert.Contains("txtLocationNumber \"102\"", details);
            Assert.Contains("txtLocationName \"Rioolgemaal Dorpsstraat\"", details);

            // Back from the station returns to the dashboard.
            Assert.Contains("activity DashboardActivity", Phone.Run("back"));
        }
    }
}
