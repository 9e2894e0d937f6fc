/*
 * Declares a two-way conversion taking a value, target type, parameter and language.
 */
using System;

namespace SelreRex.Common
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, string language);
        object ConvertBack(object value, Type targetType, object parameter, string language);
    }
}
