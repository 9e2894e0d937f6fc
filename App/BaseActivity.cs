/*
 * A base activity that registers itself as the app's active activity and hides the window title
 * unless a subclass sets NoTitle to false. It closes itself when the action bar's home button is
 * tapped.
 */
using Android.OS;
using Android.Views;
using JimBobBennett.MvvmLight.AppCompat;

namespace App
{
    public abstract class BaseActivity : AppCompatActivityBase
    {
        public BaseActivity()
        {
            NoTitle = true;
        }

        public virtual bool NoTitle { get; set; }

        protected override void OnCreate(Bundle bundle)
        {
            global::App.App.ActiveActivity = this;

            if (NoTitle)
            {
                // Android requires window features to be requested before any content is set, so
                // this runs before base.OnCreate and before a subclass's SetContentView.
                RequestWindowFeature(WindowFeatures.NoTitle);
            }

            base.OnCreate(bundle);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}
