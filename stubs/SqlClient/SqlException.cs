// Stand-in for SQL Server's System.Data.SqlClient over SQLite: the exception raised for a failed or
// untranslatable statement. Its Message carries the T-SQL statement's text.
using System.Data.Common;

namespace System.Data.SqlClient
{
    public sealed class SqlException : DbException
    {
        internal SqlException(string message, int number, Exception inner = null) : base(message, inner)
        {
            Number = number;
        }

        /// <summary>SQL Server's error number: 208 no such table, 207 no such column, 2627 unique key,
        /// 547 foreign key, 515 NOT NULL, 102 syntax, 4060 no database, 50000 not translatable.</summary>
        public int Number { get; }

        public override string ToString() => $"System.Data.SqlClient.SqlException (0x80131904): {Message}";
    }
}
