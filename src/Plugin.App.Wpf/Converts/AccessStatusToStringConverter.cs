/*
 * Turns an AccessStatus into a display label. Success and Fail each get their own text.
 * NoneProvided, any other value, and input that is not an AccessStatus, including null, share the
 * not-checked text. Converting back yields DependencyProperty.UnsetValue.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Plugin.App.Enums;

namespace Plugin.App.Wpf.Converts
{
    public class AccessStatusToStringConverter : IValueConverter
    {
        /// <summary>
        /// These three texts are the only values Convert can return.
        /// </summary>
        private const string SuccessResultValue = "Успешно";
        private const string NoneResultValue = "Не проверено";
        private const string FailResultValue = "Ошибка";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is AccessStatus status) 
            {
                return status switch
                {
                    AccessStatus.Success => SuccessResultValue,
                    AccessStatus.Fail => FailResultValue,
                    _ => NoneResultValue
                };
            }
            return NoneResultValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
