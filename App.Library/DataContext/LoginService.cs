/*
 * Holds the login credentials and starts the web client with them, loading them from storage the
 * first time they are needed. When the client reports a lost connection, Reconnect tries to log in
 * again and a ConnectionLostMessage is broadcast if that fails. Reconnects are serialised by a
 * one-permit semaphore, so overlapping status events do not start parallel logins.
 */
using App.Services;
using DataLibrary.Security;
using DataLibrary.WebClient;
using GalaSoft.MvvmLight.Messaging;
using CommonServiceLocator;
using System;
using System.Threading;
using System.Threading.Tasks;
using SelreRex.YPClient;

namespace App.DataContext
{
    /// <summary>
    /// This is responsible for managing login to the SCADA server
    /// </summary>
    public class LoginService
    {
        public LoginCredentials Credentials { get; private set; }
        WebContext WebClient;
        public string ErrorMessage { get; set; }
        public bool HasError { get; set; }
        public bool FreshCredentials { get; set; }
        public bool IgnoreAutoLogin { get; set; }
        /// <summary>
        /// One permit: at most one reconnect attempt runs at a time.
        /// </summary>
        SemaphoreSlim Reconnector = new SemaphoreSlim(1,1);

        public LoginService(WebContext client)
        {
            WebClient = client;
            IgnoreAutoLogin = false;
            WebClient.OnClientStatusChanged += WebClient_OnClientStatusChanged;
            FreshCredentials = false;
        }

        private async void WebClient_OnClientStatusChanged(DataLibrary.WebClient.BaseWebClient.ClientStatusType status)
        {
            if(status == BaseWebClient.ClientStatusType.ConnectionLost)
            {
                var done = await Reconnect("ConnectionLost");
                if (!done)
                {
                    Messenger.Default.Send(new Messages.ConnectionLostMessage());
                }
            }
        }

        public async Task<bool> HasCredentials()
        {
            if(Credentials == null)
            {
                // Storage is read only while no credentials are held, so once credentials are set
                // they are not reloaded.
                if(await LoginCredentials.Available())
                {
                    //try to load credentials
                    Credentials = await LoginCredentials.FromStorage();
                }
            }
            return Credentials != null;
        }
        /// <summary>
        /// This is set in the ViewModel.Login method after user clicks login
        /// </summary>
        /// <param name="credentials"></param>
        public void SetCredentials(LoginCredentials credentials)
        {
            // True when there were no credentials or the new ones differ by Equals; re-entering
            // identical credentials leaves it false.
            FreshCredentials = Credentials != null ? (!Credentials.Equals(credentials)) : true;
            Credentials = credentials;
        }


        public async Task<bool> CanAutoLogin()
        {
            var haveCredentials = await HasCredentials();
            // Without credentials auto-login is never possible; otherwise the stored AutoLogin
            // choice decides.
            return haveCredentials ? Credentials.AutoLogin : false;

        }

        public async Task<bool> TryLoginAsync(CancellationToken token, string reason, bool reconnect = false)
        {
            var hasCredentials = await HasCredentials();
            // With no credentials nothing is started and HasError keeps its previous value, which
            // is false before any attempt.
            if (hasCredentials)
            {
                var success = await WebClient.Start(Credentials, token, reconnect ,reason);
                if(success)
                {
                    HasError = false;
                }
                else
                {
                    HasError = true;
                    // Copies the client's error text for display, since the boolean result alone
                    // carries no reason.
                    ErrorMessage = WebClient.ErrorStatus;
                }
            }
            return !HasError;
        }

        public async Task Disconnect()
        {
            await WebClient.Close();
        }

        public async Task<bool> Reconnect(string reason)
        {
            await Reconnector.WaitAsync();
            // Checked after taking the semaphore, so a caller that waited behind a successful
            // reconnect returns true without logging in again.
            var connected = WebClient.Connected;
            if(!connected)
            {
                var cts = new CancellationTokenSource();
                connected = await TryLoginAsync(cts.Token, reason, true);
            }
            Reconnector.Release();
            return connected;
        }

        public static async void HandleChangeLoginSettings()
        {
            var dialog = ServiceLocator.Current.GetInstance<ILoginDialogService>();
            // Navigates to "Startup" with the "Reconnect" parameter only when the dialog reports
            // true.
            if(await dialog.ShowLoginDialog())
                ServiceLocator.Current.GetInstance<GalaSoft.MvvmLight.Views.INavigationService>().NavigateTo("Startup", "Reconnect");
        }
    }
}
