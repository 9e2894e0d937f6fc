/*
 * Wraps an Alarm model for data binding and exposes its fields as properties. Writes to State go
 * straight to the model. Replacing Alarm or setting State raises change notifications for Alarm,
 * State, AlarmText and DescentName together. A callback assigned to OnFirstView runs once, on the
 * next read of DescentName, and is cleared before it runs.
 */
using System;
using DataModel.Model;
using DataModel.ViewModel;
using DataLibrary.DataContext;

namespace App.ViewModel
{
    public class AlarmViewModel : BaseViewModel
    {

        private Alarm _Alarm;

        public Guid AlarmID { get { return Alarm.ID; } }

        public AlarmState State
        {
            get
            {
                return Alarm.State;
            }
            set
            {
                Alarm.State = value;
                NotifyChanged();
            }
        }

        private Action<AlarmViewModel> _OnFirstView;

        private IDataService DataContext;

        public AlarmViewModel(IDataService dataContext)
        {
            DataContext = dataContext;
            // Outside design mode, Alarm stays null until it is assigned, and any property that
            // reads it will throw a NullReferenceException.
            if (IsInDesignMode)
            {
                Alarm = DesignContext.DesignData.GenerateAlarm(Guid.Empty, 0);
            }
        }

        /// <summary>
        /// Looks up the location by the alarm's DescentID on every read, so the result follows the
        /// data service rather than a cached value.
        /// </summary>
        public bool IsLocationOpenable { get { return DataContext.GetLocation(Alarm.DescentID).YPImageAvailable; } }

        public string DescentName
        {
            get
            {
                var onFirstView = OnFirstView;
                if (onFirstView != null)
                {
                    // The callback is cleared before it is invoked, so a read of DescentName
                    // inside the callback does not run it again.
                    OnFirstView = null;
                    onFirstView(this);
                }
                return Alarm.DescentName;
            }
        }

        public string AlarmText { get { return Alarm.AlarmText; } }

        public DateTime Start { get { return Alarm.Root.Time; } }

        public Alarm Alarm
        {
            get
            {
                return _Alarm;
            }

            set
            {
                _Alarm = value;
                NotifyChanged();
            }
        }

        public Action<AlarmViewModel> OnFirstView
        {
            get
            {
                return _OnFirstView;
            }

            set
            {
                _OnFirstView = value;
                // Raising DescentName prompts a bound view to read it again, and that read fires
                // the new callback.
                if (OnFirstView != null)
                {
                    RaisePropertyChanged(nameof(DescentName));
                }
            }
        }

        private void NotifyChanged()
        {
            RaisePropertyChanged(nameof(Alarm));
            RaisePropertyChanged(nameof(State));
            RaisePropertyChanged(nameof(AlarmText));
            RaisePropertyChanged(nameof(DescentName));
        }
    }
}
