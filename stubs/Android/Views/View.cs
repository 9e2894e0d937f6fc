// Stand-in for Mono.Android's Android.Views: View, ViewGroup and their layout parameters, the view enums, MotionEvent,
// KeyEvent; Android.Views.InputMethods (InputMethodManager, ImeAction).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        CenterHorizontal = 1,
        Left = 3,
        Right = 5,
        CenterVertical = 16,
        Center = 17,
        Top = 48,
        Bottom = 80,
        Start = 8388611,
        End = 8388613
    }

    public enum WindowFeatures
    {
        NoTitle = 1,
        ActionBar = 8
    }

    [Flags]
    public enum SoftInput
    {
        StateHidden = 2,
        StateVisible = 4,
        AdjustResize = 16,
        AdjustPan = 32
    }

    public interface IViewParent
    {
        IViewParent Parent { get; }
    }

    public class MotionEvent : Java.Lang.Object
    {
        public int ActionMasked { get; set; }

        public float RawX { get; set; }

        public float RawY { get; set; }
    }

    public class KeyEvent : Java.Lang.Object
    {
        public int KeyCode { get; set; }
    }

    public class View : Java.Lang.Object
    {
        public const int NoId = -1;

        private static readonly IBinder _WindowToken = new Binder();
        private IOnClickListener _ClickListener;
        private IOnLongClickListener _LongClickListener;
        private float _X;
        private float _Y;

        public View(Context context)
        {
            Context = context;
        }

        /// <summary>
        /// attrs is ignored here; the inflater sets the attributes it supports after construction.
        /// An Android View reads them in this constructor.
        /// </summary>
        public View(Context context, IAttributeSet attrs) : this(context)
        {
        }

        public event EventHandler Click;

        public event EventHandler<LongClickEventArgs> LongClick;

        public interface IOnClickListener
        {
            void OnClick(View v);
        }

        public interface IOnLongClickListener
        {
            bool OnLongClick(View v);
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }

        public Context Context { get; }

        public Resources Resources => Context?.Resources ?? Resources.System;

        public virtual int Id { get; set; } = NoId;

        public IViewParent Parent { get; internal set; }

        public ViewStates Visibility { get; set; }

        public virtual bool Enabled { get; set; } = true;

        public bool Focusable { get; set; } = true;

        public bool Clickable { get; set; }

        public bool LongClickable { get; set; }

        public float Alpha { get; set; } = 1f;

        public float ScaleX { get; set; } = 1f;

        public float ScaleY { get; set; } = 1f;

        public Drawable Background { get; set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public Java.Lang.Object Tag { get; set; }

        public string ContentDescription { get; set; }

        public int MinimumWidth { get; private set; }

        public int MinimumHeight { get; private set; }

        public (int Left, int Top, int Right, int Bottom) Padding { get; private set; }

        /// <summary>
        /// Gives the same token for every view, attached or not. Android returns null for a view
        /// not attached to a window.
        /// </summary>
        public IBinder WindowToken => _WindowToken;

        /// <summary>Visible, and so are all its parents.</summary>
        public bool IsShown => Visibility == ViewStates.Visible && (Parent == null || !(Parent is View parent) || parent.IsShown);

        public float GetX() => _X;

        public float GetY() => _Y;

        public void SetX(float x) => _X = x;

        public void SetY(float y) => _Y = y;

        public void SetMinimumWidth(int width) => MinimumWidth = width;

        public void SetMinimumHeight(int height) => MinimumHeight = height;

        public virtual void SetPadding(int left, int top, int right, int bottom)
        {
            Padding = (left, top, right, bottom);
        }

        public virtual void SetBackgroundColor(Color color)
        {
            if (Background is ColorDrawable drawable)
            {
                drawable.Color = color;
            }
            else
            {
                Background = new ColorDrawable(color);
            }
        }

        public void SetBackgroundResource(int resid)
        {
            Background = resid == 0 ? null : Resources.GetDrawable(resid);
        }

        /// <summary>
        /// Invalidate and RequestLayout do nothing here, where Android schedules a redraw or a
        /// layout pass.
        /// </summary>
        public void Invalidate()
        {
        }

        public void RequestLayout()
        {
        }

        public bool Post(Action action) => PostDelayed(action, 0);

        public bool Post(Java.Lang.IRunnable action) => PostDelayed(action.Run, 0);

        public bool PostDelayed(Java.Lang.IRunnable action, long delayMillis) => PostDelayed(action.Run, delayMillis);

        public bool PostDelayed(Action action, long delayMillis)
        {
            Looper.MainLooper.Post(action, delayMillis);
            return true;
        }

        public void SetOnClickListener(IOnClickListener listener)
        {
            _ClickListener = listener;
            Clickable = true;
        }

        public void SetOnLongClickListener(IOnLongClickListener listener)
        {
            _LongClickListener = listener;
            LongClickable = true;
        }

        /// <summary>Runs the click listener and the Click handlers; true when there was one.</summary>
        public virtual bool PerformClick()
        {
            // Runs both the listener and the Click handlers. In Mono.Android the Click event is
            // carried by the one click listener, so SetOnClickListener and Click replace each
            // other.
            var handled = _ClickListener != null || Click != null;
            _ClickListener?.OnClick(this);
            Click?.Invoke(this, EventArgs.Empty);
            return handled;
        }

        public virtual bool PerformLongClick()
        {
            var handled = _LongClickListener?.OnLongClick(this) == true;
            if (!handled && LongClick != null)
            {
                var args = new LongClickEventArgs(true);
                LongClick(this, args);
                handled = args.Handled;
            }
            return handled;
        }

        public View FindViewById(int id) => id == NoId ? null : FindViewTraversal(id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        internal virtual View FindViewTraversal(int id) => id == Id ? this : null;

        internal void FinishInflate() => OnFinishInflate();

        protected virtual void OnFinishInflate()
        {
        }

        /// <summary>Draws the view on the canvas (its OnDraw).</summary>
        public void Draw(Canvas canvas)
        {
            // Only OnDraw runs: no background and, for a ViewGroup, no children, unlike Android's
            // Draw.
            OnDraw(canvas);
        }

        protected virtual void OnDraw(Canvas canvas)
        {
        }
    }

    public class ViewGroup : View, IViewParent
    {
        private readonly List<View> _Children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int FillParent = -1;
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public LayoutParams(LayoutParams source) : this(source.Width, source.Height)
            {
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            /// <summary>
            /// A MarginLayoutParams source binds to this constructor, so its margins are not
            /// copied. Android's MarginLayoutParams(MarginLayoutParams) copies them.
            /// </summary>
            public MarginLayoutParams(LayoutParams source) : base(source)
            {
            }

            public int LeftMargin { get; set; }

            public int TopMargin { get; set; }

            public int RightMargin { get; set; }

            public int BottomMargin { get; set; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }

        public int ChildCount
        {
            get
            {
                lock (_Children)
                {
                    return _Children.Count;
                }
            }
        }

        public View GetChildAt(int index)
        {
            lock (_Children)
            {
                return index >= 0 && index < _Children.Count ? _Children[index] : null;
            }
        }

        public int IndexOfChild(View child)
        {
            lock (_Children)
            {
                return _Children.IndexOf(child);
            }
        }

        public virtual void AddView(View child) => AddView(child, -1, child.LayoutParameters);

        public virtual void AddView(View child, int index) => AddView(child, index, child.LayoutParameters);

        public virtual void AddView(View child, LayoutParams @params) => AddView(child, -1, @params);

        public virtual void AddView(View child, int width, int height) => AddView(child, -1, new LayoutParams(width, height));

        public virtual void AddView(View child, int index, LayoutParams @params)
        {
            if (child.Parent != null)
            {
                throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            }
            child.LayoutParameters = @params ?? GenerateDefaultLayoutParams();
            lock (_Children)
            {
                // An index past the end appends the child, where Android throws
                // IndexOutOfBoundsException.
                _Children.Insert(index < 0 || index > _Children.Count ? _Children.Count : index, child);
            }
            child.Parent = this;
        }

        public virtual void RemoveView(View view)
        {
            lock (_Children)
            {
                if (!_Children.Remove(view))
                {
                    return;
                }
            }
            view.Parent = null;
        }

        public void RemoveViewAt(int index) => RemoveView(GetChildAt(index));

        public virtual void RemoveAllViews()
        {
            View[] children;
            lock (_Children)
            {
                children = _Children.ToArray();
                _Children.Clear();
            }
            foreach (var child in children)
            {
                child.Parent = null;
            }
        }

        protected virtual LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

        /// <summary>Stand-in: the layout parameters a child of this layout gets from its layout_width/layout_height.</summary>
        public virtual LayoutParams GenerateLayoutParams(int width, int height) => new LayoutParams(width, height);

        internal override View FindViewTraversal(int id)
        {
            if (id == Id)
            {
                return this;
            }
            lock (_Children)
            {
                foreach (var child in _Children)
                {
                    var found = child.FindViewTraversal(id);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        ImeNull = 0,
        None = 1,
        Go = 2,
        Search = 3,
        Send = 4,
        Next = 5,
        Done = 6,
        Previous = 7
    }

    [Flags]
    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1,
        NotAlways = 2
    }

    public class InputMethodManager : Java.Lang.Object
    {
        /// <summary>Stand-in: the soft keyboard is up.</summary>
        public bool IsKeyboardShown { get; private set; }

        /// <summary>
        /// Ignores the token and the flags, so ImplicitOnly still hides the keyboard. Android acts
        /// only for the focused window's token, and with ImplicitOnly it leaves an explicitly shown
        /// keyboard up.
        /// </summary>
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
        {
            var was = IsKeyboardShown;
            IsKeyboardShown = false;
            return was;
        }
    }
}
