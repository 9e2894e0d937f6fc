/*
 * Drives an alarm list screen with two sorted groups: alarms in the triggered state shown as new
 * alarms, and a paged main list filtered by state and, optionally, by location. Pages for the main
 * list come from the data service in three cases: when the incremental collection asks for more,
 * when an item near the end first comes into view, or when a filter change resets the list.
 * Service update messages patch both groups on the UI thread. App resume rebuilds the groups, and
 * suspend empties the new group. The selected items set a derived selection state that enables
 * acknowledge and assign, and those commands send one state-change request per selected alarm in
 * parallel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using App.Messages;
using App.Services;
using DataLibrary.DataContext;
using DataModel.Data;
using DataModel.Model;
using DataModel.ViewModel;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using GalaSoft.MvvmLight.Views;
using CommonServiceLocator;
using App.Common;
using App.Common.Sorting;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace App.ViewModel
{
    public class AlarmListViewModel : BaseSectionViewModel
    {
        /// <summary>
        /// Any, Infront and Confirmed are aliases with the same values as All, Active and Solved,
        /// so they compare equal to them in the filter switches below.
        /// </summary>
        public enum AlarmListFilterType
        {
            All,
            Active,
            Solved,
            Any = All, Infront = Active, Confirmed = Solved
        }

        public override bool HasHeader
        {
            get { return true; }
        }

        public override string HeaderText
        {
            get { return ""; }
        }

        #region Data

        /// <summary>
        /// Two groups, new alarms first and then the main list, each wrapping the same collection
        /// instances exposed as NewAlarms and Alarms, so changes to either collection show through
        /// here.
        /// </summary>
        public List<AlarmGroup<ConcurrentObservableCollection<AlarmViewModel>>> Items { get; set; }

        public SortableObservableCollection<AlarmViewModel> NewAlarms { get; set; }

        /// <summary>
        /// Main list. It calls OnLoadMoreAlarmsEvent with a requested count when it needs another
        /// page, and the returned result describes what was loaded.
        /// </summary>
        public SortableIncrementalObservableCollection<AlarmViewModel> Alarms { get; set; }

        public bool ItemsAvailable
        {
            get { return !ItemsLoading && Alarms.Count > 0; }
        }

        /// <summary>
        /// Starts true, so LoadItems does nothing until the first LoadMoreAlarmsAsync finishes and
        /// sets it false. It also keeps ItemsAvailable false while a page is in flight.
        /// </summary>
        private bool _ItemsLoading = true;

        public bool ItemsLoading
        {
            get { return _ItemsLoading; }
            set
            {
                // Dependent properties are raised again only on a real change, since Set returns
                // false for an equal value.
                if (Set(ref _ItemsLoading, value))
                {
                    RaisePropertyChanged("ItemsAvailable");
                    RaisePropertyChanged("CanSelect");
                }
            }
        }

        #endregion

        #region SelectedItems binding

        public ObservableCollection<BaseViewModel> SelectedItems { get; set; }

        /// <summary>
        /// First selected entry as an alarm, or null when nothing is selected or the first entry is
        /// another view model type.
        /// </summary>
        public AlarmViewModel Selected
        {
            get { return SelectedItems.FirstOrDefault() as AlarmViewModel; }
        }

        public bool SelectionEnabled
        {
            get { return true; }
            set { }
        }

        #region Selection

        public enum SelectionState
        {
            NoItems,
            Mixed,
            AlarmItems_Active,
            AlarmItems_Solved,
            AlarmItems_Confirmed,
            AlarmItems_Mixed,
            Station
        }

        private SelectionState _SelectedItemsSelection = SelectionState.NoItems;
        
        /// <summary>
        /// Derived from the selected items' states in SelectedItems_CollectionChangedEvent. A
        /// change raises the command availability flags that read it.
        /// </summary>
        public SelectionState SelectedItemsSelection
        {
            get { return _SelectedItemsSelection; }
            set
            {
                if (Set(ref _SelectedItemsSelection, value))
                {
                    RaisePropertyChanged("CanAcknowledge");
                    RaisePropertyChanged("CanAssign");
                    RaisePropertyChanged("CanSelect");
                }
            }
        }

        /// <summary>
        /// True when at least one selected alarm is triggered and none is acknowledged or
        /// confirmed.
        /// </summary>
        public bool CanAcknowledge
        {
            get { return SelectedItemsSelection == SelectionState.AlarmItems_Active; }
        }

        /// <summary>
        /// True when at least one selected alarm is confirmed and none is triggered or
        /// acknowledged, which is the AlarmItems_Solved state.
        /// </summary>
        public bool CanAssign
        {
            get { return SelectedItemsSelection == SelectionState.AlarmItems_Solved; }
        }

        public bool CanSelect
        {
            get { return Items.Count > 0; }
        }

        #endregion

        public bool HasSelection
        {
            get { return SelectedItems.Count > 0; }
        }

        public bool CanAction
        {
            get { return SelectedItems.Count == 1; }
        }

        /// <summary>
        /// True only for a single selection whose alarm reports that its location can be opened.
        /// The CanAction check keeps the cast from running on an empty selection.
        /// </summary>
        public bool CanTap
        {
            get
            {
                if (!CanAction)
                    return false;

                return (SelectedItems.FirstOrDefault() as AlarmViewModel).IsLocationOpenable;
            }
        }

        public bool CanShowOnMap
        {
            get { return CanAction; }
        }

        public bool CanNavigateTo
        {
            get { return CanAction; }
        }

        #endregion

        public bool OptionsAvailable
        {
            get { return _OptionsAvailable; }
            set { Set(ref _OptionsAvailable, value); }
        }
        private bool _OptionsAvailable = true;


        private Location _LocationFilter;
        /// <summary>
        /// Setting a non-null location forces the state filter to Active through the backing field,
        /// so AlarmFilter raises no change and the list resets once rather than twice.
        /// OptionsAvailable is recomputed on every set, even when the value is unchanged, and it
        /// stays false while a location is set.
        /// </summary>
        public Location LocationFilter
        {
            get { return _LocationFilter; }
            set
            {
                if (Set(ref _LocationFilter, value))
                {
                    if (LocationFilter != null)
                        _AlarmFilter = AlarmListFilterType.Active;

                    ResetList();
                }

                OptionsAvailable = LocationFilter == null;
            }
        }

        public IEnumerable<AlarmListFilterType> AlarmFilters
        {
            get { return Enum.GetValues(typeof (AlarmListFilterType)).Cast<AlarmListFilterType>(); }
        }

        private AlarmListFilterType _AlarmFilter;
        /// <summary>
        /// Each real change discards the loaded pages and starts loading again under the new
        /// filter.
        /// </summary>
        public AlarmListFilterType AlarmFilter
        {
            get { return _AlarmFilter; }
            set
            {
                if (Set(ref _AlarmFilter, value))
                {
                    ResetList();
                }
            }
        }
        
        #region Commands

        public RelayCommand<AlarmViewModel> OpenLocationCommand { get; set; }

        public RelayCommand<AlarmViewModel> ShowOnMapCommand { get; set; }

        public RelayCommand<AlarmViewModel> NavigateToCommand { get; set; }

        public RelayCommand AcknowledgeCommand { get; set; }

        public RelayCommand AssignCommand { get; set; }

        public RelayCommand<string> AssignCauseCommand { get; set; }

        public RelayCommand EnableSelectionCommand { get; set; }

        public RelayCommand LoadNewAlarmsCommand { get; set; }

        public RelayCommand<AlarmListFilterType> SetAlarmFilterCommand { get; set; }

        public RelayCommand ClearSelectionCommand { get; set; }

        #endregion

        /// <summary>
        /// Both collections sort with AlarmComparer. Subscribing to SelectedItems here keeps the
        /// selection state in step from the first change. Alarm updates and app lifecycle messages
        /// arrive through the default messenger.
        /// </summary>
        public AlarmListViewModel()
        {
            NewAlarms = new SortableObservableCollection<AlarmViewModel>(new AlarmComparer());
            Alarms = new SortableIncrementalObservableCollection<AlarmViewModel>(new AlarmComparer(), OnLoadMoreAlarmsEvent );
            Items = new List<AlarmGroup<ConcurrentObservableCollection<AlarmViewModel>>>()
            {
                new AlarmGroup<ConcurrentObservableCollection<AlarmViewModel>>(AlarmGroupType.NewAlarms, NewAlarms),
                new AlarmGroup<ConcurrentObservableCollection<AlarmViewModel>>(AlarmGroupType.Alarms, Alarms)
            };

            SelectedItems = new ObservableCollection<BaseViewModel>();
            SelectedItems.CollectionChanged += SelectedItems_CollectionChangedEvent;

            AcknowledgeCommand = new RelayCommand(OnSetAcknowledgedCommand);
            AssignCommand = new RelayCommand(OnSetAssignedCommand);
            AssignCauseCommand = new RelayCommand<string>(OnSetAssignedCommand);
            EnableSelectionCommand = new RelayCommand(OnEnableSelectionCommand);
            LoadNewAlarmsCommand = new RelayCommand(OnLoadNewAlarmsCommand);
            SetAlarmFilterCommand = new RelayCommand<AlarmListFilterType>(OnSetAlarmFilterCommand);
            ClearSelectionCommand = new RelayCommand(OnClearSelectionCommand);
            OpenLocationCommand = new RelayCommand<AlarmViewModel>(OnOpenLocationCommand);
            ShowOnMapCommand = new RelayCommand<AlarmViewModel>(OnShowOnMapCommand);
            NavigateToCommand = new RelayCommand<AlarmViewModel>(OnNavigateToCommand);

            Messenger.Default.Register<ServiceUpdateMessage<Alarm>>(this, OnAlarmUpdateMessage);

            Messenger.Default.Register<AppSuspendedMessage>(this, OnAppSuspendedMessage);
            Messenger.Default.Register<AppResumedMessage>(this, OnAppResumedMessage);

            // In the designer, sample alarms fill both groups without calling any service.
            if (IsInDesignMode)
            {
                AddItem(Alarms, DesignContext.DesignData.GenerateAlarm(Guid.Empty));
                AddItem(Alarms, DesignContext.DesignData.GenerateAlarm(Guid.Empty));
                AddItem(Alarms, DesignContext.DesignData.GenerateAlarm(Guid.Empty));

                AddItem(NewAlarms, DesignContext.DesignData.GenerateAlarm(Guid.Empty));

                RaisePropertyChanged("ItemsAvailable");
            }
        }

        /// <summary>
        /// Connects the incremental collection's callback to the paged loader, always without
        /// refresh.
        /// </summary>
        private Task<IncrementalLoadResult> OnLoadMoreAlarmsEvent(uint arg)
        {
            return LoadMoreAlarmsAsync(arg);
        }

        #region Command

        private void OnSetAlarmFilterCommand(AlarmListFilterType obj)
        {
            AlarmFilter = obj;
        }

        /// <summary>
        /// A null parameter falls back to the current selection. The alarm's DescentID is passed as
        /// the navigation parameter for the Location page.
        /// </summary>
        private void OnOpenLocationCommand(AlarmViewModel obj)
        {
            if (obj == null)
                obj = Selected;

            NavigationService.NavigateTo("Location", obj.Alarm.DescentID);
        }

        private async void OnShowOnMapCommand(AlarmViewModel obj)
        {
            await DataContext.GetItem<Location>(obj.Alarm.DescentID);
        }

        private void OnEnableSelectionCommand()
        {
            SelectionEnabled = true;
        }

        private void OnClearSelectionCommand()
        {
            ClearSelected();
        }

        private async void OnNavigateToCommand(AlarmViewModel obj)
        {
            await DataContext.GetItem<Location>(obj.Alarm.DescentID);
        }

        /// <summary>
        /// The main-list load starts before new alarms are requested, so both requests run at the
        /// same time. New alarms are fetched only when no location filter is set, and the method
        /// waits for both loads before it finishes.
        /// </summary>
        private async void OnLoadNewAlarmsCommand()
        {
            var allAlarms = Alarms.LoadMoreItemsAsync(10);

            if (LocationFilter == null)
                await LoadNewAlarms();

            await allAlarms;
        }

        /// <summary>
        /// Each selected alarm leaves the selection and both lists at once, and one Assigned
        /// request per alarm goes out in parallel. All requests share one state object carrying the
        /// given cause text and the current user's ID. The loop iterates over a copy of the
        /// selection because it removes from SelectedItems, and each removal also recomputes the
        /// selection state.
        /// </summary>
        private async void OnSetAssignedCommand(string obj)
        {
            var me = await DataContext.GetUserIdentity(false);
            var state = new AlarmState { Time = DateTime.Now, Type = AlarmState.AlarmStateType.Assigned, Text = obj, User = me.ID };

            var tasks = new List<Task>();
            foreach (var item in SelectedItems.ToList().Select(anitem => anitem as AlarmViewModel).ToList())
            {
                SelectedItems.Remove(item);
                if (Alarms.Contains(item))
                    Alarms.Remove(item);

                if (NewAlarms.Contains(item))
                    NewAlarms.Remove(item);

                tasks.Add(DataContext.Request(new ServiceRequestAlarmSetState(me, item.Alarm, state)));
            }

            await Task.WhenAll(tasks);
            SelectionEnabled = false;
        }

        /// <summary>
        /// Stops a second cause dialog from opening while one is being awaited.
        /// </summary>
        private bool _dialogIsOpen = false;

        /// <summary>
        /// Asks for a cause and assigns it only when the answer has visible text, so a blank answer
        /// leaves the selection untouched. The flag is cleared afterwards so the dialog can open
        /// again.
        /// </summary>
        private async void OnSetAssignedCommand()
        {
            if (!_dialogIsOpen)
            {
                _dialogIsOpen = true;
                string result = await SelectCauseService.ShowCauseRequestDialog("Bleeh");
                if (!string.IsNullOrWhiteSpace(result))
                    OnSetAssignedCommand(result);

                _dialogIsOpen = false;
            }
        }

        /// <summary>
        /// Unlike assign, acknowledged alarms stay in their lists. Their State is set locally to
        /// the new state at once while the requests run.
        /// </summary>
        private async void OnSetAcknowledgedCommand()
        {
            var me = await DataContext.GetUserIdentity(false);
            var state = new AlarmState { Time = DateTime.Now, Type = AlarmState.AlarmStateType.Acknowledged, User = me.ID };

            var tasks = new List<Task>();
            foreach (var item in SelectedItems.ToList().Select(anitem => anitem as AlarmViewModel).ToList())
            {
                SelectedItems.Remove(item);

                item.State = state;
                tasks.Add(DataContext.Request(new ServiceRequestAlarmSetState(me, item.Alarm, state)));
            }

            await Task.WhenAll(tasks);
            SelectionEnabled = false;
        }

        /// <summary>
        /// Loads a page of 50. While ShouldLoadMore still reports a need and more items exist, the
        /// method calls itself again. It is async void, so callers cannot await it.
        /// </summary>
        public async void LoadItems()
        {
            if (!ItemsLoading && Alarms.HasMoreItems)
            {
                await Alarms.LoadMoreItemsAsync(50);
                
                //Loading (at least) as many items as the platform should matters because it requires the items which fit on the screen.
                if (ShouldLoadMore() && Alarms.HasMoreItems)
                {
                    LoadItems();
                }
            }
        }

        /// <summary>
        /// True when the list is empty or its last item has no first-view hook. AddItem installs
        /// that hook on each item added to Alarms, so after a normal page this returns false and
        /// OnAlarmInView takes over further loading.
        /// </summary>
        public bool ShouldLoadMore()
        {
            if (this.Alarms.Count <= 0)
            {
                return true;
            }
            return this.Alarms.Last().OnFirstView==null;
            
        }

        public void ClearSelected()
        {
            SelectedItems.Clear();
        }

        /// <summary>
        /// Resuming reloads the main list from scratch. New alarms are refilled only when no
        /// location filter is set.
        /// </summary>
        private async void OnAppResumedMessage(AppResumedMessage obj)
        {
            ResetList();

            if (LocationFilter == null)
                await LoadNewAlarms();
        }

        /// <summary>
        /// Only the new-alarm group is emptied here; the main list is rebuilt on resume.
        /// </summary>
        private void OnAppSuspendedMessage(AppSuspendedMessage obj)
        {
            NewAlarms.Clear();
        }

        #endregion

        #region Event

        /// <summary>
        /// Lookups run on the calling thread, while all collection changes are queued to the UI
        /// thread. An updated alarm already in the main list is updated in place if it still
        /// matches the state filter and removed otherwise. An alarm not in the list is added only
        /// if it matches both the location and state filters. The new group follows the same
        /// pattern with the triggered-state test.
        /// </summary>
        protected virtual void OnAlarmUpdateMessage(ServiceUpdateMessage<Alarm> obj)
        {
            foreach (var item in obj.UpdatedItems)
            {
                var existing = Alarms.Find(x => x.AlarmID == item.ID);
                var existingnew = NewAlarms.Find(x => x.AlarmID == item.ID);

                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    if (existing != null)
                    {
                        if (!QualifiesAlarmFilter(item))
                        {
                            Alarms.Remove(existing);
                        }
                        else
                        {
                            existing.Alarm = item;
                        }
                    }
                    else
                    {
                        if (QualifiesLocationFilter(item) && QualifiesAlarmFilter(item))
                        {
                            AddItem(Alarms, item);
                        }
                    }

                    if (existingnew != null)
                    {
                        if (!QualifiesNewAlarmFilter(item))
                        {
                            NewAlarms.Remove(existingnew);
                        }
                        else
                        {
                            existingnew.Alarm = item;
                        }
                    }
                    else
                    {
                        if (QualifiesLocationFilter(item) && QualifiesNewAlarmFilter(item))
                        {
                            AddItem(NewAlarms, item);
                        }
                    }
                });
            }

            foreach (var item in obj.RemovedItems)
            {
                // The null-coalescing lookup finds the entry in either list. The queued block then
                // removes that object from every list that contains it.
                var existing = Alarms.Find(x => x.AlarmID == item.ID) ?? NewAlarms.Find(x => x.AlarmID == item.ID);
                if (existing != null)
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        if (Alarms.Contains(existing))
                            Alarms.Remove(existing);

                        if (NewAlarms.Contains(existing))
                            NewAlarms.Remove(existing);
                    });
            }


            // Queued after the item changes, so ItemsAvailable is read again once they have been
            // applied.
            DispatcherHelper.CheckBeginInvokeOnUI(() => { RaisePropertyChanged("ItemsAvailable"); });
        }

        /// <summary>
        /// With no location filter every alarm qualifies. Otherwise only alarms whose DescentID
        /// equals the filter location's ID qualify.
        /// </summary>
        protected bool QualifiesLocationFilter(Alarm alarm)
        {
            if (LocationFilter != null && alarm.DescentID != LocationFilter.ID)
                return false;

            return true;
        }

        protected bool QualifiesNewAlarmFilter(Alarm alarm)
        {
            if (alarm.State.Type == AlarmState.AlarmStateType.Triggered)
                return true;

            return false;
        }

        /// <summary>
        /// Matches the state types sent in LoadMoreAlarmsAsync: Active admits triggered and
        /// acknowledged, Solved admits confirmed, and All admits everything. For example, an
        /// acknowledged alarm passes under Active but is dropped under Solved.
        /// </summary>
        protected bool QualifiesAlarmFilter(Alarm alarm)
        {
            switch (AlarmFilter)
            {
                case AlarmListFilterType.Active:
                    if (alarm.State.Type != AlarmState.AlarmStateType.Triggered &&
                        alarm.State.Type != AlarmState.AlarmStateType.Acknowledged)
                        return false;
                    break;
                case AlarmListFilterType.Solved:
                    if (alarm.State.Type != AlarmState.AlarmStateType.Confirmed)
                        return false;
                    break;
            }

            return true;
        }

        /// <summary>
        /// A response that is not an alarm list is ignored, and NewAlarms stays as it was.
        /// </summary>
        private async Task LoadNewAlarms()
        {
            ServiceMessage response = await DataContext.Request(new ServiceRequestNewAlarms());
            if (response is ServiceListResponseMessage<Alarm>)
            {
                foreach (var item in (response as ServiceListResponseMessage<Alarm>).List)
                {
                    AddItem(NewAlarms, item);
                }
            }
        }

        /// <summary>
        /// Builds a location-scoped request when LocationFilter is set and a general one otherwise,
        /// then takes Latest from the collection and Max from the requested count. With refresh,
        /// loaded items whose alarm is absent from the response are removed before the new items
        /// are merged. A response that is not a list yields a result with a null list. ItemsLoading
        /// is true for the whole call, so LoadItems won't start another page meanwhile.
        /// </summary>
        private async Task<IncrementalLoadResult> LoadMoreAlarmsAsync(uint arg, bool refresh = false)
        {
            ItemsLoading = true;
            ServiceRequestPartTypedAlarms request;
            IncrementalLoadResult loadResult = null;

            if (LocationFilter == null)
                request = new ServiceRequestPartTypedAlarms();
            else
                request = new ServiceRequestPartLocationAlarms(LocationFilter.ID);

            request.Latest = Alarms.Latest;
            request.Max = (int)arg;

            // All adds no state types to the filter.
            switch (AlarmFilter)
            {
                case AlarmListFilterType.Active:
                    request.Filter.Add(AlarmState.AlarmStateType.Triggered);
                    request.Filter.Add(AlarmState.AlarmStateType.Acknowledged);
                    break;
                case AlarmListFilterType.Solved:
                    request.Filter.Add(AlarmState.AlarmStateType.Confirmed);
                    break;
            }

            ServiceMessage response = await DataContext.Request(request);
            if (response is ServiceListResponseMessage<Alarm>)
            {
                ServiceListResponseMessage<Alarm> listResponse = response as ServiceListResponseMessage<Alarm>;

                if (refresh)
                {
                    var oldItems = Alarms.ToList().Where(oldItem => !listResponse.List.Contains(oldItem.Alarm)).ToList();
                    foreach (var olditem in oldItems)
                    {
                        Alarms.Remove(olditem);
                    }
                }

                AddItems(listResponse.List);
                loadResult = new IncrementalLoadResult(listResponse.List);
            }
            else
            {
                loadResult = new IncrementalLoadResult(null);
            }

            ItemsLoading = false;
            return loadResult;
        }

        private void AddItems(List<Alarm> alarms)
        {
            foreach (var alarm in alarms)
                AddItem(Alarms, alarm);
        }

        /// <summary>
        /// The view model comes from the service locator keyed by the alarm ID's string. It
        /// receives the new alarm before the containment check, so an entry already in the list is
        /// updated through that object. Only entries in Alarms get the first-view hook that drives
        /// paging.
        /// </summary>
        protected void AddItem(ISortableCollection<AlarmViewModel> collection, Alarm alarm)
        {
            AlarmViewModel viewModel = ServiceLocator.Current.GetInstance<AlarmViewModel>(alarm.ID.ToString());
            viewModel.Alarm = alarm;
            if (!collection.Contains(viewModel))
            {
                collection.AddOrUpdateItem(viewModel);
            }

            if (collection == Alarms)
            {
                viewModel.OnFirstView = this.OnAlarmInView;
            }
        }

        /// <summary>
        /// Loads more when the item that came into view is among the last ten. For example, with 50
        /// loaded, index 41 gives 51 &gt; 50 and loads, while index 40 gives 50, which does not.
        /// </summary>
        private void OnAlarmInView(AlarmViewModel obj)
        {
            if (this.Alarms.IndexOf(obj) + 10 > this.Alarms.Count)
            {
                this.LoadItems();
            }
        }

        /// <summary>
        /// Reset empties the main list, and LoadItems starts over, subject to the ItemsLoading
        /// check.
        /// </summary>
        private void ResetList()
        {
            Alarms.Reset();
            LoadItems();
        }
        #endregion
        #region View

        private Guid Last = Guid.Empty;
        /// <summary>
        /// Classifies the selection from three flags: any triggered, any acknowledged, any
        /// confirmed. For example, two triggered alarms give AlarmItems_Active. One acknowledged
        /// alarm with one triggered alarm gives AlarmItems_Confirmed, because that branch checks
        /// only that none is confirmed. Triggered plus confirmed falls through to AlarmItems_Mixed,
        /// as does a selection with none of the three types.
        /// </summary>
        private void SelectedItems_CollectionChangedEvent(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (SelectedItems.Count > 0)
            {
                bool ActiveSelection = SelectedItems.Any(x => (x as AlarmViewModel).State.Type == AlarmState.AlarmStateType.Triggered);
                bool Acknowledged = SelectedItems.Any(x => (x as AlarmViewModel).State.Type == AlarmState.AlarmStateType.Acknowledged);
                bool SolvedSelection = SelectedItems.Any(x => (x as AlarmViewModel).State.Type == AlarmState.AlarmStateType.Confirmed);

                if (ActiveSelection && !SolvedSelection & !Acknowledged)
                {
                    SelectedItemsSelection = SelectionState.AlarmItems_Active;
                }
                else if (!ActiveSelection & SolvedSelection & !Acknowledged)
                {
                    SelectedItemsSelection = SelectionState.AlarmItems_Solved;
                }
                else if (!SolvedSelection & Acknowledged)
                {
                    SelectedItemsSelection = SelectionState.AlarmItems_Confirmed;
                }
                else
                {
                    SelectedItemsSelection = SelectionState.AlarmItems_Mixed;
                }

            }
            else
            {
                SelectedItemsSelection = SelectionState.NoItems;
            }

            // These flags have no backing fields, so they are raised on every selection change.
            RaisePropertyChanged("HasSelection");
            RaisePropertyChanged("CanTap");
            RaisePropertyChanged("CanShowOnMap");
            RaisePropertyChanged("CanNavigateTo");
        }
        #endregion
        #region Properties
        #region Services

        /// <summary>
        /// Each access gets the service from the locator again; it is not cached.
        /// </summary>
        private IDataService DataContext
        {
            get { return ServiceLocator.Current.GetInstance<IDataService>(); }
        }

        private ISelectCauseDialogService SelectCauseService
        {
            get { return ServiceLocator.Current.GetInstance<ISelectCauseDialogService>(); }
        }

        private INavigationService NavigationService
        {
            get { return ServiceLocator.Current.GetInstance<INavigationService>(); }
        }

        private IStatusBarService Status
        {
            get { return ServiceLocator.Current.GetInstance<IStatusBarService>(); }
        }

        #endregion
        #endregion
    }
}
