/*
 * Checks a connection string for a store database as a WPF binding validation rule. If the base
 * rule's checks pass, it queries the database twice: it rejects a database that has an
 * HQConfiguration table, and it requires a non-zero StoreID in Configuration. Each failure returns
 * a resource message.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

using MELDADEX.Central.Communication.Assistant.Validation;
using MELDADEX.Central.Communication.Resources;
using MELDADEX.Framework.Helpers;

namespace MELDADEX.Central.Communication.Central.Wizard.Validation;

public class StoreConnectionStringValidationRule : ConnectionStringValidationRule
{
    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
        ValidationResult result         = base.Validate(value, cultureInfo);
        string?          connectionString;

        // Pierwsza walidacja wykonana w rodzicu
        if (!result.IsValid)
        {
            return result;
        }

        // Rzutuje parametr na obiekt connectionString
        connectionString = (string)value;

        // Check if config database
        if (DataHelpers.ExecuteScalar(connectionString, "SELECT COUNT(1) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'HQConfiguration'")?.Equals(1) ?? false)
        {
            // A null scalar counts as not found, so only a count equal to 1 rejects the database.
            return new ValidationResult(false, Strings.Message_NotStoreDatabase);
        }

        // Druga walidacja sprawdzenie ze jest zdefiniowany Magazyn
        int storeId = 0;
        // An empty table gives null, which Convert.ToInt32 turns into 0. A query failure is
        // swallowed. Both cases leave storeId at 0 and produce the StoreID message.
        try
        {
            storeId = Convert.ToInt32(DataHelpers.ExecuteScalar(connectionString, "SELECT TOP (1) [StoreID] FROM [Configuration]"));
        }
        catch { }

        // Jezeli nie zdefiniowany magazyn
        if (storeId == 0)
        {
            return new ValidationResult(false, Strings.Message_RequiredStoreID);
        }

        // Zwrócenie wyniku walidacji (sukces)
        return result;
    }
}
