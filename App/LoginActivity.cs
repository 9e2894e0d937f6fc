/*
 * The login screen and the app's entry point. Its fields are bound two-way to the shared
 * LoginViewModel. On creation it reloads stored credentials and may log in by itself. A successful
 * login, or one where credentials are available, either returns Ok to a calling activity or opens
 * the dashboard, then closes this screen. Otherwise it shows a failure message.
 */
using System;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using App.DataContext;
using App.ViewModel;
using GalaSoft.MvvmLight.Helpers;
using Android.Content;
using Android.Runtime;
using Android.Support.V7.App;
using App.Activities;

namespace App
{
    [Activity(
        Label = "VASP",
        MainLauncher = true,
        ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait,
        WindowSoftInputMode = SoftInput.AdjustResize)]
    public class LoginActivity : AppCompatActivity, View.IOnClickListener
    {
        #region Properties

        public LoginService LoginService => App.Locator.LogService;

        public LoginViewModel LoginViewModel => App.Locator.Login;
        #endregion
        #region View Properties

        EditText serverEditText, usernameEditText, passwordEditText;
        CheckBox rememberPasswordCheckBox;
        TextView statusTextView;
        Button loginButton;
        #endregion

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_login);

            // Views are looked up before SetBindings, whose binding expressions read these fields,
            // and both steps finish before AutoLogin starts.
            SetViews();
            SetBindings();

            AutoLogin();
        }

        /// <summary>
        /// Fills the fields from the stored credentials and, when they allow it and the app did not come back here to log in anew, logs in with them.
        /// </summary>
        private async void AutoLogin()
        {
            await LoginViewModel.RefreshCredentials();
            // The && short-circuits, so CanAutoLogin is not awaited when auto-login is being
            // ignored. IgnoreAutoLogin is not reset anywhere here.
            if (!LoginService.IgnoreAutoLogin && await LoginService.CanAutoLogin())
            {
                Login();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

            // If the password is not to be remembered, it is blanked each time the screen comes to
            // the foreground, including the first resume after OnCreate.
            if (!rememberPasswordCheckBox.Checked)
            {
                passwordEditText.Text = null;
            }
        }

        #region View Creation
        public void OnClick(View view)
        {
            if (view.Id == Resource.Id.btnLogin)
            {
                Login();
            }
        }

        private void SetViews()
        {
            serverEditText = FindViewById<EditText>(Resource.Id.txtServer);
            usernameEditText = FindViewById<EditText>(Resource.Id.txtUsername);
            passwordEditText = FindViewById<EditText>(Resource.Id.txtPassword);

            rememberPasswordCheckBox = FindViewById<CheckBox>(Resource.Id.chkRememberPassword);
            statusTextView = FindViewById<TextView>(Resource.Id.tvStatusText);
            loginButton = FindViewById<Button>(Resource.Id.btnLogin);
            // The activity acts as the button's click listener, and OnClick picks out the button
            // by its view id.
            loginButton.SetOnClickListener(this);

            // Any edit in the three fields re-checks whether the login button is enabled.
            serverEditText.TextChanged += OnTextChanged;
            usernameEditText.TextChanged += OnTextChanged;
            passwordEditText.TextChanged += OnTextChanged;

            // The keyboard's Done action in any field submits, just as the button does.
            serverEditText.EditorAction += OnEditorAction;
            usernameEditText.EditorAction += OnEditorAction;
            passwordEditText.EditorAction += OnEditorAction;
        }
        #endregion

        #region View Bindings
        private void SetBindings()
        {
            this.SetBinding(() => LoginViewModel.LoginServer, () => serverEditText.Text, BindingMode.TwoWay);
            this.SetBinding(() => LoginViewModel.LoginUser, () => usernameEditText.Text, BindingMode.TwoWay);
            this.SetBinding(() => LoginViewModel.LoginPassword, () => passwordEditText.Text, BindingMode.TwoWay);
            this.SetBinding(() => LoginViewModel.SavePassword, () => rememberPasswordCheckBox.Checked, BindingMode.TwoWay);
            // Status text flows one way only, from the view model to the view.
            this.SetBinding(() => LoginViewModel.LoginResultText, () => statusTextView.Text, BindingMode.OneWay);
        }
        #endregion

        #region Login

        private async void Login()
        {
            var result = await LoginViewModel.GetResultAsync();
            // After a successful login with freshly entered credentials, the shared location and
            // alarm lists are reset.
            if (result && LoginService.FreshCredentials)
            {
                App.Locator.LocationListViewModel.Reset();
                App.Locator.AlarmListViewModel.Alarms.Reset();
            }

            // The single | evaluates both operands. For example, if result is false but
            // CredentialsAvailable is true, the code still takes the success path.
            if (result | LoginViewModel.CredentialsAvailable)
            {
                // When the activity was started for a result, CallingActivity is set and it
                // reports Ok to the caller; otherwise it opens the dashboard with its state extra
                // set to Dashboard.
                if (CallingActivity != null)
                {
                    SetResult(Result.Ok);
                }
                else
                {
                    var intent = new Intent(this, typeof(DashboardActivity));
                    intent.PutExtra("state", (int)DisplayState.Dashboard);
                    StartActivity(intent);
                }

                // The view model is shared through the locator, so clearing this keeps an old
                // status from showing on a later visit.
                LoginViewModel.LoginResultText = null;

                Finish();
            }
            else
            {
                statusTextView.SetText(Resource.String.LoginFailedMessage);
            }
        }

        private void OnTextChanged(object sender, Android.Text.TextChangedEventArgs args)
        {
            // The button is enabled only when all three fields hold at least one character. For
            // example, a server and user with an empty password leave it disabled.
            loginButton.Enabled = serverEditText.Text.Length > 0 && usernameEditText.Text.Length > 0 && passwordEditText.Text.Length > 0;
        }

        public void OnEditorAction(object sender, TextView.EditorActionEventArgs args)
        {
            if (args.ActionId == Android.Views.InputMethods.ImeAction.Done)
            {
                Login();
            }
        }
        #endregion

        #region Lifetime
        public override void OnBackPressed()
        {
            // Reports Canceled to any calling activity before the default back action closes this
            // screen.
            SetResult(Result.Canceled);
            base.OnBackPressed();
        }
        #endregion
    }
}
