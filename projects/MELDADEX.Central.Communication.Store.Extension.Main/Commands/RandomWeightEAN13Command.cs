/*
 * Handles the flash command named RandomWeightEAN13. It reads a JSON parameter and writes its code
 * into the CodeRandomWeightEAN13 element of the Configuration XML in ConfigurationExt. It then
 * logs an upload event and returns true.
 */
using System.Linq;
using System.Threading.Tasks;
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Central.Communication.Store.Extension.Main.Arguments;
using Newtonsoft.Json;
using MELDADEX.Central.Communication.Models.Parameters;
using MELDADEX.Central.Communication.Helpers;
using System.Data.SqlClient;

namespace MELDADEX.Central.Communication.Store.Extension.Main.Commands
{
    public class RandomWeightEAN13Command : MELDADEXFlashCommandProcessor<RandomWeightEAN13CommandInitArgument>
    {
        private string codeRandomWeightEAN13 { get; set; }

        public override string CommandName => "RandomWeightEAN13";

        protected override async Task<bool> OnProcess(string parameter)
        {
            var parameterData = JsonConvert.DeserializeObject<RandomWeightEAN13Parameter>(parameter);

            // If the JSON is the literal null, no database work is done, but the event below is
            // still logged and true is still returned.
            if (parameterData != null)
            {
                this.codeRandomWeightEAN13 = parameterData.CodeRandomWeightEAN13;

                using (var sqlConnection = RHSqlConnectionHelper.CreateSqlConnection(ConnectionString))
                {
                    // The batch runs in three steps. First, an element that exists but has no text
                    // is deleted, so the replace step only meets elements with a text node.
                    // Second, the text is replaced wherever the element exists. Third, the insert
                    // runs only if @@ROWCOUNT, which counts rows from the replace alone, is 0. For
                    // example, a row holding an empty CodeRandomWeightEAN13 element is deleted in
                    // step one, matches nothing in step two, and gets a new element in step three.
                    var myCommand = new SqlCommand(@" DECLARE @newCodeRandomWeightEAN13 VARCHAR(MAX) = @codeRandomWeightEAN13;
                                    UPDATE ConfigurationExt
                                    SET XmlData.modify('delete /Configuration/CodeRandomWeightEAN13')
                                    WHERE XmlData.exist('/Configuration/CodeRandomWeightEAN13') = 1 and XmlData.exist('/Configuration/CodeRandomWeightEAN13/text()') = 0;

                                    UPDATE ConfigurationExt
                                    SET XmlData.modify('replace value of (/Configuration/CodeRandomWeightEAN13/text())[1] with sql:variable(""@newCodeRandomWeightEAN13"")')
                                    WHERE XmlData.exist('/Configuration/CodeRandomWeightEAN13') = 1;
                                    
                                    IF @@ROWCOUNT = 0
                                    BEGIN
                                        UPDATE ConfigurationExt
                                        SET XmlData.modify('insert <CodeRandomWeightEAN13>{sql:variable(""@newCodeRandomWeightEAN13"")}</CodeRandomWeightEAN13> into (/Configuration)[1]')
                                        WHERE XmlData.exist('/Configuration/CodeRandomWeightEAN13') = 0;
                                    END", sqlConnection);
                    // A null code is sent as an empty string.
                    myCommand.Parameters.AddWithValue("@codeRandomWeightEAN13", this.codeRandomWeightEAN13 ?? string.Empty);

                    sqlConnection.Open();
                    myCommand.ExecuteNonQuery();
                    sqlConnection.Close();
                }
            }

            // This runs whether or not the update ran.
            this.Logger.Event(MELDADEX.Communication.Core.Models.Destination.Central, this.InitArgument.FlashContext.CurrentDestination, "Uploaded RandomWeightEAN13 code from Central.");

            return true;
        }
    }
}
