/*
 * Pairs a Location with an optional Alarm and exposes LocationID and HasAlarm as derived values,
 * which are raised again whenever their source changes. In design mode it generates a location and
 * an alarm tied to that location's ID.
 */
using DataModel.Model;
using DataModel.ViewModel;
using GalaSoft.MvvmLight;
using System;

namespace App.ViewModel {
    public class LocationPinViewModel : BaseViewModel{
        private Alarm _Alarm;
        private Location _Location;

        public bool HasAlarm {
            get {
                return Alarm != null;
            }
        }
        public Alarm Alarm {
            get { return _Alarm; }
            set {
                if (Set(ref _Alarm, value))
                    RaisePropertyChanged("HasAlarm");
            }
        }
        /// <summary>
        /// Guid.Empty stands for "no location", so callers can read this without checking for null.
        /// </summary>
        public Guid LocationID { 
            get {
                if (Location != null)
                    return Location.ID;
                return Guid.Empty;
            }
        }
        public Location Location {
            get { return _Location; }
            set { 
                if (Set(ref _Location, value)){
                    RaisePropertyChanged("LocationID");
                }
            }
        }
        public LocationPinViewModel() {
            if (IsInDesignMode){
                // Location is set first, so LocationID already holds its ID when the alarm is
                // generated.
                Location = DesignContext.DesignData.GenerateLocation();
                Alarm = DesignContext.DesignData.GenerateAlarm(LocationID);
            }
        }
    }
}
