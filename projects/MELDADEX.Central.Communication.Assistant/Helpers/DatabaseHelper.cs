/*
 * Tries to open a SQL connection built by RHSqlConnectionHelper from the given string and returns
 * whether it opened; any failure pops up the exception message and yields false.
 */
using MELDADEX.Central.Communication.Helpers;
using System.Threading.Tasks;
using System.Windows;

namespace MELDADEX.Central.Communication.Assistant.Helpers
{
    public static class DatabaseHelper
    {
        public static async Task<bool> CanConnect(string connectionString)
        {
            var connection = RHSqlConnectionHelper.CreateSqlConnection(connectionString);
            try
            {
                await connection.OpenAsync();
            }
            catch (System.Exception exc)
            {
                MessageBox.Show(exc.Message);
                return false;
            }
            finally
            {
                connection.Close();
            }
            return true;
        }
    }
}
