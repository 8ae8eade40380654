/*
 * Flips a bool in both binding directions and passes any other value through unchanged.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace BRAVANIA.Controls.Wpf
{
    public sealed class InvertBoolConverter : IValueConverter
    {
        public static readonly InvertBoolConverter Instance = new();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-bool input is returned as it is rather than converted or rejected.
            if (value is not bool b)
                return value;
            return !b;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not bool b)
                return value;
            return !b;
        }
    }
}
