/*
 * Android versions of the app's UI services, each working on App.ActiveActivity. The status
 * service shows messages as short toasts and does nothing for loading indicators or hiding. The
 * cause service shows a list dialog and waits for the user's pick. The log-in and navigation
 * services start activities and finish the current one where the back stack should not keep it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Widget;
using App.Activities;
using DataLibrary.DataContext;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Views;

namespace App.Services
{
    /// <summary>
    /// Status messages as toasts on the current activity; a phone has no status bar to show loading in.
    /// </summary>
    public class AndroidStatusBarService : IStatusBarService
    {
        public void ShowLoadingAfter(TimeSpan span) { }

        public void ShowLoading() { }

        public void HideLoading() { }

        public void ShowLoadingMessage(string text) => ShowMessage(text);

        public void ShowMessage(string text)
        {
            var activity = global::App.App.ActiveActivity;
            // The text is first tried as the name of a string resource; the id is 0 when no
            // resource has that name or there is no activity.
            int id = activity?.Resources.GetIdentifier(text, "string", activity.PackageName) ?? 0;
            // A matched resource shows its localized text, otherwise the text itself is shown;
            // with no active activity nothing is shown.
            activity?.RunOnUiThread(() => Toast.MakeText(activity, id > 0 ? activity.Resources.GetString(id) : text, ToastLength.Short).Show());
        }

        public void ShowMessageFor(string text, TimeSpan span) => ShowMessage(text);

        public void HideMessage() { }
    }

    /// <summary>
    /// Asks for a cause with a dialog listing the server's causes.
    /// </summary>
    public class AndroidSelectCauseDialogService : ISelectCauseDialogService
    {
        public async Task<string> ShowCauseRequestDialog(string alarmText)
        {
            // The causes are fetched before the dialog is built.
            var causes = (await ServiceLocator.Current.GetInstance<IDataService>().GetCauses()).ToArray();
            // Picking an item or Cancel also closes the dialog and raises DismissEvent;
            // TrySetResult keeps the first result and ignores the later ones, so a plain dismiss
            // gives null.
            var picked = new TaskCompletionSource<string>();
            var activity = global::App.App.ActiveActivity;
            activity.RunOnUiThread(() => new AlertDialog.Builder(activity)
                .SetTitle(Resource.String.selectCause)
                .SetItems(causes, (sender, args) => picked.TrySetResult(causes[args.Which]))
                .SetNegativeButton(Android.Resource.String.Cancel, (sender, args) => picked.TrySetResult(null))
                .Show().DismissEvent += (sender, args) => picked.TrySetResult(null));
            return await picked.Task;
        }
    }

    /// <summary>
    /// Changing the log-in opens the log-in screen.
    /// </summary>
    public class AndroidLoginDialogService : ILoginDialogService
    {
        public Task<bool> ShowLoginDialog()
        {
            var activity = global::App.App.ActiveActivity;
            activity.StartActivity(typeof(LoginActivity));
            activity.Finish();
            // Returns false at once, because the log-in now happens on the new activity.
            return Task.FromResult(false);
        }
    }

    /// <summary>
    /// Pages by key: "Location" (with the location's id) opens the station, "Startup" the log-in screen.
    /// </summary>
    public class AndroidNavigationService : INavigationService
    {
        public string CurrentPageKey { get; private set; }

        public void GoBack()
        {
            global::App.App.ActiveActivity?.OnBackPressed();
        }

        public void NavigateTo(string pageKey)
        {
            NavigateTo(pageKey, null);
        }

        public void NavigateTo(string pageKey, object parameter)
        {
            var activity = global::App.App.ActiveActivity;
            if (pageKey == "Location")
            {
                var locations = global::App.App.Locator.LocationListViewModel;
                // The selection is set before the activity starts, because StationActivity reads
                // it in OnCreate; a parameter that is not a Guid makes the cast throw.
                locations.Selected = ServiceLocator.Current.GetInstance<IDataService>().GetLocation((Guid)parameter);
                activity.StartActivity(typeof(StationActivity));
            }
            else if (pageKey == "Startup")
            {
                activity.StartActivity(typeof(LoginActivity));
                activity.Finish();
            }
            else
            {
                // An unknown key opens nothing and leaves CurrentPageKey unchanged.
                return;
            }
            CurrentPageKey = pageKey;
        }
    }
}
