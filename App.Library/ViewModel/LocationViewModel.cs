/*
 * Drives a hub for one location with up to three sections: an alarm list, an info panel and, when
 * the location has an image, an image view. Activate takes either a location Guid or the string
 * "Alarms_" followed by a Guid, loads the location and the current user, fills the sections and
 * picks the starting one. The section view models are resolved from the service locator on first
 * use. Changes on the alarm list and the image view are passed on by raising the command flags
 * again, and CommandsEnabled is true only when no section-specific command applies.
 */
using App.Messages;
using SelreRex.Messaging;
using DataLibrary.DataContext;
using DataLibrary.Security;
using DataModel.Control;
using DataModel.Model;
using DataModel.ViewModel;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Views;
using CommonServiceLocator;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using GalaSoft.MvvmLight.Command;

namespace App.ViewModel {
    public class LocationViewModel : BaseHubViewModel {

        private bool _CanAssignAlarms;
        private bool _CanAcknowledgeAlarms;
        private Location _Location;
        private AlarmListViewModel _AlarmContext;
        private LocationImageViewModel _ImageContext;
        private LocationInfoViewModel _InfoContext;

        private IDataService DataContext;
        private MessageRouter Router;
        private IDispatcher Dispatcher;

        /// <summary>
        /// Set from the user's roles in Activate. A change also raises CanSelectAlarms, which
        /// depends on this value.
        /// </summary>
        public bool CanAssignAlarms {
            get { return _CanAssignAlarms; }
            set {
                if (Set(ref _CanAssignAlarms, value))
                    RaisePropertyChanged("CanSelectAlarms");
            }
        }
        public bool CanAcknowledgeAlarms {
            get { return _CanAcknowledgeAlarms; }
            set {
                if (Set(ref _CanAcknowledgeAlarms, value))
                    RaisePropertyChanged("CanSelectAlarms");
            }
        }
        public bool CanSelectAlarms {
            get {
                return CanAssignAlarms || CanAcknowledgeAlarms;
            }
        }
        /// <summary>
        /// Each *CommandEnabled flag first needs its section to be current, then the matching
        /// permission, then the selection mode. For example, with the alarm list current,
        /// CanAcknowledgeAlarms true and selection on, Acknowledge is enabled.
        /// </summary>
        public bool AcknowledgeCommandEnabled {
            get {
                if(!(CurrentSection is AlarmListViewModel))
                    return false;
                if (!CanAcknowledgeAlarms)
                    return false;
                return AlarmContext.SelectionEnabled;
            }
        }
        public bool AssignCommandEnabled {
            get {
                if (!(CurrentSection is AlarmListViewModel))
                    return false;
                if (!CanAssignAlarms)
                    return false;
                return AlarmContext.SelectionEnabled;
            }
        }
        /// <summary>
        /// Select needs selection mode off, the opposite of Acknowledge and Assign, so Select can't
        /// be enabled at the same time as either of them.
        /// </summary>
        public bool SelectCommandEnabled {
            get {
                if (!(CurrentSection is AlarmListViewModel))
                    return false;
                if (!CanSelectAlarms)
                    return false;
                return !AlarmContext.SelectionEnabled;
            }
        }
        public bool LoginCommandEnabled {
            get {
                if (!(CurrentSection is LocationImageViewModel))
                    return false;
                return !ImageContext.LoggedIn;
            }
        }
        public bool LogoutCommandEnabled {
            get {
                if (!(CurrentSection is LocationImageViewModel))
                    return false;
                return ImageContext.LoggedIn;
            }
        }
        /// <summary>
        /// Evaluating this always reads ImageContext.IsConnecting, so it creates the image view
        /// model through the locator if nothing has created it yet.
        /// </summary>
        public bool CommandsEnabled {
            get {
                return !AcknowledgeCommandEnabled && !AssignCommandEnabled && !SelectCommandEnabled && !LoginCommandEnabled && !ImageContext.IsConnecting;
            }
        }
        public string LocationName {
            get {
                if (Location == null)
                    return null;
                return Location.Name;
            }
        }
        public bool HasLocationImage {
            get {
                if (Location == null)
                    return false;
                return Location.YPImageAvailable;
            }
        }
        /// <summary>
        /// Private setter path. LocationName and HasLocationImage are raised only when the new
        /// value is not null.
        /// </summary>
        private Location Location {
            get { return _Location; }
            set {
                if (Set(ref _Location, value)) {
                    if (Location != null) {
                        RaisePropertyChanged("LocationName");
                        RaisePropertyChanged("HasLocationImage");
                    }
                }
            }
        }
        /// <summary>
        /// Resolved on first use from the service locator under the key "Location". The
        /// PropertyChanged subscription is made once, at creation, to keep the command flags
        /// current.
        /// </summary>
        public AlarmListViewModel AlarmContext {
            get {
                if (_AlarmContext == null) {
                    _AlarmContext = ServiceLocator.Current.GetInstance<AlarmListViewModel>("Location");
                    _AlarmContext.PropertyChanged += AlarmContext_PropertyChanged;

                }
                return _AlarmContext;
            }
        }
        /// <summary>
        /// Created on first use and watched for changes to LoggedIn and IsConnecting, which the
        /// login, logout and overall command flags read.
        /// </summary>
        public LocationImageViewModel ImageContext {
            get {
                if (_ImageContext == null) {
                    _ImageContext = ServiceLocator.Current.GetInstance<LocationImageViewModel>();
                    _ImageContext.PropertyChanged += _ImageContext_PropertyChanged;
                }
                return _ImageContext;
            }
        }
        /// <summary>
        /// Resolved on first use; unlike the other two sections, its changes are not observed here.
        /// </summary>
        public LocationInfoViewModel InfoContext {
            get {
                if (_InfoContext == null) {
                    _InfoContext = ServiceLocator.Current.GetInstance<LocationInfoViewModel>();
                }
                return _InfoContext;
            }
        }
        public RelayCommand LoadInfoCommand { get; set; }

        /// <summary>
        /// PreferredConstructor tells MVVM Light's SimpleIoc which constructor to use when it
        /// builds this class.
        /// </summary>
        [PreferredConstructor]
        public LocationViewModel(IDataService context, IDispatcher dispatcher, INavigationService navigationService, MessageRouter router) {
            DataContext = context;
            Dispatcher = dispatcher;
            Router = router;

            if (IsInDesignMode)
                Location = DesignContext.DesignData.GenerateLocation();


            LoadInfoCommand = new RelayCommand(OnLoadInfoCommand);
        }

        /// <summary>
        /// None of the section-dependent flags is stored, so each one is raised again whenever the
        /// current section changes.
        /// </summary>
        public override void OnCurrentSectionChanged() {
            RaisePropertyChanged("AcknowledgeCommandEnabled");
            RaisePropertyChanged("AssignCommandEnabled");
            RaisePropertyChanged("SelectCommandEnabled");
            RaisePropertyChanged("LogoutCommandEnabled");
            RaisePropertyChanged("LoginCommandEnabled");
            RaisePropertyChanged("CommandsEnabled");
        }
        /// <summary>
        /// Only a SelectionEnabled change matters here, because the login flags depend on
        /// ImageContext and not on the alarm list.
        /// </summary>
        private void AlarmContext_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == "SelectionEnabled") {
                RaisePropertyChanged("AcknowledgeCommandEnabled");
                RaisePropertyChanged("AssignCommandEnabled");
                RaisePropertyChanged("SelectCommandEnabled");
                RaisePropertyChanged("CommandsEnabled");
            }
        }
        private void _ImageContext_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == "LoggedIn" || e.PropertyName == "IsConnecting") {
                RaisePropertyChanged("LogoutCommandEnabled");
                RaisePropertyChanged("LoginCommandEnabled");
                RaisePropertyChanged("CommandsEnabled");
            }
        }

        private void OnLoadInfoCommand() {
        }
        /// <summary>
        /// A null parameter leaves the sections and the location untouched. With a string such as
        /// "Alarms_" followed by a Guid, Remove(0, 7) strips the seven-character prefix before
        /// Guid.Parse, and the hub opens on the alarm list. Any other parameter must be a boxed
        /// Guid, or the cast throws.
        /// </summary>
        public override async void Activate(object parameter) {
            base.Activate(parameter);
            if (parameter == null)
                return;
            
            // Cleared before the awaits, so the hub has no sections while the location and the
            // user load.
            Sections.Clear();

            Guid id = Guid.Empty;
            bool alarmsfirst = false;

            if (parameter is string &&
                ((string)parameter).StartsWith("Alarms_")) {
                id = Guid.Parse(((string)parameter).Remove(0, 7));
                alarmsfirst = true;
            }
            else
                id = (Guid)parameter;

            Location = await DataContext.GetItem<Location>(id);
            // The alarm list and the info panel are added in that order. The image view is
            // inserted later at index 0, so it comes first when present.
            AlarmContext.LocationFilter = Location;
            Sections.Add(AlarmContext);
            InfoContext.Location = Location;
            Sections.Add(InfoContext);
            // Permissions come from the current user's roles and decide CanSelectAlarms and the
            // Acknowledge and Assign flags.
            User user = await DataContext.GetUserIdentity();
            CanAssignAlarms = user.Roles.Contains(UserRoles.Assign);
            CanAcknowledgeAlarms = user.Roles.Contains(UserRoles.Acknowledge);

            // Reads the newly loaded Location. Without an image the alarm list is always the
            // starting section, whatever the prefix was.
            if (HasLocationImage) {
                ImageContext.Location = Location;
                if (!Sections.Contains(ImageContext))
                    Sections.Insert(0, ImageContext);
                if (alarmsfirst)
                    CurrentSection = AlarmContext;
                else
                    CurrentSection = ImageContext;
            }
            else
                CurrentSection = AlarmContext;
        }
        /// <summary>
        /// Tells the image view model that it is closing after the base deactivation. This creates
        /// ImageContext if nothing accessed it before.
        /// </summary>
        public override void Deactivate() {
            base.Deactivate();
            ImageContext.Closing();
        }
    }
}
