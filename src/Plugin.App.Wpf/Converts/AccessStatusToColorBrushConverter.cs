/*
 * Maps an AccessStatus to a solid brush for WPF bindings: green for Success, yellow for
 * NoneProvided, and red for Fail, for any other enum value and for input that is not an
 * AccessStatus, including null. A new brush is built on each call from colours fixed at
 * construction.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Plugin.App.Enums;

namespace Plugin.App.Wpf.Converts
{
    public class AccessStatusToColorBrushConverter : IValueConverter
    {
        private readonly Color _red = Color.FromRgb(206, 57, 43);
        private readonly Color _green = Color.FromRgb(26, 128, 26);
        private readonly Color _yellow = Color.FromRgb(223, 227, 132);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is AccessStatus status)
            {
                return status switch
                {
                    AccessStatus.Success => new SolidColorBrush(_green),
                    AccessStatus.Fail => new SolidColorBrush(_red),
                    AccessStatus.NoneProvided => new SolidColorBrush(_yellow),
                    _ => new SolidColorBrush(_red)
                };
            }
            return new SolidColorBrush(_red);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // UnsetValue tells the binding engine that no value was produced, so a two-way binding
            // leaves its source unchanged.
            return DependencyProperty.UnsetValue;
        }
    }
}
