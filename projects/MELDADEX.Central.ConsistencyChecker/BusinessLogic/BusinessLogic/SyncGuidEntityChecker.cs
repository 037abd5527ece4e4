/*
 * Compares records keyed by SyncGuid. GetExistIds reads the local Guids and sends them to
 * CompareMissingGuid, and the Guids that come back are handed to the BoWorker as the ones to
 * resend.
 */
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BoBuilders;
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Models;
using MELDADEX.Central.Tool.ConsistencyChecker.Common.Helpers;
using MELDADEX.Central.Tool.ConsistencyChecker.Common.Models;
using MELDADEX.Framework.Helpers;
using System;

namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BusinessLogic
{
    public abstract class SyncGuidEntityChecker : EntityChecker<SyncGuidCheckerModel, Guid, SyncGuidBoWorkerData>
    {
        protected override string CheckMissingApi
        {
            get
            {
                return "CompareMissingGuid";
            }
        }

        /// <summary>
        /// With SyncAll set, every row of the table is read. Otherwise the table name is looked up
        /// in TableHelper.TableInfos for its time column, and rows are kept from FromDate to
        /// ToDate, both ends included.
        /// </summary>
        protected override SyncGuidCheckerModel GetExistIds(SyncGuidCheckerModel model)
        {
            var commandText = $"SELECT [SyncGuid] FROM [{this.TableName}]";

            if (!this.SyncAll)
            {
                var tableInfo = TableHelper.TableInfos[this.TableName];

                commandText += $" WHERE [{tableInfo.TimeColumn}] >= '{SqlValueHelper.ToSQLString(model.FromDate)}' " +
                               $"AND  [{tableInfo.TimeColumn}] <= '{SqlValueHelper.ToSQLString(model.ToDate)}' ";
            }

            model.IdCollection = DataHelpers.ExecuteQuery<Guid>(this.ConnectionString, commandText);

            return model;
        }

        protected override BoBuilder OnGetBoBuilder()
        {
            return new SyncguidBoBuilder();
        }
    }
}
