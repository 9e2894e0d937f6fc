/*
 * Holds the log-in fields for binding and runs the log-in with them. RefreshCredentials fills the
 * fields from the credentials LoginService holds. GetResultAsync builds new credentials from the
 * fields, hands them to LoginService, tries to log in within a time limit and broadcasts the
 * result. On success it stores or drops the log-in settings, then fetches the user identity and
 * loads the data, in that order.
 */
using System.Threading;
using System.Threading.Tasks;
using App.DataContext;
using App.Messages;
using DataLibrary.Common;
using DataLibrary.DataContext;
using DataLibrary.Security;
using DataModel.ViewModel;
using GalaSoft.MvvmLight.Messaging;

namespace App.ViewModel
{
    /// <summary>
    /// The log-in screen: server, user and password, remembered when the user asks so.
    /// </summary>
    public class LoginViewModel : BaseViewModel
    {
        private readonly LoginService LoginService;
        private readonly IDataService DataService;

        public LoginViewModel(LoginService loginService, IDataService dataService)
        {
            LoginService = loginService;
            DataService = dataService;
        }

        #region Properties
        private string _LoginServer;
        public string LoginServer
        {
            get { return _LoginServer; }
            set { Set(ref _LoginServer, value); }
        }

        private string _LoginUser;
        public string LoginUser
        {
            get { return _LoginUser; }
            set { Set(ref _LoginUser, value); }
        }

        private string _LoginPassword;
        public string LoginPassword
        {
            get { return _LoginPassword; }
            set { Set(ref _LoginPassword, value); }
        }

        private bool _SavePassword;
        public bool SavePassword
        {
            get { return _SavePassword; }
            set { Set(ref _SavePassword, value); }
        }

        private string _LoginResultText;
        public string LoginResultText
        {
            get { return _LoginResultText; }
            set { Set(ref _LoginResultText, value); }
        }

        /// <summary>
        /// The log-in service holds credentials that did not fail.
        /// </summary>
        public bool CredentialsAvailable => LoginService.Credentials != null && !LoginService.HasError;
        #endregion

        /// <summary>
        /// Fills the fields from the stored credentials.
        /// </summary>
        public async Task RefreshCredentials()
        {
            if (await LoginService.HasCredentials())
            {
                var credentials = LoginService.Credentials;
                LoginServer = credentials.Server;
                LoginUser = credentials.User;
                SavePassword = credentials.SavePassword;
                // Without a saved password the field is set to null, so a password typed earlier
                // does not stay in it.
                LoginPassword = credentials.SavePassword ? credentials.Password : null;
            }
        }

        /// <summary>
        /// Logs in with the fields; on success loads the data and stores (or forgets) the credentials.
        /// </summary>
        public async Task<bool> GetResultAsync()
        {
            // AutoLogin follows SavePassword, so remembering the password also turns on automatic
            // log-in.
            var credentials = new LoginCredentials { Server = LoginServer, User = LoginUser, Password = LoginPassword, SavePassword = SavePassword, AutoLogin = SavePassword };
            LoginService.SetCredentials(credentials);
            // The token cancels after AppData.DefaultCancelAfterSpan; the using declaration
            // disposes it only when the method ends, after all awaits.
            using var cts = new CancellationTokenSource(AppData.DefaultCancelAfterSpan);
            var succeeded = await LoginService.TryLoginAsync(cts.Token, "Login");
            // The result message goes out on failure as well as on success, before the error text
            // is set.
            Messenger.Default.Send(new LoginResultMessage(succeeded));
            if (!succeeded)
            {
                LoginResultText = LoginService.ErrorMessage;
                return false;
            }
            // A successful log-in clears the error text left by an earlier failure.
            LoginResultText = null;
            // The credentials, password included, are passed only when SavePassword is set;
            // otherwise null is passed.
            await PCLStorageData.SaveLoginSettings(SavePassword ? credentials : null);
            // With fresh credentials the identity held by the data service is reset before it is
            // fetched again below.
            if (LoginService.FreshCredentials)
            {
                DataService.ResetUserIdentity();
            }
            // The identity is awaited before LoadDataOnNewLogin, so the data load starts only
            // after the identity call has finished.
            await DataService.GetUserIdentity(true);
            await DataService.LoadDataOnNewLogin();
            return true;
        }
    }
}
