/*
 * Points the SyncGuid-keyed checker at the TransactionEntry table, its rule file and a row query.
 * The query's {0} receives a batch of quoted GUIDs such as 'a','b', so rows are matched by
 * SyncGuid.
 */
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Arguments;
using MELDADEX.Central.Tool.ConsistencyChecker.Common.Models;
using MELDADEX.Communication.Base.Models;
using MELDADEX.Communication.Core;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Framework.Helpers;
using System.Collections.Concurrent;
using System.Data.SqlClient;

namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BusinessLogic
{
    public class TransactionEntryChecker : SyncGuidEntityChecker
    {
        protected override string RuleFile => "RuleFiles\\TransactionEntry.xml";

        protected override string Query => "SELECT * FROM [TransactionEntry] WITH (NOLOCK) WHERE [SyncGuid] in ({0})";

        protected override string TableName => "TransactionEntry";
    }
}
