/*
 * Shows the Root time of an Alarm through ToAbbreviatedTime, and an empty string for anything
 * else, including null. It reads Root.Time rather than State.Time. ConvertBack is not supported.
 */
using App.Common;
using SelreRex.Common;
using DataModel.Common;
using DataModel.Model;
using System;

namespace App.Converters
{
    public class AlarmTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is Alarm)
            {
                return (value as Alarm).Root.Time.ToAbbreviatedTime();
            }
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotSupportedException();
        }
    }
}
