/*
 * Runs a state machine for one location's image view. It covers a main screen fetched from the
 * service locator under the location's ID, and sub screens fetched under "{ID}_{form}"; each is
 * loaded, then connected to live data updates. Opening loads the main screen, sets read-only mode
 * from the user's role, and starts updates through DoLogin on success. It also registers messenger
 * handlers that Closing removes, so the two calls come in pairs. A LoadingState change re-raises
 * the derived flags and, for some states, fires Loading or Error or shows a status message. The
 * Updates map keeps each screen's active start request, so a later stop request can carry its ID.
 */
using App.Extensions;
using DataModel.Control;
using DataModel.Data;
using DataModel.Model;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CommonServiceLocator;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelreRex.Messaging;
using SelreRex.ViewModel;
using static DataModel.Data.YPImageErrorResponseMessage;

namespace App.ViewModel
{
    public class LocationImageViewModel : BaseSectionViewModel
    {
        public override bool HasHeader { get => false; }

        /// <summary>
        /// States are split by screen: the Main values track the location's main screen and the Sub
        /// values a form opened on top of it. Idle is only the value held before anything happens,
        /// while IdlingMain marks a main screen that must be loaded again through Opening.
        /// </summary>
        public enum LoadingStateType
        {
            Idle,
            IdlingMain,
            LoadingMain,
            ShowingMain,
            ConnectingMain,
            ConnectedMain,
            Cancelling,
            ErrorLoadingMain,
            ErrorConnectingMain,
            LoadingSub,
            ShowingSub,
            ConnectingSub,
            ConnectedSub,
            ErrorLoadingSub,
            ErrorConnectingSub
        }

        /// <summary>
        /// Tracks the start-updates request currently held for one screen, together with the
        /// cancellation source behind its token. Active just means a request is held, and RequestID
        /// is Guid.Empty when none is.
        /// </summary>
        public class ScreenUpdate
        {
            public Guid RequestID { get { if (!Active) return Guid.Empty; else return Request.RequestID; } }
            public bool Active { get { return (Request != null); } }
            public System.Threading.CancellationTokenSource Cancellation { get; private set; }
            public ServiceRequestProcessStartDataUpdates Request { get; private set; }

            /// <summary>
            /// Hands back the held request's ID and drops the request, so the entry turns inactive
            /// and a second stop finds nothing to send.
            /// </summary>
            internal Guid PopRequest()
            {
                Guid result = RequestID;
                Request = null;
                return result;
            }

            internal void SetRequest(ServiceRequestProcessStartDataUpdates serviceRequestProcessStartDataUpdates)
            {
                Request = serviceRequestProcessStartDataUpdates;
            }

            internal ServiceRequestProcessStartDataUpdates PeekRequest()
            {
                return Request;
            }

            /// <summary>
            /// Each call creates a new source and replaces the stored one, so Cancel only reaches
            /// the token from the latest start.
            /// </summary>
            internal System.Threading.CancellationToken GetToken()
            {
                Cancellation = new System.Threading.CancellationTokenSource();
                return Cancellation.Token;
            }

            /// <summary>
            /// Cancels the token but keeps the request, so the entry stays Active afterwards.
            /// </summary>
            internal void Cancel()
            {
                if (Cancellation != null)
                    Cancellation.Cancel();
            }
        }

        private LoadingStateType _LoadingState;
        public LoadingStateType LoadingState
        {
            get { return _LoadingState; }
            set
            {
                // Set returns true only for a real change, so assigning the current state raises
                // no notifications and fires no events.
                if (Set(ref _LoadingState, value))
                {
                    RaisePropertyChanged(nameof(CanLogin));
                    RaisePropertyChanged(nameof(CanLogout));
                    RaisePropertyChanged(nameof(LoggedIn));
                    RaisePropertyChanged(nameof(OnlineState));
                    RaisePropertyChanged(nameof(HasError));
                    RaisePropertyChanged(nameof(ShowingSubScreen));
                    // ShowingSubScreen excludes ErrorLoadingSub and ErrorConnectingSub, so
                    // entering those states or any main state drops CurrentForm and the whole form
                    // history.
                    if (!ShowingSubScreen)
                    {
                        CurrentForm = string.Empty;
                        BackStack.Clear();
                    }
                    // Connected states show a status message, transitional states raise Loading
                    // and error states raise Error; Idle and the other listed states do nothing
                    // here.
                    switch (LoadingState)
                    {
                        default:
                            break;
                        case LoadingStateType.IdlingMain:
                        case LoadingStateType.ShowingMain:
                        case LoadingStateType.ConnectingMain:
                        case LoadingStateType.ShowingSub:
                            break;
                        case LoadingStateType.ConnectedMain:
                        case LoadingStateType.ConnectedSub:
                            Status.ShowMessage("LocationImage_Connected");
                            break;
                        case LoadingStateType.LoadingMain:
                        case LoadingStateType.Cancelling:
                        case LoadingStateType.LoadingSub:
                        case LoadingStateType.ConnectingSub:
                            OnLoading(EventArgs.Empty);
                            break;
                        case LoadingStateType.ErrorLoadingMain:
                        case LoadingStateType.ErrorConnectingMain:
                        case LoadingStateType.ErrorLoadingSub:
                        case LoadingStateType.ErrorConnectingSub:
                            OnError(EventArgs.Empty);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Reads through MainScreen, which is null until Location is set.
        /// </summary>
        public YPImageStatusType OnlineState
        {
            get
            {
                return MainScreen.OnlineState;
            }
        }

        /// <summary>
        /// Not cached: each read asks the locator again under Location.ID. StopUpdateAsync and
        /// CancelUpdate compare screens to it by reference, so those checks only match if the
        /// locator returns the same instance for the key.
        /// </summary>
        public YPScreenViewModel MainScreen
        {
            get
            {
                if (Location != null)
                {
                    return ServiceLocator.Current.GetInstance<YPScreenViewModel>(Location.ID.ToString());
                }
                return null;
            }
        }

        private YPScreenViewModel _SubScreen;
        public YPScreenViewModel SubScreen
        {
            get { return _SubScreen; }
            set { Set(ref _SubScreen, value); }
        }

        private Location _Location;
        public Location Location
        {
            get { return _Location; }
            set
            {
                // MainScreen is derived from Location, so its change is announced along with it.
                if (Set(ref _Location, value))
                {
                    RaisePropertyChanged(nameof(MainScreen));
                }
            }
        }

        /// <summary>
        /// DoLogin and DoLogout do not consult these flags; they check LoadingState themselves.
        /// </summary>
        public bool CanLogin
        {
            get
            {
                return ((LoadingState == LoadingStateType.IdlingMain) ||
                    (LoadingState == LoadingStateType.ShowingMain) ||
                    (LoadingState == LoadingStateType.ErrorConnectingMain) ||
                    (LoadingState == LoadingStateType.ErrorConnectingSub));
            }
        }

        public bool CanLogout
        {
            get
            {
                return ((LoadingState == LoadingStateType.ConnectedMain) ||
                    (LoadingState == LoadingStateType.ConnectingMain) ||
                    (LoadingState == LoadingStateType.ConnectedSub) ||
                    (LoadingState == LoadingStateType.ConnectingSub));
            }
        }

        /// <summary>
        /// Unlike CanLogout, LoadingSub also counts as logged in here.
        /// </summary>
        public bool LoggedIn
        {
            get
            {
                return ((LoadingState == LoadingStateType.ConnectingMain) ||
                    (LoadingState == LoadingStateType.ConnectedMain) ||
                    (LoadingState == LoadingStateType.ConnectingSub) ||
                    (LoadingState == LoadingStateType.ConnectedSub) ||
                    (LoadingState == LoadingStateType.LoadingSub));
            }
        }

        public bool HasError
        {
            get
            {
                return ((LoadingState == LoadingStateType.ErrorConnectingMain) ||
                    (LoadingState == LoadingStateType.ErrorConnectingSub) ||
                    (LoadingState == LoadingStateType.ErrorLoadingMain) ||
                    (LoadingState == LoadingStateType.ErrorLoadingSub));
            }
        }

        public bool ShowingSubScreen
        {
            get
            {
                return ((LoadingState == LoadingStateType.LoadingSub) ||
                        (LoadingState == LoadingStateType.ConnectingSub) ||
                        (LoadingState == LoadingStateType.ShowingSub) ||
                        (LoadingState == LoadingStateType.ConnectedSub));
            }
        }

        /// <summary>
        /// Covers main-screen states only.
        /// </summary>
        public bool IsConnecting
        {
            get
            {
                return ((LoadingState == LoadingStateType.LoadingMain) ||
                        (LoadingState == LoadingStateType.ConnectingMain));
            }
        }

        public RelayCommand LoginCommand { get; set; }
        public RelayCommand LogoutCommand { get; set; }

        /// <summary>
        /// Set in Opening from the user's role and applied to the main screen and to every sub
        /// screen OpenSubScreen opens.
        /// </summary>
        private bool IsReadOnly { get; set; }

        private DataLibrary.DataContext.IDataService DataContext;
        private SelreRex.Messaging.MessageRouter Router;
        private App.Services.IStatusBarService Status;

        /// <summary>
        /// Name of the form shown as sub screen; it is empty while the main screen is shown,
        /// because the LoadingState setter resets it outside the sub states.
        /// </summary>
        private string CurrentForm = string.Empty;

        /// <summary>
        /// Forms to return to, newest on top; OpenSubScreen never pushes a name already in it.
        /// </summary>
        Stack<string> BackStack;

        /// <summary>
        /// Keyed by screen instance; an entry is created on a screen's first start with a non-empty
        /// address list and then reused for later starts.
        /// </summary>
        private Dictionary<YPScreenViewModel, ScreenUpdate> Updates { get; set; }

        /// <summary>
        /// Because Idle is the enum's first value and thus the field's default, the LoadingState
        /// assignment below changes nothing and raises no events.
        /// </summary>
        public LocationImageViewModel(DataLibrary.DataContext.IDataService dataContext, SelreRex.Messaging.MessageRouter router, App.Services.IStatusBarService status)
        {
            this.Status = status;
            this.DataContext = dataContext;
            Router = router;
            BackStack = new Stack<string>();
            Updates = new Dictionary<YPScreenViewModel, ScreenUpdate>();
            LoadingState = LoadingStateType.Idle;
            // The commands are built without a can-execute delegate, so they can be invoked in any
            // state and the methods ignore the states they do not handle.
            LoginCommand = new RelayCommand(DoLogin);
            LogoutCommand = new RelayCommand(DoLogout);
        }

        /// <summary>
        /// Only ConnectedMain and ConnectedSub send a reset, to whichever screen is connected; in
        /// any other state the loading indicator is just shown and hidden. The request times out
        /// after DefaultCancelAfterSpan.
        /// </summary>
        private async void OnSendResetMessage(SendResetMessage obj)
        {
            Status.ShowLoading();

            var cts = new System.Threading.CancellationTokenSource(App.DataContext.AppData.DefaultCancelAfterSpan);

            switch (LoadingState)
            {
                case LoadingStateType.ConnectedMain:
                    await MainScreen.RequestResetAsync(new ServiceRequestProcessReset(Location.ID, obj.ResetComponent.ComponentID, obj.ResetComponent.Address), cts.Token);
                    break;
                case LoadingStateType.ConnectedSub:
                    await SubScreen.RequestResetAsync(new ServiceRequestProcessReset(Location.ID, obj.ResetComponent.ComponentID, obj.ResetComponent.Address), cts.Token);
                    break;
            }
            Status.HideLoading();
        }

        /// <summary>
        /// Sends only the connected screen's changed values, with the same state filter and timeout
        /// as the reset handler.
        /// </summary>
        private async void OnSendDataMessage(SendDataMessage obj)
        {
            Status.ShowLoading();

            var cts = new System.Threading.CancellationTokenSource(App.DataContext.AppData.DefaultCancelAfterSpan);
            switch (LoadingState)
            {
                case LoadingStateType.ConnectedMain:
                    await MainScreen.RequestSetDataAsync(new ServiceRequestProcessSetData(Location.ID, MainScreen.GetChangedData()), cts.Token);
                    break;
                case LoadingStateType.ConnectedSub:
                    await SubScreen.RequestSetDataAsync(new ServiceRequestProcessSetData(Location.ID, SubScreen.GetChangedData()), cts.Token);
                    break;
            }
            Status.HideLoading();

        }

        /// <summary>
        /// Each branch sets the state before any await, so code running while the stop requests are
        /// in flight already sees the new state.
        /// </summary>
        private async void DoLogout()
        {
            switch (LoadingState)
            {
                // A start is still pending, so its token is cancelled instead of sending a stop.
                // When that start completes successfully, DoLogin finds Cancelling after its await
                // and leaves the state alone.
                case LoadingStateType.ConnectingMain:
                    LoadingState = LoadingStateType.Cancelling;
                    CancelUpdate(MainScreen);
                    break;
                case LoadingStateType.ConnectedMain:
                    LoadingState = LoadingStateType.ShowingMain;
                    await StopUpdateAsync(MainScreen, true);
                    break;
                case LoadingStateType.ConnectingSub:
                    LoadingState = LoadingStateType.Cancelling;
                    CancelUpdate(SubScreen);
                    await StopUpdateAsync(MainScreen, true);
                    break;
                // Falls back to ShowingMain and stops both screens, which also resets the main
                // display.
                case LoadingStateType.ConnectedSub:
                    LoadingState = LoadingStateType.ShowingMain;
                    await StopUpdateAsync(MainScreen, true);
                    await StopUpdateAsync(SubScreen, true);
                    break;

                default:
                    break;
            }

        }

        /// <summary>
        /// From IdlingMain it goes through Opening, which sets LoadingMain and, on a successful
        /// load, calls back into DoLogin, landing in the second branch.
        /// </summary>
        private async void DoLogin()
        {
            switch (LoadingState)
            {
                case LoadingStateType.IdlingMain:
                    Opening();
                    break;
                case LoadingStateType.LoadingMain:
                case LoadingStateType.ShowingMain:
                case LoadingStateType.ErrorConnectingMain:
                    LoadingState = LoadingStateType.ConnectingMain;
                    if (await StartUpdateAsync(MainScreen))
                    {
                        // The await lets DoLogout or OnOnlineStateChanged change the state
                        // meanwhile; this check keeps their state from being overwritten with
                        // ConnectedMain.
                        if (LoadingState == LoadingStateType.ConnectingMain)
                        {
                            LoadingState = LoadingStateType.ConnectedMain;
                            OnMainScreenLoaded(EventArgs.Empty);
                        }
                    }
                    else LoadingState = LoadingStateType.ErrorConnectingMain;
                    break;
                case LoadingStateType.LoadingSub:
                case LoadingStateType.ShowingSub:
                case LoadingStateType.ErrorConnectingSub:
                    LoadingState = LoadingStateType.ConnectingSub;
                    if (await StartUpdateAsync(SubScreen))
                    {
                        // Same guard for the sub screen.
                        if (LoadingState == LoadingStateType.ConnectingSub)
                        {
                            LoadingState = LoadingStateType.ConnectedSub;
                            OnSubScreenLoaded(EventArgs.Empty);
                        }
                    }
                    else LoadingState = LoadingStateType.ErrorConnectingSub;

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Example: on the main screen CurrentForm is empty, so opening A pushes nothing. Opening B
        /// from A pushes A. Closing B by user pops A and reopens it with goingBack true, so nothing
        /// is pushed again.
        /// </summary>
        private async void OpenSubScreen(string form, bool goingBack = false)
        {
            if (!string.IsNullOrWhiteSpace(CurrentForm) && !goingBack && !BackStack.Contains(CurrentForm))
            {
                BackStack.Push(CurrentForm);
            }
            CurrentForm = form;
            if (SubScreen != null)
            {
                // Unhooks the previous sub screen before it is replaced, so its online-state
                // changes stop reaching this view model.
                SubScreen.OnOnlineStateChanged -= OnOnlineStateChanged;
            }
            // SubScreen is cleared before LoadingSub is set, so listeners see no sub screen during
            // the load.
            SubScreen = null;
            LoadingState = LoadingStateType.LoadingSub;
            SubScreen = ServiceLocator.Current.GetInstance<YPScreenViewModel>($"{Location.ID}_{form}");
            var cts = new System.Threading.CancellationTokenSource(App.DataContext.AppData.DefaultCancelAfterSpan);
            // A screen already loaded skips the server request; on success DoLogin, not awaited,
            // starts its updates.
            if (SubScreen.IsLoaded || await SubScreen.LoadScreenAsync(new ServiceRequestProcessScreen(Location.ID, form), cts.Token))
            {
                SubScreen.PrepareBeingShowed();
                DoLogin();
            }
            else LoadingState = LoadingStateType.ErrorLoadingSub;
            // Read-only mode and the online handler are applied even when the load failed.
            SubScreen.SetReadOnly(IsReadOnly);
            SubScreen.OnOnlineStateChanged += OnOnlineStateChanged;
        }

        /// <summary>
        /// Acts only from a connected state. The current screen's updates are stopped, clearing the
        /// main display when it is the main screen; after a fixed 100 ms pause the form is opened.
        /// </summary>
        private async void OnShowSubScreenMessage(ShowFormMessage obj)
        {
            switch (LoadingState)
            {
                case LoadingStateType.ConnectedMain:
                    await StopUpdateAsync(MainScreen, true);
                    await Task.Delay(100);
                    OpenSubScreen(obj.FormName);
                    break;
                case LoadingStateType.ConnectedSub:
                    await StopUpdateAsync(SubScreen, true);
                    await Task.Delay(100);
                    OpenSubScreen(obj.FormName);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The history is popped before the form name is checked, so a message naming another form
        /// still drops the top entry. An empty FormName closes whatever is shown; otherwise names
        /// are compared case-insensitively.
        /// </summary>
        private void OnCloseSubScreenMessage(CloseFormMessage obj)
        {
            OnLoading(EventArgs.Empty);
            var back = (BackStack.Count > 0) ? BackStack.Pop() : string.Empty;
            if (string.IsNullOrWhiteSpace(obj.FormName) || CurrentForm.ToLower().Equals(obj.FormName.ToLower()))
            {

                // Going back needs both a stored form and a close requested by the user; otherwise
                // the view returns to the main screen.
                var goingBack = !string.IsNullOrWhiteSpace(back) && obj.ByUser;

                if (ShowingSubScreen)
                {
                    // Jumps straight to ConnectedMain, which leaves the sub states and so clears
                    // CurrentForm and the history; the main screen's start is fired without
                    // awaiting its result.
                    if (!goingBack)
                    {
                        LoadingState = LoadingStateType.ConnectedMain;
                        OnMainScreenLoaded(EventArgs.Empty);
                        StartUpdateAsync(MainScreen);
                    }
                    StopUpdate(SubScreen);
                }
                else
                {
                    // With no sub screen showing, closing a form means leaving this view through a
                    // GoBackMessage.
                    Messenger.Default.Send(new App.Messages.GoBackMessage());
                }
                if (goingBack)
                {
                    OpenSubScreen(back, true);
                }
            }
        }

        /// <summary>
        /// Restarts the connected screen's updates with a fresh request. Clear is false, so the
        /// main screen keeps its values between stop and start.
        /// </summary>
        private async void OnRequestRefresMessage(RequestRefreshMessage obj)
        {
            switch (LoadingState)
            {
                case LoadingStateType.ConnectedMain:
                    await StopUpdateAsync(MainScreen, false);
                    await StartUpdateAsync(MainScreen);
                    break;
                case LoadingStateType.ConnectedSub:
                    await StopUpdateAsync(SubScreen, false);
                    await StartUpdateAsync(SubScreen);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Requires Location to be set. Users without the ChangeSetPoint role get read-only
        /// screens, and the main load uses the longer HeavyCancelAfterSpan timeout. The messenger
        /// handlers are registered on every call, whether or not the load succeeded.
        /// </summary>
        public async void Opening()
        {
            var user = await DataContext.GetUserIdentity(false);
            IsReadOnly = !user.IsInRole(UserRoles.ChangeSetPoint);
            LoadingState = LoadingStateType.LoadingMain;
            var cts = new System.Threading.CancellationTokenSource(App.DataContext.AppData.HeavyCancelAfterSpan);
            if (MainScreen.IsLoaded || await MainScreen.LoadScreenAsync(new ServiceRequestProcessScreen(Location.ID), cts.Token))
            {
                DoLogin();
            }
            else LoadingState = LoadingStateType.ErrorLoadingMain;
            MainScreen.SetReadOnly(IsReadOnly);
            MainScreen.OnOnlineStateChanged += OnOnlineStateChanged;
            Messenger.Default.Register<SendDataMessage>(this, OnSendDataMessage);
            Messenger.Default.Register<SendResetMessage>(this, OnSendResetMessage);
            Messenger.Default.Register<ShowFormMessage>(this, OnShowSubScreenMessage);
            Messenger.Default.Register<CloseFormMessage>(this, OnCloseSubScreenMessage);
            Messenger.Default.Register<RequestRefreshMessage>(this, OnRequestRefresMessage);
        }

        /// <summary>
        /// DoLogout is not awaited, but it sets its state before its first await. From
        /// ConnectedMain or ConnectedSub the state is therefore already ShowingMain below and turns
        /// into IdlingMain, so the next login goes through Opening again.
        /// </summary>
        public void Closing()
        {
            DoLogout();
            if (MainScreen != null)
            {
                MainScreen.OnOnlineStateChanged -= OnOnlineStateChanged;
            }
            if (SubScreen != null)
            {
                SubScreen.OnOnlineStateChanged -= OnOnlineStateChanged;
            }
            SubScreen = null;
            if (LoadingState == LoadingStateType.ShowingMain)
            {
                LoadingState = LoadingStateType.IdlingMain;
            }
            Messenger.Default.Unregister<SendDataMessage>(this);
            Messenger.Default.Unregister<SendResetMessage>(this);
            Messenger.Default.Unregister<ShowFormMessage>(this);
            Messenger.Default.Unregister<CloseFormMessage>(this);
            Messenger.Default.Unregister<RequestRefreshMessage>(this);
        }

        /// <summary>
        /// Only going offline matters. Any loading, connecting, connected or sub error state then
        /// collapses into ErrorConnectingMain, which also drops the sub-screen history, and the
        /// main screen falls back to its defaults. Idle, IdlingMain, ShowingMain, ShowingSub,
        /// Cancelling and ErrorConnectingMain are left alone.
        /// </summary>
        private void OnOnlineStateChanged(YPScreenViewModel sender, YPImageStatusType state)
        {
            if (sender.Online)
                return;
            switch (LoadingState)
            {
                case LoadingStateType.LoadingMain:
                case LoadingStateType.ConnectingMain:
                case LoadingStateType.ConnectedMain:
                case LoadingStateType.ErrorLoadingMain:
                case LoadingStateType.LoadingSub:
                case LoadingStateType.ConnectingSub:
                case LoadingStateType.ConnectedSub:
                case LoadingStateType.ErrorLoadingSub:
                case LoadingStateType.ErrorConnectingSub:
                    LoadingState = LoadingStateType.ErrorConnectingMain;
                    ClearMainScreen();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// MainScreen is null while no Location is set.
        /// </summary>
        private void ClearMainScreen()
        {
            if (MainScreen != null)
                MainScreen.ShowDefaults();
        }

        public event EventHandler SubScreenLoaded;
        public event EventHandler MainScreenLoaded;
        public event EventHandler Loading;
        public event EventHandler Error;
        protected virtual void OnSubScreenLoaded(EventArgs e)
        {
            SubScreenLoaded?.Invoke(this, e);
        }

        protected virtual void OnMainScreenLoaded(EventArgs e)
        {
            MainScreenLoaded?.Invoke(this, e);
        }

        protected virtual void OnLoading(EventArgs e)
        {
            Loading?.Invoke(this, e);
        }

        protected virtual void OnError(EventArgs e)
        {
            Error?.Invoke(this, e);
        }

        /// <summary>
        /// Fire-and-forget wrapper that stops with clear left at true, so the main display is reset
        /// when screen is the main screen.
        /// </summary>
        public async void StopUpdate(YPScreenViewModel screen)
        {
            await StopUpdateAsync(screen);
        }

        /// <summary>
        /// Fire-and-forget wrapper whose success result is discarded.
        /// </summary>
        public async void StartUpdate(YPScreenViewModel screen)
        {
            await StartUpdateAsync(screen);
        }

        /// <summary>
        /// A null screen yields a completed false, and a screen without an active request a
        /// completed true, so repeated stops are no-ops. Otherwise the held request is popped,
        /// making the entry inactive, and its ID goes into a stop request that times out after
        /// DefaultCancelAfterSpan.
        /// </summary>
        private Task StopUpdateAsync(YPScreenViewModel screen, bool clear = true)
        {
            if (screen == MainScreen && clear)
            {
                ClearMainScreen();
            }
            if (screen != null)
            {
                if (Updates.ContainsKey(screen) && Updates[screen] != null && Updates[screen].Active)
                {
                    var cts = new System.Threading.CancellationTokenSource();
                    cts.CancelAfter(App.DataContext.AppData.DefaultCancelAfterSpan);
                    return screen.StopUpdateAsync(new ServiceRequestProcessStopDataUpdates(Location.ID, Updates[screen].PopRequest()), cts.Token);
                }
                else
                {
                    return Task.FromResult(true);
                }
            }
            else return Task.FromResult(false);
        }

        /// <summary>
        /// An empty address list counts as success and creates no request, so a later stop has
        /// nothing to send. Otherwise a new request with the location ID, screen ID and address
        /// list replaces any held one and runs on a token from a fresh cancellation source. A null
        /// screen yields false.
        /// </summary>
        private Task<bool> StartUpdateAsync(YPScreenViewModel screen)
        {
            if (screen != null)
            {
                var list = screen.GetAddressList();
                if (list.Count > 0)
                {
                    if (!Updates.ContainsKey(screen)) Updates[screen] = new ScreenUpdate();
                    Updates[screen].SetRequest(new ServiceRequestProcessStartDataUpdates(Location.ID, screen.ID, list));
                    return screen.StartUpdateAsync(Updates[screen].PeekRequest(), Updates[screen].GetToken());
                }
                else return Task.FromResult(true);
            }
            else return Task.FromResult(false);
        }


        /// <summary>
        /// Used while a start is still pending: it cancels that start's token and, for the main
        /// screen, resets the display. No stop request is sent, and the request stays held.
        /// </summary>
        private void CancelUpdate(YPScreenViewModel screen)
        {
            if (screen == MainScreen)
            {
                ClearMainScreen();
            }
            if (screen != null)
            {
                if (Updates[screen] != null && Updates[screen].Active)
                {
                    Updates[screen].Cancel();
                }
            }
        }
    }

}
