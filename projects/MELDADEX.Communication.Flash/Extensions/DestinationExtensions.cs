/*
 * Display name of a destination: "Central" for central-bound traffic, otherwise "Store" plus the
 * destination.
 */
using MELDADEX.Communication.Core.Models;

namespace MELDADEX.Communication.Flash.Extensions
{
    public static class DestinationExtensions
    {
        public static string GetFriendlyName(this Destination destination)
        {
            if (destination.IsToCentral)
                return "Central";

            return $"Store {destination}";
        }
    }
}
