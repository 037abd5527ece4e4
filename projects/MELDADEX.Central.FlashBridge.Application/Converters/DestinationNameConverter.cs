/*
 * Turns a Destination into a display label: "Central" for central-bound traffic, otherwise "Store"
 * plus the destination, with the store's name appended when a store with the same ID is known.
 * Conversion is one way, and both ConvertBack methods return null.
 */
using Newtonsoft.Json;
using MELDADEX.Central.Data.Models;
using MELDADEX.Central.FlashBridge.Components;
using MELDADEX.Communication.Core;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Flash.Extensions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace MELDADEX.Central.FlashBridge.Application.Converters
{
    public class DestinationNameConverter : IMultiValueConverter, IValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // values[0] must be the store list and values[1] a Destination; the list is not read
            // when the destination is central.
            IEnumerable<StoreModel> stores = values[0] as IEnumerable<StoreModel>;
            Destination destination = (Destination)values[1];

            if (destination.IsToCentral)
                return "Central";

            // A destination whose int value is 7 matches the store with ID 7; with no match the
            // name in parentheses is left off.
            StoreModel store = stores.FirstOrDefault(o => o.ID == (int)destination);
            if (store != null)
                return $"Store {destination} ({store.Name})";
            else
                return $"Store {destination}";
        }

        public string Convert(Destination destination, IEnumerable<StoreModel> stores)
        {
            string result = destination.GetFriendlyName();

            StoreModel store = stores.FirstOrDefault(o => o.ID == (int)destination);
            if (store != null)
                result = $"{result} ({store.Name})";

            return result;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Destination destination = new Destination();
            // A boxed int is turned into its text and parsed with Destination.FromString, so 7
            // becomes FromString("7").
            if (value is int)
                destination = Destination.FromString(value.ToString());
            else
                destination = (Destination)value;

            if (destination.IsToCentral)
                return "Central";

            return $"Store {destination}";
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
