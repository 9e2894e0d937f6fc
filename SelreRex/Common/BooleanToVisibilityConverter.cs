/*
 * Maps a boolean-convertible binding value to an Android view state: true shows the view and false
 * sets it to Gone, so it takes no space.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using SelreRex.ViewModel;

namespace SelreRex.Common
{
    public class BooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // System.Convert.ToBoolean turns null into false, so a null value hides the view.
            return System.Convert.ToBoolean(value) ? ViewStates.Visible : ViewStates.Gone;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return value.Equals(ViewStates.Visible);
        }
    }
}
