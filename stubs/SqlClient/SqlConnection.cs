// Stand-in for SQL Server's System.Data.SqlClient over SQLite: the connection, its connection-string
// builder and its transaction. A database (Initial Catalog / Database) is the SQLite file <name>.db in
// the folder named by the MELDADEX_SQL_DATA environment variable (default: ./sqldata); server, user and
// password are accepted and ignored.
using System.Data.Common;
using System.IO;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    public sealed class SqlConnection : DbConnection
    {
        private string connectionString = string.Empty;
        private SqliteConnection inner;
        public SqlConnection() { }
        public SqlConnection(string connectionString) { ConnectionString = connectionString; }


        public override string ConnectionString
        {
            get => connectionString;
            set
            {
                if (State == ConnectionState.Open) throw new InvalidOperationException("The ConnectionString property cannot be changed while the connection is open.");
                connectionString = value ?? string.Empty;
            }
        }

        public override string Database { get { var c = new SqlConnectionStringBuilder(connectionString).InitialCatalog; return string.IsNullOrEmpty(c) ? "master" : c; } }
        public override string DataSource => new SqlConnectionStringBuilder(connectionString).DataSource;
        public override int ConnectionTimeout => new SqlConnectionStringBuilder(connectionString).ConnectTimeout;
        /// <summary>
        /// Reports SQLite's version, where the real property gives the SQL Server version string.
        /// </summary>
        public override string ServerVersion => "SQLite " + (inner?.ServerVersion ?? string.Empty);
        public override ConnectionState State => inner?.State == ConnectionState.Open ? ConnectionState.Open : ConnectionState.Closed;
        internal SqliteConnection Inner => inner ?? throw new InvalidOperationException("ExecuteReader requires an open and available Connection. The connection's current state is closed.");
        internal SqlTransaction CurrentTransaction { get; set; }

        public override void Open()
        {
            if (State == ConnectionState.Open) throw new InvalidOperationException("The connection was not closed. The connection's current state is open.");
            string database = Database, file = SqlDatabaseSeeder.DatabaseFile(database);
            if (!File.Exists(file))
            {
                if (!database.Equals("master", StringComparison.OrdinalIgnoreCase))
                    throw new SqlException($"Cannot open database \"{database}\" requested by the login. The login failed. (No file {file}.)", 4060);
                Directory.CreateDirectory(SqlDatabaseSeeder.DataFolder);
            }
            // Pooling is turned off, so each Open makes a new SQLite connection; the real
            // SqlConnection pools connections by default.
            inner = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file, Pooling = false, DefaultTimeout = 30 }.ToString());
            inner.Open();
            SqlFunctions.Register(inner);
            using (var pragma = inner.CreateCommand())
            {
                pragma.CommandText = "PRAGMA journal_mode=WAL;";
                pragma.ExecuteNonQuery();
            }
        }

        public override void Close()
        {
            CurrentTransaction = null;
            inner?.Dispose();
            inner = null;
        }

        public override void ChangeDatabase(string databaseName)
        {
            // Unlike the real ChangeDatabase, which requires an open connection and leaves
            // ConnectionString unchanged, this accepts a closed connection, rewrites
            // ConnectionString and reopens only if it was open; the Close in between also drops
            // any pending transaction.
            var builder = new SqlConnectionStringBuilder(connectionString) { InitialCatalog = databaseName };
            bool wasOpen = State == ConnectionState.Open;
            Close();
            connectionString = builder.ConnectionString;
            if (wasOpen) Open();
        }

        public new SqlTransaction BeginTransaction() => (SqlTransaction)BeginDbTransaction(IsolationLevel.Unspecified);
        public new SqlTransaction BeginTransaction(IsolationLevel iso) => (SqlTransaction)BeginDbTransaction(iso);

        /// <summary>
        /// The isolation level is only recorded on the SqlTransaction and not applied to the SQLite
        /// transaction, whereas the real connection sets it on the server.
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
            => CurrentTransaction = new SqlTransaction(this, Inner.BeginTransaction(), isolationLevel);

        public new SqlCommand CreateCommand() => new SqlCommand { Connection = this };
        protected override DbCommand CreateDbCommand() => CreateCommand();

        /// <summary>Only the "Columns" collection (restrictions: catalog, schema, table, column).</summary>
        public override DataTable GetSchema(string collectionName, string[] restrictionValues)
        {
            if (!"Columns".Equals(collectionName, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException($"The requested collection ({collectionName}) is not defined.");
            // Catalog and schema restrictions (positions 0 and 1) are ignored, and the table has
            // only these nine columns, fewer than the real Columns collection returns.
            var command = new SqlCommand("SELECT TABLE_CATALOG, TABLE_SCHEMA, TABLE_NAME, COLUMN_NAME, ORDINAL_POSITION, COLUMN_DEFAULT, IS_NULLABLE, DATA_TYPE, CHARACTER_MAXIMUM_LENGTH FROM INFORMATION_SCHEMA.COLUMNS WHERE (@t IS NULL OR TABLE_NAME = @t) AND (@c IS NULL OR COLUMN_NAME = @c) ORDER BY TABLE_NAME, ORDINAL_POSITION", this, CurrentTransaction);
            command.Parameters.AddWithValue("@t", restrictionValues?.Length > 2 ? (object)restrictionValues[2] ?? DBNull.Value : DBNull.Value);
            command.Parameters.AddWithValue("@c", restrictionValues?.Length > 3 ? (object)restrictionValues[3] ?? DBNull.Value : DBNull.Value);
            var table = new DataTable("Columns");
            using (var reader = command.ExecuteReader()) table.Load(reader);
            return table;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }
    }

    public sealed class SqlTransaction : DbTransaction
    {
        private readonly SqlConnection connection;

        internal SqlTransaction(SqlConnection connection, SqliteTransaction inner, IsolationLevel level)
        {
            this.connection = connection;
            Inner = inner;
            IsolationLevel = level == IsolationLevel.Unspecified ? IsolationLevel.ReadCommitted : level;
        }

        internal SqliteTransaction Inner { get; private set; }
        public new SqlConnection Connection => Inner == null ? null : connection;
        protected override DbConnection DbConnection => Connection;
        public override IsolationLevel IsolationLevel { get; }
        public override void Commit() { Done().Commit(); }
        public override void Rollback() { Done().Rollback(); }

        private SqliteTransaction Done()
        {
            var t = Inner ?? throw new InvalidOperationException("This SqlTransaction has completed; it is no longer usable.");
            Inner = null;
            if (connection.CurrentTransaction == this) connection.CurrentTransaction = null;
            return t;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Inner != null) Done().Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class SqlConnectionStringBuilder : DbConnectionStringBuilder
    {
        private static readonly string[][] Synonyms =
        {
            new[] { "Data Source", "server", "address", "addr", "network address" },
            new[] { "Initial Catalog", "database" },
            new[] { "User ID", "uid", "user" },
            new[] { "Password", "pwd" },
            new[] { "Integrated Security", "trusted_connection" },
            new[] { "Connect Timeout", "connection timeout", "timeout" },
        };

        public SqlConnectionStringBuilder() { }
        public SqlConnectionStringBuilder(string connectionString) { ConnectionString = connectionString ?? string.Empty; }

        private static string Key(string keyword)
        {
            foreach (var group in Synonyms)
                foreach (var name in group)
                    if (name.Equals(keyword, StringComparison.OrdinalIgnoreCase)) return group[0];
            return keyword;
        }

        public override object this[string keyword]
        {
            // Any keyword is accepted, and an unknown one reads as null; the real
            // SqlConnectionStringBuilder throws ArgumentException for a keyword it does not
            // support.
            get => TryGetValue(Key(keyword), out var value) ? value : null;
            set => base[Key(keyword)] = value;
        }

        public override bool ContainsKey(string keyword) => base.ContainsKey(Key(keyword));
        public override bool Remove(string keyword) => base.Remove(Key(keyword));
        public override bool TryGetValue(string keyword, out object value) => base.TryGetValue(Key(keyword), out value);
        private string Text(string key) => this[key]?.ToString() ?? string.Empty;
        public string DataSource { get => Text("Data Source"); set => this["Data Source"] = value; }
        public string InitialCatalog { get => Text("Initial Catalog"); set => this["Initial Catalog"] = value; }
        public string UserID { get => Text("User ID"); set => this["User ID"] = value; }
        public string Password { get => Text("Password"); set => this["Password"] = value; }

        public bool IntegratedSecurity
        {
            get => Text("Integrated Security").ToLowerInvariant() is "true" or "yes" or "sspi";
            set => this["Integrated Security"] = value;
        }

        public int ConnectTimeout
        {
            get => int.TryParse(Text("Connect Timeout"), out var t) ? t : 15;
            set => this["Connect Timeout"] = value;
        }
    }
}
