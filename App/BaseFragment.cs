/*
 * A base fragment that gives subclasses the shared data service cast to AppData, which is null if
 * the registered service is some other type, and touch and back-press hooks that report unhandled
 * by default.
 */
using Android.App;
using Android.Views;
using App.DataContext;
using CommonServiceLocator;

namespace App
{
    public abstract class BaseFragment : Fragment
    {
        protected AppData AppData => ServiceLocator.Current.GetInstance<DataLibrary.DataContext.IDataService>() as AppData;

        public virtual bool Touch(MotionEvent motionEvent)
        {
            return false;
        }

        public virtual bool OnBackPressed()
        {
            return false;
        }
    }
}
