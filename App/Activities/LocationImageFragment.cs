/*
 * Shows the process image of the selected station in a container, or a status text with a retry
 * button when there is nothing to show. While the fragment is resumed it listens to
 * LocationImageViewModel and WebContext events, and it stops listening on pause. The `opened` flag
 * records that Opening was called, so Closing is called at most once for it. Every handler goes
 * through RunOnUi, which drops the action if the fragment is no longer resumed when it runs. Show
 * swaps in a new YpScreenView, and ShowStatus releases any shown screen before it shows its text.
 */
using System;
using System.ComponentModel;
using Android.OS;
using Android.Views;
using Android.Widget;
using App.Activities.LocationImage;
using App.ViewModel;
using CommonServiceLocator;
using DataLibrary.WebClient;
using GalaSoft.MvvmLight.Messaging;
using SelreRex.Messaging;
using SelreRex.ViewModel;
using SelreRex.YPClient;

namespace App.Activities
{
    /// <summary>
    /// The station's process image: the main screen or the open sub-form of LocationImageViewModel, a loading text while
    /// it loads and the error state (with a retry) when it fails or the server drops.
    /// </summary>
    public class LocationImageFragment : BaseFragment
    {
        View view;
        FrameLayout imageContainer;
        TextView statusText;
        Button retryButton;
        /// <summary>
        /// The one screen view in the container, or null; ReleaseScreen detaches and removes it.
        /// </summary>
        YpScreenView screenView;
        /// <summary>
        /// Set when Opening has been called on the view model and cleared by Close, so Opening and
        /// Closing stay paired.
        /// </summary>
        bool opened;

        /// <summary>
        /// Both are looked up through the service locator on every access.
        /// </summary>
        LocationImageViewModel ImageContext => ServiceLocator.Current.GetInstance<LocationImageViewModel>();
        WebContext WebClient => ServiceLocator.Current.GetInstance<WebContext>();

        public LocationImageFragment() : base() { }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            view = inflater.Inflate(Resource.Layout.fragment_locationimage, container, false);

            imageContainer = view.FindViewById<FrameLayout>(Resource.Id.imageContainer);
            statusText = view.FindViewById<TextView>(Resource.Id.tvImageStatus);
            retryButton = view.FindViewById<Button>(Resource.Id.btnImageRetry);
            retryButton.Click += (sender, e) => Retry();

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            ImageContext.PropertyChanged += ImageContext_PropertyChanged;
            ImageContext.MainScreenLoaded += ImageContext_MainScreenLoaded;
            ImageContext.SubScreenLoaded += ImageContext_SubScreenLoaded;
            ImageContext.Loading += ImageContext_Loading;
            ImageContext.Error += ImageContext_Error;
            WebClient.OnClientStatusChanged += WebClient_OnClientStatusChanged;
            // The loading text is shown before Open, so it also stays up when Open returns early
            // because no location is set yet.
            ShowStatus(Resource.String.imageLoading, false);
            Open();
        }

        public override void OnPause()
        {
            ImageContext.PropertyChanged -= ImageContext_PropertyChanged;
            ImageContext.MainScreenLoaded -= ImageContext_MainScreenLoaded;
            ImageContext.SubScreenLoaded -= ImageContext_SubScreenLoaded;
            ImageContext.Loading -= ImageContext_Loading;
            ImageContext.Error -= ImageContext_Error;
            WebClient.OnClientStatusChanged -= WebClient_OnClientStatusChanged;
            // Close runs after the handlers are unhooked, so no event can show a screen once it
            // has been released.
            Close();
            base.OnPause();
        }

        /// <summary>
        /// Back on a sub-form closes it (to the form before it, or the main screen).
        /// </summary>
        public override bool OnBackPressed()
        {
            // Returns false while the image is not opened or the main screen is showing, so the
            // activity handles Back itself.
            if (!opened || !ImageContext.ShowingSubScreen)
                return false;
            Messenger.Default.Send(new CloseFormMessage(null, true));
            return true;
        }

        /// <summary>
        /// Opens the image once the station's location is set (StationActivity activates the hub as it starts).
        /// </summary>
        private void Open()
        {
            var location = ImageContext.Location;
            var selected = App.Locator.LocationListViewModel.Selected;
            // Waits while the image location differs from the selected location, for example
            // selected A and image B; the Location PropertyChanged handler calls Open again once
            // the location changes. With no selection, any location is accepted.
            if (opened || !IsResumed || location == null || (selected != null && selected.ID != location.ID))
                return;
            opened = true;
            ImageContext.Opening();
        }

        private void Close()
        {
            if (opened)
                ImageContext.Closing();
            opened = false;
            ReleaseScreen();
        }

        private void Retry()
        {
            // Close resets `opened`, so the Open below passes its check again.
            Close();
            var main = ImageContext.MainScreen;
            if (main != null && !main.Available)
                main.IsLoaded = false; // LoadScreenAsync marks a failed load as loaded too
            ShowStatus(Resource.String.imageLoading, false);
            Open();
        }

        private async void Show(YPScreenViewModel screen)
        {
            ReleaseScreen();
            var user = await AppData.GetUserIdentity();
            // After the await the fragment may have been paused or the activity may be gone, so
            // these are checked again.
            if (screen == null || Activity == null || !IsResumed)
                return;
            // Released a second time because another Show may have added its view while this one
            // awaited the identity.
            ReleaseScreen();
            screen.PrepareBeingShowed();
            // The screen is read-only when there is no user or the user lacks the "SetPoint" role.
            screenView = new YpScreenView(Activity, screen, user == null || !user.IsInRole("SetPoint"));
            imageContainer.AddView(screenView);
            statusText.Visibility = ViewStates.Gone;
            retryButton.Visibility = ViewStates.Gone;
        }

        private void ReleaseScreen()
        {
            if (screenView == null)
                return;
            screenView.Detach();
            imageContainer.RemoveView(screenView);
            screenView = null;
        }

        private void ShowStatus(int text, bool error)
        {
            ReleaseScreen();
            statusText.SetText(text);
            statusText.Visibility = ViewStates.Visible;
            // The retry button is visible only for error states.
            retryButton.Visibility = error ? ViewStates.Visible : ViewStates.Gone;
        }

        private void RunOnUi(Action action)
        {
            // With no activity attached the action is dropped.
            Activity?.RunOnUiThread(() =>
            {
                // IsResumed is checked when the action runs on the UI thread, not when it is
                // posted.
                if (IsResumed)
                    action();
            });
        }

        private void ImageContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(LocationImageViewModel.Location))
                RunOnUi(Open);
        }

        private void ImageContext_MainScreenLoaded(object sender, EventArgs e)
        {
            RunOnUi(() => Show(ImageContext.MainScreen));
        }

        private void ImageContext_SubScreenLoaded(object sender, EventArgs e)
        {
            RunOnUi(() => Show(ImageContext.SubScreen));
        }

        private void ImageContext_Loading(object sender, EventArgs e)
        {
            RunOnUi(() => ShowStatus(Resource.String.imageLoading, false));
        }

        private void ImageContext_Error(object sender, EventArgs e)
        {
            // A failed main or sub load shows the load error text; any other state shows the
            // connect error text. Both show the retry button.
            var loading = ImageContext.LoadingState == LocationImageViewModel.LoadingStateType.ErrorLoadingMain
                || ImageContext.LoadingState == LocationImageViewModel.LoadingStateType.ErrorLoadingSub;
            RunOnUi(() => ShowStatus(loading ? Resource.String.imageLoadError : Resource.String.imageConnectError, true));
        }

        private void WebClient_OnClientStatusChanged(BaseWebClient.ClientStatusType status)
        {
            // Only ConnectionLost is handled; every other status is ignored.
            if (status == BaseWebClient.ClientStatusType.ConnectionLost)
                RunOnUi(() =>
                {
                    // Close clears `opened`, so a later Retry can open the image again.
                    Close();
                    ShowStatus(Resource.String.imageConnectionLost, true);
                });
        }
    }
}
