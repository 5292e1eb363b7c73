/*
 * Validates a server address by whether UriBuilder can parse it. Parse failures and non-string
 * input each produce their own error message.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace Plugin.App.Wpf.Validations
{
    internal sealed class ServerAddressValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value is string str) 
            {
                try
                {
                    // The builder is discarded, because only whether construction throws matters.
                    // UriBuilder assumes an http scheme when none is given, so a bare host name
                    // such as "server" passes.
                    _ = new UriBuilder(str);
                    return new ValidationResult(true, null);
                }
                catch (UriFormatException ex)
                {
                    return new ValidationResult(false, "Введен не корректный сервер");
                }
                catch (ArgumentNullException ex)
                {
                    return new ValidationResult(false, "Необходимо ввести адрес сервера");
                }
            }
            return new ValidationResult(false, "Адрес сервера не корректен");
        }
    }
}
