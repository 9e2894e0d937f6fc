/*
 * Turns an Alarm into a localized status line. The state type picks one of two string resources,
 * the "today" one when the state's time falls on today, and the medium date text of that time is
 * filled into it. A value that is not an Alarm, or a state type not listed, gives an empty string.
 * Converting back is not supported.
 */
using System;
using DataModel.Common;
using DataModel.Model;
using SelreRex.Common;

namespace App.Converters
{
    /// <summary>
    /// The state of an alarm and since when, in the texts of the app's string resources.
    /// </summary>
    public class AndroidAlarmStatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            var alarm = value as Alarm;
            if (alarm == null)
                return "";

            string time = DateTimeExtensions.ToMediumDateString(alarm.State.Time);
            // Picks between the "today" and "since/on" wording of each state below.
            bool today = alarm.State.Time.IsToday();
            int text;
            switch (alarm.State.Type)
            {
                case AlarmState.AlarmStateType.Triggered:
                    text = today ? Resource.String.alarmStateActiveToday : Resource.String.alarmStateActiveSince;
                    break;
                case AlarmState.AlarmStateType.Acknowledged:
                    text = today ? Resource.String.alarmStateConfirmedToday : Resource.String.alarmStateConfirmedOn;
                    break;
                case AlarmState.AlarmStateType.Confirmed:
                    text = today ? Resource.String.alarmStateClearedToday : Resource.String.alarmStateClearedOn;
                    break;
                case AlarmState.AlarmStateType.Assigned:
                // Assigned and Removed alarms show the same texts.
                case AlarmState.AlarmStateType.Removed:
                    text = today ? Resource.String.alarmStateAssignedToday : Resource.String.alarmStateAssignedOn;
                    break;
                default:
                    return "";
            }
            // The date text is passed as the format argument of the chosen resource string.
            return Android.App.Application.Context.GetString(text, time);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotSupportedException();
        }
    }
}
