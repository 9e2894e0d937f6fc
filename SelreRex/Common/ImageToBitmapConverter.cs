/*
 * Hands a YPImageViewModel's Image to a binding; any other value, null included, converts to null,
 * and ConvertBack returns null for every input.
 */
using System;
using SelreRex.ViewModel;

namespace SelreRex.Common
{
    public class ImageToBitmapConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (!(value is YPImageViewModel)) return null;
            return (value as YPImageViewModel).Image;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return null;
        }
    }
}
