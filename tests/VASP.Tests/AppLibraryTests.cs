using System;
using System.Linq;
using System.Threading.Tasks;
using App.DataContext;
using App.ViewModel;
using CommonServiceLocator;
using DataLibrary.DataContext;
using DataModel.Model;
using SelreRex.YPClient;
using Xunit;

namespace VASP.Tests
{
    [Collection("App")]
    public class AppLibraryTests
    {
        private readonly AppFixture Fixture;

        public AppLibraryTests(AppFixture fixture)
        {
            Fixture = fixture;
        }

        private static ViewModelLocator Locator => global::App.App.Locator;

        private static AppData Data => ServiceLocator.Current.GetInstance<IDataService>() as AppData;

        private async Task<LoginViewModel> LogIn(string password, bool remember = false)
        {
            var login = Locator.Login;
            login.LoginServer = Fixture.Address;
            login.LoginUser = "operator";
            login.LoginPassword = password;
            login.SavePassword = remember;
            Assert.Equal(password == "vasp", await login.GetResultAsync());
            return login;
        }

        [Fact]
        public async Task ALogInLoadsUserLocationsAndCauses()
        {
            await LogIn("vasp");

            Assert.True(Data.IsOnline);
            Assert.Equal("operator", (await Data.GetUserIdentity()).Name);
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
            var station = Fixture.Server.Plant.Locations.First(l => l.Number == 102);

            var location = await Data.GetItem<Location>(station.ID);
            var orders = await Data.GetWorkOrders(true);

            Assert.Equal(station.Name, location.Name);
            Assert.NotEmpty(orders);
        }
    }
}
