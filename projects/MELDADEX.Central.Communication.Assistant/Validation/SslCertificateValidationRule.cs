/*
 * Validates the hub's certificate settings: a named .pfx file must exist, and when both a path and
 * a private key are present the file must load as an X509 certificate with that key as password.
 */
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using System.Globalization;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Controls;

namespace MELDADEX.Central.Communication.Assistant.Validation
{
    public class SslCertificateValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var config = value as MELDADEXFlashHubConfig;
            if (string.IsNullOrWhiteSpace(config.PfxPath) == false && !File.Exists(config.PfxPath))
                return new ValidationResult(false, $"Pfx File does not exists.");

            // With no path, or a path but no private key, nothing is loaded and the settings pass.
            if(string.IsNullOrWhiteSpace(config.PfxPath) || string.IsNullOrWhiteSpace(config.PrivateKey))
                return ValidationResult.ValidResult;

            try
            {
                using (var x509Certificate = new X509Certificate2(File.ReadAllBytes(config.PfxPath), config.PrivateKey))
                {
                }
            }
            catch (System.Security.Cryptography.CryptographicException ex)
            {
                // 0x00000056 (86)      
                if((ex.HResult & (int)0xFFFF) == 86)
                    return new ValidationResult(false, $"Pfx File or password(private key) doesn't match or can't be validated.");
                // Other cryptographic failures, whose low 16 bits of HResult differ from the code
                // checked above, show the exception's own message.
                return new ValidationResult(false, ex.Message);
            }

            return ValidationResult.ValidResult;
        }
    }
}
