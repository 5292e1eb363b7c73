/*
 * Validation rule for text fields that fails on empty or whitespace-only strings. A null value
 * fails the string type check, so it gets the type message rather than the empty-value message.
 */
using System.Globalization;
using System.Windows.Controls;

namespace Plugin.App.Wpf.Validations
{
    internal sealed class NotNullStringValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value is string str)
            {
                if (string.IsNullOrWhiteSpace(str))
                {
                    return new ValidationResult(false, "Значение не может быть пустым");
                }
                return ValidationResult.ValidResult;
            }
            return new ValidationResult(false, "Значение должно быть строкой");
        }
    }
}
