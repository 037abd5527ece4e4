/*
 * Hands a SQL connection or transaction straight to the base business-object generator and adds no
 * behaviour of its own.
 */
using MELDADEX.Communication.Core.Generators;
using System.Data.SqlClient;

namespace MELDADEX.Central.Communication.Generators
{
    public class MELDEZOClientSqlBOGenerator : SqlBOGenerator
    {
        public MELDEZOClientSqlBOGenerator(SqlConnection connection) : base(connection)
        {
        }

        public MELDEZOClientSqlBOGenerator(SqlTransaction transaction) : base(transaction)
        {
        }
    }
}
