/*
 * Backs a sorted list of locations that has one selection and commands acting on that selection.
 * LoadLocationsCommand loads Items from the data service once, guarded by IsLoaded until Reset
 * clears both the list and the flag. After that, ServiceUpdateMessage<Location> broadcasts on the
 * default Messenger add, update or remove entries matched by ID, and the list changes are passed
 * to the UI thread. Changing Selected raises the dependent Can* properties again so that bound
 * controls refresh.
 */
using App.Common.Sorting;
using DataLibrary.DataContext;
using DataModel.Data;
using DataModel.Model;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using CommonServiceLocator;
using System;
using System.Collections.Generic;

namespace App.ViewModel {
    public class LocationListViewModel : BaseSectionViewModel {

        private Location _Selected;

        /// <summary>
        /// Set before the first await, so a second load started during the fetch returns at once.
        /// Reset turns it back to false.
        /// </summary>
        private bool IsLoaded = false;

        private IDataService DataContext;

        public override bool HasHeader { get { return true; } }
        public override string HeaderText { get { return "@string/LocationList_Header"; } }
        public SortableObservableCollection<Location> Items { get; set; }
        public Location Selected {
            get { return _Selected; }
            set {
                // Set returns false when the value has not changed, so the derived flags are
                // raised only on a real change.
                if (Set(ref _Selected, value)) {
                    RaisePropertyChanged("HasSelection");
                    RaisePropertyChanged("CanTap");
                    RaisePropertyChanged("CanShowOnMap");
                    RaisePropertyChanged("CanNavigateTo");
                }
            }
        }
        public bool HasSelection {
            get {
                return Selected != null;
            }
        }
        /// <summary>
        /// True only when a location is selected and that location reports an image as available.
        /// </summary>
        public bool CanTap {
            get {
                if (!HasSelection)
                    return false;
                return Selected.YPImageAvailable;
            }
        }
        public bool CanShowOnMap {
            get {
                return HasSelection;
            }
        }
        public bool CanNavigateTo {
            get {
                return HasSelection;
            }
        }
        public RelayCommand LoadLocationsCommand { get; set; }
        public RelayCommand<Location> LocationTapCommand { get; set; }
        public RelayCommand<Location> ShowOnMapCommand { get; set; }
        public RelayCommand<Location> NavigateToCommand { get; set; }
        public RelayCommand ClearSelectionCommand { get; set; }

        public LocationListViewModel(IDataService dataContext) {
            DataContext = dataContext;
            Items = new SortableObservableCollection<Location>(new LocationComparer());
            LoadLocationsCommand = new RelayCommand(OnLoadLocations);
            LocationTapCommand = new RelayCommand<Location>(OnLocationTap);
            ShowOnMapCommand = new RelayCommand<Location>(OnShowOnMapCommand);
            NavigateToCommand = new RelayCommand<Location>(OnNavigateToCommand);
            ClearSelectionCommand = new RelayCommand(OnClearSelectionCommand);

            // In the designer, three generated locations fill the list, and no data service call
            // is made.
            if (IsInDesignMode) {
                Items.Add(DesignContext.DesignData.GenerateLocation());
                Items.Add(DesignContext.DesignData.GenerateLocation());
                Items.Add(DesignContext.DesignData.GenerateLocation());
            }

            // Subscribes this instance to location update broadcasts on the default Messenger.
            Messenger.Default.Register<ServiceUpdateMessage<Location>>(this,
                OnUpdateLocations);
        }

        /// <summary>
        /// Changes the selection and then sends a ScrollToMessage carrying it. When obj is null,
        /// the message carries null.
        /// </summary>
        public void SetSelected(Location obj) {
            Selected = obj;
            Messenger.Default.Send(new App.Messages.ScrollToMessage<Location>(Selected));
        }
        public void ClearSelected() {
            Selected = null;
        }

        private void OnLocationTap(Location obj) {
        }
        /// <summary>
        /// Sends an animated ZoomToMessage for this one location, then a GotoSectionMessage, in
        /// that order.
        /// </summary>
        private void OnShowOnMapCommand(Location obj) {
            Messenger.Default.Send(new App.Messages.ZoomToMessage(new List<Location> { obj }, true));
            Messenger.Default.Send(new App.Messages.GotoSectionMessage());
        }
        private void OnNavigateToCommand(Location obj) {
        }
        private void OnClearSelectionCommand() {
            ClearSelected();
        }
        /// <summary>
        /// IsLoaded is set before the await, so calls made while the fetch is in progress return
        /// immediately. Each fetched location is passed to AddOrUpdateItem.
        /// </summary>
        private async void OnLoadLocations() {
            if (!IsLoaded) {
                IsLoaded = true;
                var list = await DataContext.GetLocations();
                foreach (var obj in list) {
                    Items.AddOrUpdateItem(obj);
                }
            }
        }


        /// <summary>
        /// The lookup by ID runs on the calling thread, while the change is queued with
        /// CheckBeginInvokeOnUI, which runs it directly when already on the UI thread. A known ID
        /// is updated in place through Location.Update, so the bound instance stays the same. An
        /// unknown ID is appended.
        /// </summary>
        private void OnUpdateLocations(ServiceUpdateMessage<Location> obj) {
            foreach (var item in obj.UpdatedItems) {
                Location existing = Items.Find((Location x) => x.ID == item.ID);
                DispatcherHelper.CheckBeginInvokeOnUI(() => {
                    if (existing != null)
                        existing.Update(item);
                    else
                        Items.Add(item);
                });
            }
            // Removed items are also matched by ID. IDs that are not in Items are ignored, and
            // removing a found instance is queued to the UI thread.
            foreach (var item in obj.RemovedItems) {
                Location existing = Items.Find((Location x) => x.ID == item.ID);
                if (existing != null) {
                    DispatcherHelper.CheckBeginInvokeOnUI(() => {
                        Items.Remove(existing);
                    });
                }
            }
        }

        /// <summary>
        /// Clears the selection first, so the dependent flags become false. Then it empties Items
        /// and turns IsLoaded back to false, so the next LoadLocationsCommand fetches again.
        /// </summary>
        public void Reset() {
            ClearSelected();
            Items.Clear();
            IsLoaded = false;
        }
    }
}
