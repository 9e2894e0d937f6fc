/*
 * Inverse boolean-to-visibility mapping: false or null shows the view and true sets it to Gone;
 * ConvertBack gives true for any state but Visible.
 */
using System;
using Android.Runtime;
using Android.Views;
using SelreRex.ViewModel;

namespace SelreRex.Common
{
    public class NotBooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return !System.Convert.ToBoolean(value) ? ViewStates.Visible : ViewStates.Gone;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return !value.Equals(ViewStates.Visible);
        }
    }
}
