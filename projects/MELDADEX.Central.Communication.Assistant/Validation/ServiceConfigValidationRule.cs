/*
 * Validates a service configuration in three ordered steps: the URL must be an absolute,
 * well-formed http or https URL, its host must name this machine, and the port must pass
 * PortHelper.CheckAvailablePort. Each step returns a failure with its own resource message and
 * stops the later ones; the host check depends on the host name extracted by the URL step.
 */
using MELDADEX.Central.Communication.Resources;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Framework.Helpers;
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Controls;

namespace MELDADEX.Central.Communication.Assistant.Validation
{
    public class ServiceConfigValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var serviceConfig = (MELDADEXFlashServiceConfig)value;

            // Validate URL and extract host name.
            if (!ValidateUrlFormat(serviceConfig.Url, out var hostName))
                return new ValidationResult(false, Strings.App_Url_Validate_Msg);

            // Validate host name against available host names or IP addresses.
            if (!ValidateHostName(hostName))
                return new ValidationResult(false, Strings.App_Host_Validate_Msg);

            if(!PortHelper.CheckAvailablePort(serviceConfig.Port))
                return new ValidationResult(false, string.Format(Strings.App_Port_Validate_Msg, serviceConfig.Port));

            return ValidationResult.ValidResult;
        }

        private bool ValidateUrlFormat(string url, out string hostName)
        {
            hostName = string.Empty;
            var isValid = Uri.TryCreate(url, UriKind.Absolute, out var parsedUri) &&
                (parsedUri.Scheme == Uri.UriSchemeHttp || parsedUri.Scheme == Uri.UriSchemeHttps);
            if (isValid)
            {
                hostName = parsedUri.Host;
            }
            // The host is filled in before the well-formedness check, so a URL that parses but is
            // not well-formed returns false with hostName still set.
            return isValid && Uri.IsWellFormedUriString(url, UriKind.Absolute);
        }

        private bool ValidateHostName(string hostName)
        {
            // Loopback names succeed without any DNS lookup.
            if (hostName.Equals("localhost", StringComparison.OrdinalIgnoreCase) || hostName.Equals("127.0.0.1", StringComparison.OrdinalIgnoreCase))
               return true;

            // Otherwise the host must equal the local machine name, the name DNS returns for it,
            // or one of its IPv4 addresses as text.
            var hostEntry = Dns.GetHostEntry(Dns.GetHostName(), AddressFamily.InterNetwork);
            if (hostEntry != null && (hostName.Equals(Dns.GetHostName(), StringComparison.OrdinalIgnoreCase) || hostName.Equals(hostEntry.HostName, StringComparison.OrdinalIgnoreCase) || hostEntry.AddressList.Any(o => o.ToString().Equals(hostName, StringComparison.OrdinalIgnoreCase))))
                return true;
                
            return false;
            
        }
    }
}
