/*
 * Turns a Destination (or a store ID as int) into a display label: "Central" for central-bound
 * traffic, otherwise "Store" plus the destination. The same rule as the single-value conversion of
 * the bridge application's converter of this name (027, MELDADEX.Central.FlashBridge.Application.
 * Converters), which this library cannot reference. Conversion is one way.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using MELDADEX.Communication.Core.Models;

namespace MELDADEX.Central.Communication.Assistant.Converters
{
    public class DestinationNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Destination destination;
            if (value is int)
                destination = Destination.FromString(value.ToString());
            else if (value is Destination)
                destination = (Destination)value;
            else
                return value;

            if (destination.IsToCentral)
                return "Central";

            return $"Store {destination}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
