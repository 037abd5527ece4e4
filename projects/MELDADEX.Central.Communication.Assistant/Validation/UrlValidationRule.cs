/*
 * Validation rule that accepts only absolute http or https URLs that also pass
 * Uri.IsWellFormedUriString.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace MELDADEX.Central.Communication.Assistant.Validation
{
    public class UrlValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Validate URL format            
            var url = value?.ToString();
            
            if (!ValidateUrlFormat(url))
               return new ValidationResult(false, "The url format is invalid.");
           
            return ValidationResult.ValidResult;
        }

        private bool ValidateUrlFormat(string url)
        {
            if (Uri.TryCreate(url, UriKind.Absolute, out var parsedUri) &&
                (parsedUri.Scheme == Uri.UriSchemeHttp || parsedUri.Scheme == Uri.UriSchemeHttps) && Uri.IsWellFormedUriString(url, UriKind.Absolute))
                return true;

            return false;
        }
    }
}
