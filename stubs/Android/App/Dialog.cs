// Stand-in for Mono.Android's dialogs: Dialog, AlertDialog (with its Builder). A shown dialog stays in
// Dialog.Showing until dismissed; an AlertDialog's items and buttons are real views (a ListView, Buttons) that close it when picked.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.Content
{
    public enum DialogButtonType
    {
        Positive = -1,
        Negative = -2,
        Neutral = -3
    }
}

namespace Android.App
{
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        private static readonly List<Dialog> _Showing = new List<Dialog>();
        private bool _Created;

        public Dialog(Context context)
        {
            Context = context;
        }

        /// <summary>
        /// Ignores themeResId, unlike Android, which applies that theme to the dialog.
        /// </summary>
        public Dialog(Context context, int themeResId) : this(context)
        {
        }

        public event EventHandler CancelEvent;

        public event EventHandler DismissEvent;

        /// <summary>Stand-in: the dialogs on the screen, the last one on top.</summary>
        public static IReadOnlyList<Dialog> Showing
        {
            get
            {
                lock (_Showing)
                {
                    return _Showing.ToArray();
                }
            }
        }

        public Context Context { get; }

        public bool IsShowing { get; private set; }

        public bool Cancelable { get; private set; } = true;

        /// <summary>Stand-in: the title set.</summary>
        public string Title { get; private set; }

        /// <summary>Stand-in: the content view set.</summary>
        public View ContentView { get; private set; }

        public LayoutInflater LayoutInflater => new LayoutInflater(Context);

        public void SetContentView(View view) => ContentView = view;

        public void SetContentView(int layoutResID) => ContentView = LayoutInflater.Inflate(layoutResID, null);

        public View FindViewById(int id) => ContentView?.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public virtual void SetTitle(string title) => Title = title;

        public void SetTitle(int titleId) => SetTitle(Context.GetString(titleId));

        public void SetCancelable(bool flag) => Cancelable = flag;

        public virtual void Show()
        {
            if (!_Created)
            {
                _Created = true;
                OnCreate(null);
            }
            lock (_Showing)
            {
                _Showing.Remove(this);
                _Showing.Add(this);
            }
            if (!IsShowing)
            {
                IsShowing = true;
                OnStart();
            }
        }

        /// <summary>Takes the dialog off the screen without dismissing it.</summary>
        public virtual void Hide()
        {
            lock (_Showing)
            {
                _Showing.Remove(this);
            }
        }

        public virtual void Dismiss()
        {
            Hide();
            if (IsShowing)
            {
                IsShowing = false;
                OnStop();
                DismissEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        public virtual void Cancel()
        {
            CancelEvent?.Invoke(this, EventArgs.Empty);
            Dismiss();
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnStop()
        {
        }
    }

    public class AlertDialog : Dialog
    {
        private readonly Builder _Builder;
        private readonly Dictionary<DialogButtonType, Button> _Buttons = new Dictionary<DialogButtonType, Button>();

        protected AlertDialog(Context context) : base(context)
        {
        }

        private AlertDialog(Builder builder) : base(builder.Context)
        {
            _Builder = builder;
            SetTitle(builder.Title);
            SetCancelable(builder.Cancelable);
            Message = builder.Message;
        }

        public string Message { get; private set; }

        public ListView ListView { get; private set; }

        public void SetMessage(string message)
        {
            Message = message;
            if (FindViewById<TextView>(Resource.Id.Message) is TextView text)
            {
                text.Text = message;
            }
        }

        public Button GetButton(int whichButton) => _Buttons.TryGetValue((DialogButtonType)whichButton, out var button) ? button : null;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            var layout = new LinearLayout(Context) { Orientation = Orientation.Vertical };
            if (Message != null || _Builder == null)
            {
                layout.AddView(new TextView(Context) { Id = Resource.Id.Message, Text = Message });
            }
            if (_Builder?.Items != null)
            {
                var builder = _Builder;
                ListView = new ListView(Context) { Id = Resource.Id.List, Adapter = new ArrayAdapter<string>(Context, Resource.Layout.SimpleListItem1, builder.Items) };
                ListView.ItemClick += (s, e) =>
                {
                    builder.ItemsHandler?.Invoke(this, new DialogClickEventArgs(e.Position));
                    Dismiss();
                };
                layout.AddView(ListView);
            }
            if (_Builder?.View != null)
            {
                layout.AddView(_Builder.View);
            }
            foreach (var pair in _Builder?.Buttons ?? new Dictionary<DialogButtonType, (string, EventHandler<DialogClickEventArgs>)>())
            {
                var button = new Button(Context) { Id = Resource.Id.Button1 - 1 - (int)pair.Key, Text = pair.Value.Item1 };
                var which = (int)pair.Key;
                var handler = pair.Value.Item2;
                button.Click += (s, e) =>
                {
                    handler?.Invoke(this, new DialogClickEventArgs(which));
                    Dismiss();
                };
                _Buttons[pair.Key] = button;
                layout.AddView(button);
            }
            SetContentView(layout);
        }

        public class Builder : Java.Lang.Object
        {
            public Builder(Context context)
            {
                Context = context;
            }

            /// <summary>
            /// Ignores themeResId, unlike Android, which themes the dialogs this builder creates.
            /// </summary>
            public Builder(Context context, int themeResId) : this(context)
            {
            }

            public Context Context { get; }

            internal string Title { get; private set; }

            internal string Message { get; private set; }

            internal string[] Items { get; private set; }

            internal EventHandler<DialogClickEventArgs> ItemsHandler { get; private set; }

            internal View View { get; private set; }

            internal bool Cancelable { get; private set; } = true;

            internal Dictionary<DialogButtonType, (string, EventHandler<DialogClickEventArgs>)> Buttons { get; } = new Dictionary<DialogButtonType, (string, EventHandler<DialogClickEventArgs>)>();

            public Builder SetTitle(string title) => With(() => Title = title);

            public Builder SetTitle(int titleId) => SetTitle(Context.GetString(titleId));

            public Builder SetMessage(string message) => With(() => Message = message);

            public Builder SetMessage(int messageId) => SetMessage(Context.GetString(messageId));

            public Builder SetView(View view) => With(() => View = view);

            public Builder SetCancelable(bool cancelable) => With(() => Cancelable = cancelable);

            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) => With(() =>
            {
                Items = items;
                ItemsHandler = handler;
            });

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => With(() => Buttons[DialogButtonType.Positive] = (text, handler));

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => With(() => Buttons[DialogButtonType.Negative] = (text, handler));

            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetPositiveButton(Context.GetString(textId), handler);

            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNegativeButton(Context.GetString(textId), handler);

            public AlertDialog Create() => new AlertDialog(this);

            public AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }

            private Builder With(Action set)
            {
                set();
                return this;
            }
        }
    }
}
