/*
 * Picks a display color for an Alarm from its state and type. ACTIEF alarms are red when their
 * type is ALARM and blue otherwise, BEVESTIGD is purple, OPGEHEVEN is green, and GEANNULEERD or
 * any other state is gray. Any non-Alarm value, including null, gives green. Colors are
 * Android.Graphics.Color values returned as object, and ConvertBack is not supported.
 */
using App.Common;
using SelreRex.Common;
using DataModel.Model;
using System;

namespace App.Converters
{
    public class AlarmBrushConverter : IValueConverter
    {
        /// <summary>
        /// Internal color keys. CreateColor maps each key to an Android color, and any unlisted
        /// value falls to gray.
        /// </summary>
        private enum AlarmColorEnum
        {
            red,
            green,
            blue,
            purple,
            gray
        };

        private object CreateColor(AlarmColorEnum expectedColor)
        {
            switch(expectedColor)
            {
                case AlarmColorEnum.red:
                    return Android.Graphics.Color.Red;
                case AlarmColorEnum.green:
                    return Android.Graphics.Color.Green;
                case AlarmColorEnum.blue:
                    return Android.Graphics.Color.Blue;
                case AlarmColorEnum.purple:
                    return Android.Graphics.Color.Purple;
                default:
                    return Android.Graphics.Color.Gray;
            }
        }

        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Null fails this type test, so a null value gets the non-alarm green instead of
            // throwing.
            if (value is Alarm)
            {
                Alarm alarm = value as Alarm;
                switch (alarm.State.Type)
                {
                    case AlarmState.AlarmStateType.ACTIEF:
                        // Only ACTIEF distinguishes by alarm type: ALARM gets red and every other
                        // type gets blue.
                        if (alarm.Type == Alarm.AlarmType.ALARM)
                        {
                            return CreateColor(AlarmColorEnum.red);
                        }
                        else
                        {
                            return CreateColor(AlarmColorEnum.blue);
                        }

                    case AlarmState.AlarmStateType.BEVESTIGD:
                        return CreateColor(AlarmColorEnum.purple);

                    case AlarmState.AlarmStateType.OPGEHEVEN:
                        return CreateColor(AlarmColorEnum.green);

                    // GEANNULEERD shares gray with every state not listed above.
                    case AlarmState.AlarmStateType.GEANNULEERD:
                    default:
                        return CreateColor(AlarmColorEnum.gray);
                }
            }

            return CreateColor(AlarmColorEnum.green);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotSupportedException();
        }
    }
}
