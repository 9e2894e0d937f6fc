/*
 * Turns an Alarm into a Dutch status line built from its state type and state time, with separate
 * wording when that time is today. ToMediumDateString formats the time once, and most messages
 * append it. Non-Alarm values, and states that neither switch handles, give an empty string.
 * ConvertBack is not supported.
 */
using App.Common;
using SelreRex.Common;
using DataModel.Common;
using DataModel.Model;
using System;

namespace App.Converters
{
    public class AlarmStatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is Alarm)
            {
                Alarm alarm = value as Alarm;
                // Formatted before the today check so both branches can use it; the ACTIEF message
                // for today does not use it.
                string time = DateTimeExtensions.ToMediumDateString(alarm.State.Time);
                if (alarm.State.Time.IsToday())
                {
                    switch (alarm.State.Type)
                    {
                        case AlarmState.AlarmStateType.ACTIEF:
                            return "Actief sinds vandaag";
                        case AlarmState.AlarmStateType.BEVESTIGD:
                            return "Vandaag bevestigd om " + time;
                        case AlarmState.AlarmStateType.OPGEHEVEN:
                            return "Vandaag opgeheven om " + time;
                        // GEACCEPTEERD and GEANNULEERD share one message in each branch.
                        case AlarmState.AlarmStateType.GEACCEPTEERD:
                        case AlarmState.AlarmStateType.GEANNULEERD:
                            return "Vandaag toegekend om " + time;
                    }
                }
                else
                {
                    switch (alarm.State.Type)
                    {
                        case AlarmState.AlarmStateType.ACTIEF:
                            return "Actief sinds " + time;
                        case AlarmState.AlarmStateType.BEVESTIGD:
                            return "Bevestigd op " + time;
                        case AlarmState.AlarmStateType.OPGEHEVEN:
                            return "Opgeheven op " + time;
                        case AlarmState.AlarmStateType.GEACCEPTEERD:
                        case AlarmState.AlarmStateType.GEANNULEERD:
                            return "Opgeheven op " + time;
                    }
                }
            }

            // Reached for null or non-Alarm values, and for any state type that neither switch
            // lists, since neither switch has a default.
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotSupportedException();
        }
    }
}
