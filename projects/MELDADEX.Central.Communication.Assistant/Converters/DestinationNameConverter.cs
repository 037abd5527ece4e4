/*
 * Turns a Destination (or a store ID as int) into a display label: "Central" for central-bound
 * traffic, otherwise "Store" plus the destination (the Flash library's GetFriendlyName, as the
 * bridge application's converter of this name uses it; that application cannot be referenced from
 * this library). Conversion is one way.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Flash.Extensions;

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

            return destination.GetFriendlyName();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
