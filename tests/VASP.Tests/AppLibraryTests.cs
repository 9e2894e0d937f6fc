using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using App.Common.Sorting;
using App.DataContext;
using App.ViewModel;
using CommonServiceLocator;
using DataLibrary.DataContext;
using DataModel.Data;
using DataModel.Model;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using SelreRex.YPClient;
using Xunit;
using static App.ViewModel.LocationImageViewModel;

namespace VASP.Tests
{
    /// <summary>
    /// The "App" collection gives every test here the same AppFixture and server; xUnit runs the
    /// tests of one collection one after another, so the static Locator and Data are never driven
    /// by two tests at once.
    /// </summary>
    [Collection("App")]
    public class AppLibraryTests
    {
        private readonly AppFixture Fixture;

        public AppLibraryTests(AppFixture fixture)
        {
            Fixture = fixture;
        }

        private static ViewModelLocator Locator => global::App.App.Locator;

        /// <summary>
        /// The "as" cast yields null if the registered IDataService is not an AppData.
        /// </summary>
        private static AppData Data => ServiceLocator.Current.GetInstance<IDataService>() as AppData;

        private async Task<LoginViewModel> LogIn(string password, bool remember = false)
        {
            var login = Locator.Login;
            login.LoginServer = Fixture.Address;
            login.LoginUser = "operator";
            login.LoginPassword = password;
            login.SavePassword = remember;
            // Success is expected exactly when the password is "vasp", so the same helper checks
            // both a good and a failed log-in.
            Assert.Equal(password == "vasp", await login.GetResultAsync());
            return login;
        }

        [Fact]
        public async Task ALogInLoadsUserLocationsAndCauses()
        {
            await LogIn("vasp");

            Assert.True(Data.IsOnline);
            Assert.Equal("operator", (await Data.GetUserIdentity()).Name);
            // The server answers the locations request with the user's stations only, so 101 must
            // be among operator's stations in the plant that the fixture loads.
            Assert.Contains(Data.LocationList, location => location.Number == 101);
            Assert.NotEmpty(Data.Causes);
        }

        [Fact]
        public async Task AWrongPasswordFailsAndSaysWhy()
        {
            var login = await LogIn("wrong");

            Assert.False(Data.IsOnline);
            Assert.False(login.CredentialsAvailable);
            Assert.False(string.IsNullOrEmpty(login.LoginResultText));
        }

        [Fact]
        public async Task RememberedCredentialsAreFoundByANewLogInScreen()
        {
            await LogIn("vasp", remember: true);

            // A second login view model with its own LoginService and WebContext shares only Data,
            // so whatever it finds must come from what the first log-in saved.
            var fresh = new LoginViewModel(new LoginService(new WebContext()), Data);
            await fresh.RefreshCredentials();

            Assert.Equal(Fixture.Address, fresh.LoginServer);
            Assert.Equal("operator", fresh.LoginUser);
            Assert.Equal("vasp", fresh.LoginPassword);
            Assert.True(fresh.SavePassword);
        }

        [Fact]
        public async Task TheDataServiceAnswersFromTheServer()
        {
            await LogIn("vasp");
            // The expected station comes straight from the server's plant, so the name compared
            // below has the same source as the answer.
            var station = Fixture.Server.Plant.Locations.First(l => l.Number == 102);

            var location = await Data.GetItem<Location>(station.ID);
            var orders = await Data.GetWorkOrders(true);

            Assert.Equal(station.Name, location.Name);
            Assert.NotEmpty(orders);
        }

        [Fact]
        public async Task WithoutAnswerARequestEndsAtItsTokenAndAFailedLocationRequestBlocksNoLaterOne()
        {
            var unanswered = new AppData(new WebContext(), new NotificationWrapper());
            var clientless = new AppData();
            try
            {
                // This AppData has not logged in, so nothing answers; the token cancels after 200
                // ms, and the 10 s race checks that the request ends rather than hangs.
                var reply = unanswered.Request(new ServiceRequestUserInfo(), new CancellationTokenSource(200).Token);
                Assert.Same(reply, await Task.WhenAny(reply, Task.Delay(10000)));
                Assert.IsType<ServiceCancelledResponse>(await reply);

                await Assert.ThrowsAnyAsync<Exception>(() => clientless.GetLocations());
                var again = clientless.GetLocations();
                // The race checks only that the second call completes within 10 s, faulted or not,
                // so the first failure left nothing that blocks the next request.
                Assert.Same(again, await Task.WhenAny(again, Task.Delay(10000)));
            }
            finally
            {
                // Removes any Messenger registrations these instances made, so later tests'
                // messages do not reach them.
                Messenger.Default.Unregister(unanswered);
                Messenger.Default.Unregister(clientless);
            }
        }

        [Fact]
        public async Task TheAsyncDispatcherRunsTheActionOnTheUiThread()
        {
            Looper.MainLooper.Invoke(DispatcherHelper.Initialize);
            var onUiThread = false;

            // The action is started from a pool thread, so onUiThread is true only if the
            // dispatcher moved it onto the main looper.
            await Task.Run(() => new AppDispatcher().InvokeAsync(() => onUiThread = Looper.MainLooper.IsCurrentThread));

            Assert.True(onUiThread);
        }

        [Fact]
        public void AnUpdatedItemMovesToItsSortedPlace()
        {
            var sortables = new ISortableCollection<Location>[]
            {
                new SortableObservableCollection<Location>(new LocationComparer()),
                new SortableIncrementalObservableCollection<Location>(new LocationComparer(), null)
            };
            foreach (var sortable in sortables)
            {
                var locations = new[] { "A", "B", "C", "D" }.Select(name => new Location { Name = name }).ToList();
                locations.ForEach(sortable.AddOrUpdateItem);

                locations[0].Name = "Ca";
                sortable.AddOrUpdateItem(locations[0]);

                // Renaming "A" to "Ca" must move it from first place to between "C" and "D",
                // giving B, C, Ca, D for both collection types.
                Assert.Equal(new[] { "B", "C", "Ca", "D" }, sortable.Select(location => location.Name));
            }
        }

        [Fact]
        public void AnAlarmRemovedOnTheServerLeavesTheNewAlarms()
        {
            // Reading Locator builds the app's locator, so the GetInstance calls below can be
            // served.
            _ = Locator;
            var list = new AlarmListViewModel();
            var alarm = new Alarm { States = new List<AlarmState> { new AlarmState { Type = AlarmState.AlarmStateType.Triggered, Time = DateTime.Now } } };
            var item = ServiceLocator.Current.GetInstance<AlarmViewModel>(alarm.ID.ToString());
            item.Alarm = alarm;
            list.NewAlarms.AddOrUpdateItem(item);

            // The alarm is sent in the second list, the one the test name treats as removed, with
            // no changed alarms.
            Messenger.Default.Send(new ServiceUpdateMessage<Alarm>(new List<Alarm>(), new List<Alarm> { alarm }));
            // An empty action on the main looper gives any handling that the message posted there
            // its turn before the assert.
            Looper.MainLooper.Invoke(() => { });
            Messenger.Default.Unregister(list);

            Assert.Empty(list.NewAlarms);
        }

        [Fact]
        public async Task RetryingTheProcessImageAfterAnErrorConnectsIt()
        {
            await LogIn("vasp");
            var image = ServiceLocator.Current.GetInstance<LocationImageViewModel>();
            image.Location = Data.LocationList.First(location => location.Number == 101);
            image.Opening();
            try
            {
                Assert.Equal(LoadingStateType.ConnectedMain, await Until(image, LoadingStateType.ConnectedMain));

                image.MainScreen.OnlineState = YPImageErrorResponseMessage.YPImageStatusType.ErrorNoConnection;
                // The state is checked with no wait: a connection error on the main screen must
                // switch LoadingState at once.
                Assert.Equal(LoadingStateType.ErrorConnectingMain, image.LoadingState);

                image.LoginCommand.Execute(null);
                Assert.Equal(LoadingStateType.ConnectedMain, await Until(image, LoadingStateType.ConnectedMain));
            }
            finally
            {
                image.Closing();
            }
        }

        private static async Task<LoadingStateType> Until(LocationImageViewModel image, LoadingStateType state)
        {
            // Polls at most 100 times, 50 ms apart (about 5 s), and returns the last state seen,
            // so a timeout shows up as the wrong state in the caller's assert.
            for (int i = 0; i < 100 && image.LoadingState != state; i++)
                await Task.Delay(50);
            return image.LoadingState;
        }
    }
}
