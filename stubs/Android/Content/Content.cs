// Stand-in for Mono.Android's Android.Content and Android.Content.PM: Context, ContextWrapper, Intent, ComponentName,
// IDialogInterface, DialogClickEventArgs, and the manifest enums the activity attributes take.
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";
        public const string LayoutInflaterService = "layout_inflater";

        private static readonly InputMethodManager _InputMethodManager = new InputMethodManager();

        public virtual Res.Resources Resources => Res.Resources.System;

        public virtual string PackageName => Res.ResourceTable.PackageName;

        public virtual Context ApplicationContext => Application.Context;

        public string GetString(int resId) => Resources.GetString(resId);

        public string GetString(int resId, params object[] formatArgs) => Resources.GetString(resId, formatArgs);

        /// <summary>
        /// Only the input method and layout inflater names give a service here. Any other name,
        /// including ones Android does serve, gives null, and each layout inflater request makes a
        /// new LayoutInflater.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case InputMethodService:
                    return _InputMethodManager;
                case LayoutInflaterService:
                    return new LayoutInflater(this);
                default:
                    return null;
            }
        }

        public virtual void StartActivity(Intent intent)
        {
            ActivityThread.StartActivity(this, intent, -1);
        }

        public void StartActivity(Type type)
        {
            StartActivity(new Intent(this, type));
        }
    }

    public class ContextWrapper : Context
    {
    }

    [Flags]
    public enum ActivityFlags
    {
        NoHistory = 0x40000000,
        SingleTop = 0x20000000,
        NewTask = 0x10000000,
        ClearTop = 0x04000000,
        ClearTask = 0x00008000
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(Context context, Type type)
        {
            PackageName = context?.PackageName;
            Type = type;
        }

        public string PackageName { get; }

        public string ClassName => Type?.FullName;

        /// <summary>Stand-in: the activity class.</summary>
        public Type Type { get; }
    }

    public class Intent : Java.Lang.Object
    {
        public Intent(Context packageContext, Type type)
        {
            Component = new ComponentName(packageContext, type);
        }

        public ComponentName Component { get; set; }

        public ActivityFlags Flags { get; private set; }

        /// <summary>
        /// Unlike Android, whose getExtras hands back a copy of the bundle, this gives the live
        /// bundle, so changing it changes the intent's extras.
        /// </summary>
        public Bundle Extras { get; private set; }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(b => b.PutString(name, value));
        public Intent PutExtra(string name, int value) => Put(b => b.PutInt(name, value));
        public Intent PutExtra(string name, bool value) => Put(b => b.PutBoolean(name, value));

        public bool HasExtra(string name) => Extras?.ContainsKey(name) == true;

        public string GetStringExtra(string name) => Extras?.GetString(name);
        public int GetIntExtra(string name, int defaultValue) => Extras == null ? defaultValue : Extras.GetInt(name, defaultValue);
        public bool GetBooleanExtra(string name, bool defaultValue) => Extras == null ? defaultValue : Extras.GetBoolean(name, defaultValue);

        private Intent Put(Action<Bundle> put)
        {
            put(Extras ?? (Extras = new Bundle()));
            return this;
        }
    }

    public interface IDialogInterface
    {
        void Cancel();

        void Dismiss();
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
        Sensor = 4
    }

    [Flags]
    public enum ConfigChanges
    {
        KeyboardHidden = 0x0020,
        Orientation = 0x0080,
        ScreenSize = 0x0400
    }
}
