using MELDADEX.Communication.Core.Generators;
using MELDADEX.Communication.Core.Helpers;
using System.Data.SqlClient;

#pragma warning disable CS0618 // Type or member is obsolete

namespace MELDADEX.Central.Communication.Generators
{
    public class MELDEZOServerJobGenerator : MELDEZOJobGenerator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MELDEZOServerJobGenerator" /> class.
        /// </summary>
        public MELDEZOServerJobGenerator()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MELDEZOServerJobGenerator" /> class.
        /// </summary>
        /// <param name="foreignKeyHolder">The foreign key holder.</param>
        public MELDEZOServerJobGenerator(ForeignKeyHolder foreignKeyHolder) : base(foreignKeyHolder) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="MELDEZOServerJobGenerator" /> class.
        /// </summary>
        /// <param name="connection">The connection.</param>
        public MELDEZOServerJobGenerator(SqlConnection connection) : base(connection) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="MELDEZOServerJobGenerator"/> class.
        /// </summary>
        /// <param name="transaction">The transaction.</param>
        public MELDEZOServerJobGenerator(SqlTransaction transaction) : base(transaction) { }

        protected override SqlBOGenerator GetSqlBOGenerator(SqlConnection connection)
        {
            return new MELDEZOServerSqlBOGenerator(connection);
        }

        protected override SqlBOGenerator GetSqlBOGenerator(SqlTransaction transaction)
        {
            return new MELDEZOServerSqlBOGenerator(transaction);
        }
    }
}
