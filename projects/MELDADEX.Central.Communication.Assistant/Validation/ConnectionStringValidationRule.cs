/*
 * A WPF binding validation rule that accepts a connection string only if a SQL Server connection
 * can actually be opened with it. Validate delegates to CanConnect, which opens and closes a
 * SqlConnection synchronously, so the check waits on the server or the connection timeout. A
 * failed open yields the resource message for a failed test, while a malformed string surfaces its
 * parser message.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Windows.Controls;
using MELDADEX.Central.Communication.Resources;
using System.Threading.Tasks;
using MELDADEX.Framework.Helpers;

namespace MELDADEX.Central.Communication.Assistant.Validation
{
    public class ConnectionStringValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string connectionString = (string)value;
            try
            {
                if (!CanConnect(connectionString))
                {
                    return new ValidationResult(false, Strings.Message_TestConnectionFail);
                }
            }
            catch (SqlException ex)
            {
                return new ValidationResult(false, ex.Message);
            }
            catch (ArgumentException ex)
            {
                // A malformed string throws ArgumentException from the SqlConnection constructor,
                // which sits outside CanConnect's try, so it lands here and its message is shown.
                return new ValidationResult(false, ex.Message);
            }
            return ValidationResult.ValidResult;
        }       
        
        private async Task<bool> ValidateRoleMember(string connectionString)
        {
            var isRoleMemberCommand = new SqlCommand("SELECT IS_ROLEMEMBER('db_owner')");
            var roleMember = await DataHelpers.ExecuteScalarAsync(connectionString, isRoleMemberCommand);

            var connectionComamnd = new SqlCommand("SELECT CURRENT_USER");
            var userName = await DataHelpers.ExecuteScalarAsync(connectionString, connectionComamnd);

            if (Convert.ToInt32(roleMember) == 0)
            {
                throw new Exception(string.Format("Insufficient database privileges for user {0}, ensure required privileges to user.", userName));
            }

            return true;
        }
        
        private bool CanConnect(string connectionString)
        {
            var connection = new SqlConnection(connectionString);
            try
            {
                connection.Open();
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                // Close only after a successful open; a failed Open leaves the state not Open.
                if (connection.State == ConnectionState.Open)
                {
                    connection.Close();
                }
            }
            return true;
        }
    }
}
