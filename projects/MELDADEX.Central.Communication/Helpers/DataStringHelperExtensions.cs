/*
 * The DataStringHelper overloads DataFactory calls, added as static extension members because
 * DataStringHelper lives in the Core library. Both wrap the payload in a DataRootObject carrying the
 * original SyncGuid, the form BusinessObject.ParseDataString and the BO processor read back.
 */
using System;
using MELDADEX.Communication.Core.Helpers;
using MELDADEX.Communication.Core.Models;
using Newtonsoft.Json;

namespace MELDADEX.Central.Communication.Helpers
{
    public static class DataStringHelperExtensions
    {
        extension(DataStringHelper)
        {
            public static string Compress(BusinessObject businessObject, Guid syncGuid)
            {
                return DataStringHelper.Compress(DataStringHelper.GetBOJson(DataStringHelper.SerializeBusinessObject(businessObject), syncGuid));
            }

            public static string CompressCommand(string commandName, BusinessCommandParameter commandParameter, Guid syncGuid)
            {
                var command = JsonConvert.SerializeObject(new BusinessCommand { CommandName = commandName, CommandParameter = JsonConvert.SerializeObject(commandParameter) });
                return DataStringHelper.Compress(JsonConvert.SerializeObject(new DataRootObject
                {
                    Data = command,
                    OriginalSyncGuid = syncGuid,
                    DataRootType = DataRootType.Command
                }));
            }
        }
    }
}
