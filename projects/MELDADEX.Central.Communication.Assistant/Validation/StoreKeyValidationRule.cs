/*
 * Rejects a store key that is null, empty or only white space; any other value passes, judged by
 * its ToString text.
 */
using System.Globalization;
using System.Windows.Controls;

namespace MELDADEX.Central.Communication.Assistant.Validation
{
    public class StoreKeyValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (string.IsNullOrWhiteSpace(value?.ToString()))
                return new ValidationResult(false, "The store key cannot be empty.");

            return ValidationResult.ValidResult;
        }
    }
}
