/*
 * Reads the HQOptions integer from the first HQConfiguration row and tests single bits of it
 * against a CentralConfigurationOption. The connection-string, connection and transaction
 * overloads differ only in how DataHelpers runs the query, and each call queries afresh without
 * caching.
 */
using System;
using System.Data.SqlClient;
using System.Threading.Tasks;
using MELDADEX.Framework.Helpers;

namespace MELDADEX.Central.Communication.Configuration
{
    public static class CentralConfigurationHelper
    {
        private const string GetHQOptionsQuery = @"SELECT TOP(1) [HQOptions] FROM [HQConfiguration]";

        public static async Task<int> GetDBHQOptions(string connectionString)
        {
            var result = await DataHelpers.ExecuteScalarAsync(connectionString, GetHQOptionsQuery);
            // A null result yields 0, so every option then reads as off.
            if (result != null)
            {
                return Convert.ToInt32(result);
            }

            return 0;
        }
        
        public static async Task<int> GetDBHQOptions(SqlConnection connection)
        {
            var result = await DataHelpers.ExecuteScalarAsync(connection, GetHQOptionsQuery);
            if (result != null)
            {
                return Convert.ToInt32(result);
            }

            return 0;
        }
        
        public static async Task<int> GetDBHQOptions(SqlTransaction transaction)
        {
            var result = await DataHelpers.ExecuteScalarAsync(transaction, GetHQOptionsQuery);
            if (result != null)
            {
                return Convert.ToInt32(result);
            }

            return 0;
        }

        public static async Task<bool> GetOptionsValue(SqlTransaction transaction, CentralConfigurationOption option)
        {
            var hqOptions = await GetDBHQOptions(transaction);
            return GetOptionsValue(hqOptions, option);
        }
        
        public static async Task<bool> GetOptionsValue(string connectionString, CentralConfigurationOption option)
        {
            var hqOptions = await GetDBHQOptions(connectionString);
            return GetOptionsValue(hqOptions, option);
        }
                
        public static async Task<bool> GetOptionsValue(SqlConnection connection, CentralConfigurationOption option)
        {
            var hqOptions = await GetDBHQOptions(connection);
            return GetOptionsValue(hqOptions, option);
        }
        

        public static bool GetOptionsValue(int hqOption, CentralConfigurationOption option)
        {
            // Positions 1 to 32 map to bits 0 to 31 and all others return false. C# masks an int
            // shift count to five bits, so position 33 would otherwise read bit 0.
            if (option.BytePosition < 1 || option.BytePosition > 32)
            {
                return false;
            }

            // For hqOption 5 (binary 101), position 3 shifts it to 1 and gives true; position 2
            // shifts it to 2, and 2 & 1 is 0, so the result is false.
            return ((hqOption >> (option.BytePosition - 1)) & 1) == 1;
        }
    }

    /// <summary>
    /// Only BytePosition is read by the helper; OptionName and Value are not used here.
    /// </summary>
    public class CentralConfigurationOption
    {
        public short BytePosition { get; set; }

        public string OptionName { get; set; }

        public bool Value { get; set; }
    }
}
