/*
 * Keeps the base job generator's four construction modes: no arguments or a foreign key holder
 * leave SQL auto-fill off, while a connection or transaction turns it on.
 */
using MELDADEX.Communication.Core.Helpers;
using System.Data.SqlClient;

namespace MELDADEX.Central.Communication.Generators
{
    public class MELDEZOClientJobGenerator : MELDEZOJobGenerator
    {
        public MELDEZOClientJobGenerator()
        {
        }

        public MELDEZOClientJobGenerator(ForeignKeyHolder foreignKeyHolder) : base(foreignKeyHolder) { }

        public MELDEZOClientJobGenerator(SqlConnection connection) : base(connection) { }

        public MELDEZOClientJobGenerator(SqlTransaction transaction) : base(transaction) { }
    }
}
