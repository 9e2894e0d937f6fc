// Stand-in for Mono.Android's Android.Widget views: TextView, EditText, Button, CompoundButton, CheckBox, RadioButton,
// ImageView, the layouts (LinearLayout, RelativeLayout, FrameLayout, ScrollView), SearchView and Toast. State only, no drawing.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1
    }

    public enum LayoutRules
    {
        LeftOf = 0,
        RightOf = 1,
        Above = 2,
        Below = 3,
        AlignParentLeft = 9,
        AlignParentTop = 10,
        AlignParentRight = 11,
        AlignParentBottom = 12,
        CenterInParent = 13,
        CenterHorizontal = 14,
        CenterVertical = 15
    }

    public class TextView : View
    {
        private string _Text = "";

        public TextView(Context context) : base(context)
        {
        }

        public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public enum BufferType
        {
            Normal = 0,
            Spannable = 1,
            Editable = 2
        }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e)
            {
                Handled = handled;
                ActionId = actionId;
                Event = e;
            }

            public bool Handled { get; set; }

            public ImeAction ActionId { get; }

            public KeyEvent Event { get; }
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public event EventHandler<EditorActionEventArgs> EditorAction;

        /// <summary>Never null, as on Android: null sets "".</summary>
        public string Text
        {
            get => _Text;
            set => SetText(value, BufferType.Normal);
        }

        public Java.Lang.ICharSequence TextFormatted
        {
            get => new Java.Lang.String(_Text);
            set => Text = value?.ToString();
        }

        public string Hint { get; set; }

        public InputTypes InputType { get; set; } = InputTypes.ClassText;

        /// <summary>
        /// This starts at Done here, while Android's ImeOptions starts at ImeNull, with no action
        /// chosen.
        /// </summary>
        public ImeAction ImeOptions { get; set; } = ImeAction.Done;

        public GravityFlags Gravity { get; set; } = GravityFlags.Top | GravityFlags.Start;

        /// <summary>
        /// The setter stores the number as pixels, whereas Xamarin's TextSize setter takes scaled
        /// pixels and converts them. SetTextSize below scales only Dip and takes Sp, Pt, In and Mm
        /// as plain pixels, all of which Android converts.
        /// </summary>
        public float TextSize { get; set; } = 14f;

        public Color TextColor { get; private set; } = new Color(unchecked((int)0xFF000000));

        public int CurrentTextColor => TextColor;

        public Typeface Typeface { get; private set; }

        public TypefaceStyle TypefaceStyle { get; private set; }

        public bool SingleLine { get; private set; }

        public void SetText(string text, BufferType type)
        {
            var before = _Text.Length;
            _Text = text ?? "";
            TextChanged?.Invoke(this, new TextChangedEventArgs(_Text, 0, before, _Text.Length));
        }

        public void SetText(int resid) => SetText(Resources.GetString(resid), BufferType.Normal);

        /// <summary>TextSize is in pixels, as on Android: a size in dip is scaled by the display's density.</summary>
        public void SetTextSize(ComplexUnitType unit, float size) => TextSize = unit == ComplexUnitType.Dip ? size * Resources.DisplayMetrics.Density : size;

        public void SetTextColor(Color color) => TextColor = color;

        public void SetTypeface(Typeface tf) => SetTypeface(tf, default(TypefaceStyle));

        public void SetTypeface(Typeface tf, TypefaceStyle style)
        {
            Typeface = tf;
            TypefaceStyle = style;
        }

        public void SetGravity(GravityFlags gravity) => Gravity = gravity;

        /// <summary>As on Android, a fixed height (minimum = maximum), not a layout parameter.</summary>
        public void SetHeight(int pixels) => SetMinimumHeight(pixels);

        public void SetWidth(int pixels) => SetMinimumWidth(pixels);

        /// <summary>
        /// This only records the flag, while Android also limits the text to one line and scrolls
        /// it sideways.
        /// </summary>
        public void SetSingleLine(bool singleLine) => SingleLine = singleLine;

        /// <summary>
        /// This is ignored here, while on Android it lets the text grow wider than the view and
        /// scroll sideways.
        /// </summary>
        public void SetHorizontallyScrolling(bool whether)
        {
        }

        /// <summary>The keyboard's action key on this field: the EditorAction handlers run; Done hides the keyboard if unhandled.</summary>
        public virtual bool OnEditorAction(ImeAction actionCode)
        {
            var args = new EditorActionEventArgs(true, actionCode, null);
            if (EditorAction == null)
            {
                args.Handled = false;
            }
            EditorAction?.Invoke(this, args);
            // No other action code does anything here, whereas Android moves focus to the next or
            // previous field for an unhandled Next or Previous.
            if (!args.Handled && actionCode == ImeAction.Done)
            {
                ((InputMethodManager)Context?.GetSystemService(Context.InputMethodService))?.HideSoftInputFromWindow(WindowToken, 0);
            }
            return args.Handled;
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
            Focusable = true;
        }

        public EditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
            Clickable = true;
        }

        public Button(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Clickable = true;
        }
    }

    public abstract class CompoundButton : Button
    {
        private bool _Checked;

        protected CompoundButton(Context context) : base(context)
        {
        }

        protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        /// <summary>CheckedChange fires when the value changes.</summary>
        public bool Checked
        {
            get => _Checked;
            set
            {
                if (_Checked != value)
                {
                    _Checked = value;
                    CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                }
            }
        }

        public virtual void Toggle() => Checked = !Checked;

        public override bool PerformClick()
        {
            Toggle();
            return base.PerformClick();
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context)
        {
        }

        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context)
        {
        }

        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>As on Android, a radio button is only checked by a click, never unchecked.</summary>
        public override void Toggle()
        {
            if (!Checked)
            {
                base.Toggle();
            }
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public enum ScaleType
        {
            Matrix = 0,
            FitXy = 1,
            FitStart = 2,
            FitCenter = 3,
            FitEnd = 4,
            Center = 5,
            CenterCrop = 6,
            CenterInside = 7
        }

        public Drawable Drawable { get; private set; }

        public int ImageAlpha { get; set; } = 255;

        /// <summary>
        /// This is null until set, while Android's ImageMatrix getter gives an identity matrix when
        /// none is in use.
        /// </summary>
        public Matrix ImageMatrix { get; set; }

        public ScaleType CurrentScaleType { get; private set; } = ScaleType.FitCenter;

        /// <summary>Stand-in: the frame last set by layout (left, top, right, bottom).</summary>
        public (int Left, int Top, int Right, int Bottom) Frame { get; private set; }

        public void SetScaleType(ScaleType scaleType) => CurrentScaleType = scaleType;

        public virtual void SetImageBitmap(Bitmap bm) => Drawable = bm == null ? null : new BitmapDrawable(bm);

        public virtual void SetImageDrawable(Drawable drawable) => Drawable = drawable;

        public virtual void SetImageResource(int resId) => Drawable = resId == 0 ? null : Resources.GetDrawable(resId);

        protected virtual bool SetFrame(int l, int t, int r, int b)
        {
            var changed = Frame != (l, t, r, b);
            Frame = (l, t, r, b);
            return changed;
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public GravityFlags Gravity { get; set; }
        }

        public override ViewGroup.LayoutParams GenerateLayoutParams(int width, int height) => new LayoutParams(width, height);
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context)
        {
        }

        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(int width, int height, float weight) : base(width, height)
            {
                Weight = weight;
            }

            public float Weight { get; set; }

            public GravityFlags Gravity { get; set; }
        }

        public Orientation Orientation { get; set; }

        /// <summary>
        /// The gravity is ignored here, while Android's LinearLayout uses it to place its children.
        /// </summary>
        public void SetGravity(GravityFlags gravity)
        {
        }

        public override ViewGroup.LayoutParams GenerateLayoutParams(int width, int height) => new LayoutParams(width, height);
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }

        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source)
            {
            }

            public Dictionary<LayoutRules, int> Rules { get; } = new Dictionary<LayoutRules, int>();

            public void AddRule(LayoutRules verb) => Rules[verb] = -1;

            public void AddRule(LayoutRules verb, int subject) => Rules[verb] = subject;

            public void RemoveRule(LayoutRules verb) => Rules.Remove(verb);
        }

        public override ViewGroup.LayoutParams GenerateLayoutParams(int width, int height) => new LayoutParams(width, height);
    }

    public class SearchView : LinearLayout
    {
        public SearchView(Context context) : base(context)
        {
        }

        public SearchView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public class QueryTextChangeEventArgs : EventArgs
        {
            public QueryTextChangeEventArgs(bool handled, string newText)
            {
                Handled = handled;
                NewText = newText;
            }

            public bool Handled { get; set; }

            public string NewText { get; }
        }

        public class QueryTextSubmitEventArgs : EventArgs
        {
            public QueryTextSubmitEventArgs(bool handled, string query)
            {
                Handled = handled;
                Query = query;
            }

            public bool Handled { get; set; }

            public string Query { get; }
        }

        public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;

        public event EventHandler<QueryTextSubmitEventArgs> QueryTextSubmit;

        public string Query { get; private set; } = "";

        public string QueryHint { get; set; }

        /// <summary>Sets the query (QueryTextChange fires when it changed) and, if submit, submits it (QueryTextSubmit).</summary>
        public void SetQuery(string query, bool submit)
        {
            query = query ?? "";
            if (query != Query)
            {
                Query = query;
                QueryTextChange?.Invoke(this, new QueryTextChangeEventArgs(false, query));
            }
            // This submits even an empty or blank query, whereas Android's SetQuery submits only a
            // query with non-blank text.
            if (submit)
            {
                QueryTextSubmit?.Invoke(this, new QueryTextSubmitEventArgs(false, query));
            }
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        private static Toast _Shown;

        private Toast(Context context, string text, ToastLength duration)
        {
            Context = context;
            Text = text;
            Duration = duration;
        }

        /// <summary>Stand-in: the toast on the screen (it stays until cancelled or replaced).</summary>
        public static Toast Shown => _Shown;

        public Context Context { get; }

        public string Text { get; private set; }

        public ToastLength Duration { get; set; }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(context, text, duration);

        public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast(context, context.Resources.GetString(resId), duration);

        public static Toast MakeText(Context context, Java.Lang.ICharSequence text, ToastLength duration) => new Toast(context, text?.ToString(), duration);

        public void SetText(string text) => Text = text;

        public void SetText(int resId) => Text = Context.Resources.GetString(resId);

        /// <summary>
        /// This replaces the shown toast at once and ignores Duration, whereas Android queues
        /// toasts and hides each after its short or long time.
        /// </summary>
        public void Show() => _Shown = this;

        public void Cancel() => System.Threading.Interlocked.CompareExchange(ref _Shown, null, this);
    }
}
