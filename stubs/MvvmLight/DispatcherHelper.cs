// Replacement of GalaSoft.MvvmLight.Threading and .Views (not served by any registry).
using System;
using System.Threading;

namespace GalaSoft.MvvmLight.Threading
{
    public static class DispatcherHelper
    {
        public static SynchronizationContext UIDispatcher { get; private set; }

        public static void Initialize()
        {
            UIDispatcher = SynchronizationContext.Current;
        }

        /// <summary>Runs the action at once on the UI thread, else posts it there (at once where no UI context was set).</summary>
        public static void CheckBeginInvokeOnUI(Action action)
        {
            if (UIDispatcher == null || SynchronizationContext.Current == UIDispatcher)
            {
                action();
            }
            else
            {
                UIDispatcher.Post(_ => action(), null);
            }
        }
    }
}

namespace GalaSoft.MvvmLight.Views
{
    public interface INavigationService
    {
        string CurrentPageKey { get; }

        void GoBack();

        void NavigateTo(string pageKey);

        void NavigateTo(string pageKey, object parameter);
    }
}
