/*
 * A value converter whose Convert and ConvertBack both return null for any input, so a binding
 * through it always receives null.
 */
using System;
using Android.Graphics.Drawables;
using Android.Graphics;

namespace SelreRex.Common
{
    public class ColorToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return null;
        }
    }
}
