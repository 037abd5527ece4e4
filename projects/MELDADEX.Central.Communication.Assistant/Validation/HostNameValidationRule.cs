/*
 * Validates a host name or IP field by rejecting blank text, then text that is not a well-formed
 * URI.
 */
using System.Globalization;
using System.Windows.Controls;

namespace MELDADEX.Central.Communication.Assistant.Validation
{
    public class HostNameValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (string.IsNullOrWhiteSpace(value?.ToString()))
                return new ValidationResult(false, "The Host name or IP Address cannot be empty.");

            // A bare name such as "server01" passes as a relative URI, while text with a space
            // fails.
            if(!System.Uri.IsWellFormedUriString(value?.ToString(), System.UriKind.RelativeOrAbsolute))
                return new ValidationResult(false, $"The Host name or IP Address format is invalid.");

           
            return ValidationResult.ValidResult;
        }
    }
}
