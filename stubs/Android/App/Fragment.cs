// Stand-in for Mono.Android's Android.App fragments: Fragment, DialogFragment, FragmentManager (with its back stack) and
// FragmentTransaction. A fragment follows its activity's state; commits run on the UI thread's queue, as on Android.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public enum PopBackStackFlags
    {
        None = 0,
        Inclusive = 1
    }

    public class Fragment : Java.Lang.Object
    {
        internal enum State
        {
            Initial,
            Created,
            ViewCreated,
            Started,
            Resumed
        }

        internal State LifeState { get; private set; }

        internal ViewGroup ContainerView { get; set; }

        public Activity Activity { get; private set; }

        public Context Context => Activity;

        public FragmentManager FragmentManager { get; internal set; }

        public View View { get; private set; }

        public string Tag { get; internal set; }

        public int Id { get; internal set; }

        public Bundle Arguments { get; set; }

        public bool HasOptionsMenu { get; private set; }

        public bool IsAdded => FragmentManager != null && Activity != null;

        public bool IsDetached { get; internal set; }

        public bool IsResumed => LifeState == State.Resumed;

        /// <summary>
        /// Throws InvalidOperationException when there is no activity, where Android throws
        /// IllegalStateException with the same message.
        /// </summary>
        public Resources Resources => (Activity ?? throw new InvalidOperationException("Fragment " + GetType().Name + " not attached to Activity")).Resources;

        public LayoutInflater LayoutInflater => new LayoutInflater(Activity);

        public string GetString(int resId) => Resources.GetString(resId);

        public void SetHasOptionsMenu(bool hasMenu) => HasOptionsMenu = hasMenu;

        public void StartActivity(Intent intent) => Activity.StartActivity(intent);

        public void StartActivity(Type type) => Activity.StartActivity(type);

        public virtual void OnAttach(Context context) => OnAttach(context as Activity);

        public virtual void OnAttach(Activity activity)
        {
        }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        public virtual void OnViewCreated(View view, Bundle savedInstanceState)
        {
        }

        public virtual void OnActivityCreated(Bundle savedInstanceState)
        {
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnStop()
        {
        }

        public virtual void OnDestroyView()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void OnDetach()
        {
        }

        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        internal virtual View CreateView(LayoutInflater inflater)
        {
            // Passes Arguments as the savedInstanceState bundle, unlike Android, which passes the
            // saved state (null on first creation); MoveTo does the same for OnCreate,
            // OnViewCreated and OnActivityCreated.
            var view = OnCreateView(inflater, ContainerView, Arguments);
            if (view != null)
            {
                ContainerView?.AddView(view);
            }
            return view;
        }

        internal virtual void Started(bool started)
        {
        }

        internal virtual void ViewDestroyed()
        {
            if (View?.Parent is ViewGroup parent)
            {
                parent.RemoveView(View);
            }
        }

        /// <summary>Runs the lifecycle callbacks from the present state to target.</summary>
        internal void MoveTo(State target)
        {
            if (IsDetached && target > State.Created)
            {
                target = State.Created;
            }
            while (LifeState < target)
            {
                switch (LifeState)
                {
                    case State.Initial:
                        Activity = FragmentManager.Host;
                        LifeState = State.Created;
                        OnAttach(Activity);
                        OnCreate(Arguments);
                        break;
                    case State.Created:
                        LifeState = State.ViewCreated;
                        View = CreateView(new LayoutInflater(Activity));
                        if (View != null)
                        {
                            OnViewCreated(View, Arguments);
                        }
                        OnActivityCreated(Arguments);
                        break;
                    case State.ViewCreated:
                        LifeState = State.Started;
                        OnStart();
                        Started(true);
                        break;
                    case State.Started:
                        LifeState = State.Resumed;
                        OnResume();
                        break;
                }
            }
            while (LifeState > target)
            {
                switch (LifeState)
                {
                    case State.Resumed:
                        LifeState = State.Started;
                        OnPause();
                        break;
                    case State.Started:
                        LifeState = State.ViewCreated;
                        OnStop();
                        Started(false);
                        break;
                    case State.ViewCreated:
                        LifeState = State.Created;
                        OnDestroyView();
                        ViewDestroyed();
                        View = null;
                        break;
                    case State.Created:
                        LifeState = State.Initial;
                        OnDestroy();
                        OnDetach();
                        Activity = null;
                        break;
                }
            }
        }
    }

    public enum DialogFragmentStyle
    {
        Normal = 0,
        NoTitle = 1,
        NoFrame = 2,
        NoInput = 3
    }

    public class DialogFragment : Fragment
    {
        private int _BackStackId = -1;
        private bool _Dismissed;
        private bool _ViewDestroyed;

        public Dialog Dialog { get; private set; }

        public bool Cancelable { get; set; } = true;

        public bool ShowsDialog { get; set; } = true;

        public int Theme { get; private set; }

        /// <summary>
        /// Keeps only the theme and ignores style, unlike Android, where the style also changes the
        /// dialog's title, frame and input handling.
        /// </summary>
        public void SetStyle(DialogFragmentStyle style, int theme) => Theme = theme;

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity, Theme);

        public void Show(FragmentManager manager, string tag)
        {
            _Dismissed = false;
            manager.BeginTransaction().Add(this, tag).Commit();
        }

        public int Show(FragmentTransaction transaction, string tag)
        {
            _Dismissed = false;
            transaction.Add(this, tag);
            return _BackStackId = transaction.Commit();
        }

        public virtual void Dismiss()
        {
            if (_Dismissed)
            {
                return;
            }
            _Dismissed = true;
            Dialog?.Dismiss();
            if (_BackStackId >= 0)
            {
                FragmentManager?.PopBackStack(_BackStackId, PopBackStackFlags.Inclusive);
                _BackStackId = -1;
            }
            else
            {
                FragmentManager?.BeginTransaction().Remove(this).Commit();
            }
        }

        public void DismissAllowingStateLoss() => Dismiss();

        public virtual void OnDismiss(IDialogInterface dialog)
        {
            if (!_ViewDestroyed)
            {
                Dismiss();
            }
        }

        public virtual void OnCancel(IDialogInterface dialog)
        {
        }

        internal override View CreateView(LayoutInflater inflater)
        {
            if (!ShowsDialog)
            {
                return base.CreateView(inflater);
            }
            _ViewDestroyed = false;
            var dialog = OnCreateDialog(Arguments);
            Dialog = dialog;
            dialog.SetCancelable(Cancelable);
            dialog.CancelEvent += (s, e) => OnCancel(dialog);
            dialog.DismissEvent += (s, e) => OnDismiss(dialog);
            var view = OnCreateView(inflater, null, Arguments);
            if (view != null)
            {
                dialog.SetContentView(view);
            }
            return view;
        }

        internal override void Started(bool started)
        {
            if (started)
            {
                Dialog?.Show();
            }
            else
            {
                Dialog?.Hide();
            }
        }

        internal override void ViewDestroyed()
        {
            if (Dialog != null)
            {
                _ViewDestroyed = true;
                Dialog.Dismiss();
                Dialog = null;
            }
            else
            {
                base.ViewDestroyed();
            }
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        private readonly List<Fragment> _Active = new List<Fragment>();
        private readonly List<FragmentTransaction> _Pending = new List<FragmentTransaction>();
        private readonly List<FragmentTransaction> _BackStack = new List<FragmentTransaction>();
        private int _NextId;

        internal FragmentManager(Activity host)
        {
            Host = host;
        }

        internal Activity Host { get; }

        /// <summary>The fragments added (attached or not), in the order added.</summary>
        public IList<Fragment> Fragments => _Active.ToList();

        public int BackStackEntryCount => _BackStack.Count;

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        public Fragment FindFragmentByTag(string tag) => _Active.LastOrDefault(f => f.Tag == tag);

        public Fragment FindFragmentById(int id) => _Active.LastOrDefault(f => f.Id == id);

        public bool ExecutePendingTransactions()
        {
            var any = false;
            while (_Pending.Count > 0)
            {
                var transaction = _Pending[0];
                _Pending.RemoveAt(0);
                Execute(transaction);
                any = true;
            }
            return any;
        }

        public void PopBackStack() => Looper.MainLooper.Post(() => PopBackStackImmediate());

        /// <summary>
        /// Does not check id: Android throws IllegalArgumentException for a negative id, while here
        /// a negative id matches no entry and nothing is popped.
        /// </summary>
        public void PopBackStack(int id, PopBackStackFlags flags) => Looper.MainLooper.Post(() => Pop(t => t.Id == id, flags));

        public bool PopBackStackImmediate()
        {
            ExecutePendingTransactions();
            if (_BackStack.Count == 0)
            {
                return false;
            }
            var last = _BackStack[_BackStack.Count - 1];
            _BackStack.Remove(last);
            last.Revert();
            return true;
        }

        internal int NextId() => _NextId++;

        internal void Enqueue(FragmentTransaction transaction)
        {
            _Pending.Add(transaction);
            Looper.MainLooper.Post(() => ExecutePendingTransactions());
        }

        internal void Execute(FragmentTransaction transaction)
        {
            _Pending.Remove(transaction);
            transaction.Apply();
            if (transaction.Id >= 0)
            {
                _BackStack.Add(transaction);
            }
        }

        internal void Added(Fragment fragment)
        {
            // A fragment that is already in the list is passed over here, unlike Android, which
            // throws IllegalStateException ("Fragment already added").
            if (!_Active.Contains(fragment))
            {
                _Active.Add(fragment);
            }
            fragment.FragmentManager = this;
            fragment.MoveTo(HostState);
        }

        internal void Removed(Fragment fragment)
        {
            _Active.Remove(fragment);
            fragment.MoveTo(Fragment.State.Initial);
        }

        internal void Update(Fragment fragment) => fragment.MoveTo(HostState);

        internal void DispatchState()
        {
            foreach (var fragment in _Active.ToList())
            {
                fragment.MoveTo(HostState);
            }
        }

        internal void DispatchCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            foreach (var fragment in _Active.Where(f => f.HasOptionsMenu && !f.IsDetached).ToList())
            {
                fragment.OnCreateOptionsMenu(menu, inflater);
            }
        }

        internal bool DispatchOptionsItemSelected(IMenuItem item) =>
            _Active.Where(f => f.HasOptionsMenu && !f.IsDetached).ToList().Any(f => f.OnOptionsItemSelected(item));

        private Fragment.State HostState
        {
            get
            {
                switch (Host.LifeState)
                {
                    case Activity.State.Created:
                        return Fragment.State.ViewCreated;
                    case Activity.State.Started:
                        return Fragment.State.Started;
                    case Activity.State.Resumed:
                        return Fragment.State.Resumed;
                    default:
                        return Fragment.State.Initial;
                }
            }
        }

        private void Pop(Func<FragmentTransaction, bool> match, PopBackStackFlags flags)
        {
            ExecutePendingTransactions();
            var index = _BackStack.FindLastIndex(t => match(t));
            if (index < 0)
            {
                return;
            }
            if (!flags.HasFlag(PopBackStackFlags.Inclusive))
            {
                index++;
            }
            while (_BackStack.Count > index)
            {
                PopBackStackImmediate();
            }
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        private enum Command
        {
            Add,
            Remove,
            Replace,
            Attach,
            Detach
        }

        private sealed class Op
        {
            public Command Command;
            public Fragment Fragment;
            public int Container;
            public ViewGroup ContainerView;
            public string Tag;
            public List<Fragment> Replaced = new List<Fragment>();
        }

        private readonly FragmentManager _Manager;
        private readonly List<Op> _Ops = new List<Op>();
        private bool _AddToBackStack;
        private bool _Committed;

        internal FragmentTransaction(FragmentManager manager)
        {
            _Manager = manager;
        }

        internal int Id { get; private set; } = -1;

        public FragmentTransaction Add(int containerViewId, Fragment fragment) => Add(containerViewId, fragment, null);

        public FragmentTransaction Add(Fragment fragment, string tag) => Add(0, fragment, tag);

        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) => Do(Command.Add, fragment, containerViewId, tag);

        /// <summary>Stand-in: adds the fragment's view to the given container (what FragmentPagerAdapter does by id).</summary>
        public FragmentTransaction Add(ViewGroup container, Fragment fragment, string tag)
        {
            Do(Command.Add, fragment, container.Id, tag);
            _Ops[_Ops.Count - 1].ContainerView = container;
            return this;
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Replace(containerViewId, fragment, null);

        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag) => Do(Command.Replace, fragment, containerViewId, tag);

        public FragmentTransaction Remove(Fragment fragment) => Do(Command.Remove, fragment, 0, null);

        public FragmentTransaction Attach(Fragment fragment) => Do(Command.Attach, fragment, 0, null);

        public FragmentTransaction Detach(Fragment fragment) => Do(Command.Detach, fragment, 0, null);

        /// <summary>
        /// Discards the name, unlike Android, which stores it on the back-stack entry.
        /// </summary>
        public FragmentTransaction AddToBackStack(string name)
        {
            _AddToBackStack = true;
            return this;
        }

        /// <summary>Queues the transaction on the UI thread; returns its back-stack id, or -1.</summary>
        public int Commit()
        {
            if (_Committed)
            {
                // Throws InvalidOperationException, where Android throws IllegalStateException
                // with this message.
                throw new InvalidOperationException("commit already called");
            }
            _Committed = true;
            Id = _AddToBackStack ? _Manager.NextId() : -1;
            _Manager.Enqueue(this);
            return Id;
        }

        public int CommitAllowingStateLoss() => Commit();

        /// <summary>
        /// Makes none of Android's checks: Android throws IllegalStateException if AddToBackStack
        /// was called or the transaction was already committed. Here the transaction runs anyway.
        /// One marked with AddToBackStack is not put on the back stack unless an earlier Commit
        /// gave it an id.
        /// </summary>
        public void CommitNow()
        {
            _Committed = true;
            _Manager.Execute(this);
        }

        public void CommitNowAllowingStateLoss() => CommitNow();

        internal void Apply()
        {
            foreach (var op in _Ops)
            {
                Run(op, false);
            }
        }

        internal void Revert()
        {
            for (var i = _Ops.Count - 1; i >= 0; i--)
            {
                Run(_Ops[i], true);
            }
        }

        private FragmentTransaction Do(Command command, Fragment fragment, int container, string tag)
        {
            _Ops.Add(new Op { Command = command, Fragment = fragment, Container = container, Tag = tag });
            return this;
        }

        private void Run(Op op, bool revert)
        {
            var fragment = op.Fragment;
            switch (op.Command)
            {
                case Command.Add when !revert:
                case Command.Remove when revert:
                    Add(op);
                    break;
                case Command.Add:
                case Command.Remove:
                    _Manager.Removed(fragment);
                    break;
                case Command.Replace when !revert:
                    op.Replaced = _Manager.Fragments.Where(f => f.Id == op.Container && f != fragment).ToList();
                    foreach (var old in op.Replaced)
                    {
                        _Manager.Removed(old);
                    }
                    Add(op);
                    break;
                case Command.Replace:
                    _Manager.Removed(fragment);
                    foreach (var old in op.Replaced)
                    {
                        _Manager.Added(old);
                    }
                    break;
                case Command.Attach:
                case Command.Detach:
                    fragment.IsDetached = (op.Command == Command.Detach) != revert;
                    _Manager.Update(fragment);
                    break;
            }
        }

        private void Add(Op op)
        {
            var fragment = op.Fragment;
            fragment.Tag = op.Tag ?? fragment.Tag;
            fragment.Id = op.Container;
            fragment.ContainerView = op.ContainerView ?? (op.Container == 0 ? null
                : _Manager.Host.FindViewById(op.Container) as ViewGroup ?? throw new ArgumentException("No view found for id 0x" + op.Container.ToString("x") + " for fragment " + fragment.GetType().Name));
            _Manager.Added(fragment);
        }
    }
}
