/*
 * Keeps app-wide state: the activity created most recently and one view-model locator, which is
 * built on the first read of Locator and reused after that.
 */
using Android.App;
using App.ViewModel;

namespace App
{
    public static class App
    {
        #region Private Members
        private static ViewModelLocator _locator;
        #endregion

        #region Public Properties
        public static Activity ActiveActivity { get; set; }

        public static ViewModelLocator Locator => _locator ?? (_locator = new ViewModelLocator());
        #endregion
    }
}
