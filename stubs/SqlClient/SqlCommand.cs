// Stand-in for SQL Server's System.Data.SqlClient over SQLite: the command and its parameters. The
// command text is T-SQL; TSqlBatch runs it statement by statement through the rules in TSqlRules.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Threading;
using System.Threading.Tasks;

namespace System.Data.SqlClient
{
    public sealed class SqlCommand : DbCommand
    {
        private readonly SqlParameterCollection parameters = new SqlParameterCollection();
        public SqlCommand() { }
        public SqlCommand(string cmdText) { CommandText = cmdText; }
        public SqlCommand(string cmdText, SqlConnection connection) : this(cmdText) { Connection = connection; }
        public SqlCommand(string cmdText, SqlConnection connection, SqlTransaction transaction) : this(cmdText, connection) { Transaction = transaction; }
        public override string CommandText { get; set; } = string.Empty;
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        public new SqlConnection Connection { get; set; }
        protected override DbConnection DbConnection { get => Connection; set => Connection = (SqlConnection)value; }
        public new SqlTransaction Transaction { get; set; }
        protected override DbTransaction DbTransaction { get => Transaction; set => Transaction = (SqlTransaction)value; }
        public new SqlParameterCollection Parameters => parameters;
        protected override DbParameterCollection DbParameterCollection => parameters;
        /// <summary>
        /// Does nothing in this stub, because a command has already run to completion by the time
        /// an Execute method returns; the real SqlCommand.Cancel tries to stop a command the server
        /// is still running.
        /// </summary>
        public override void Cancel() { }
        /// <summary>
        /// Does nothing here, while the real Prepare creates a prepared version of the command on
        /// the server.
        /// </summary>
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() => new SqlParameter();
        public new SqlParameter CreateParameter() => new SqlParameter();

        private BatchResult Run()
        {
            if (Connection == null) throw new InvalidOperationException("ExecuteReader: Connection property has not been initialized.");
            if (Connection.State != ConnectionState.Open) throw new InvalidOperationException("ExecuteReader requires an open and available Connection. The connection's current state is closed.");
            if (string.IsNullOrWhiteSpace(CommandText)) throw new InvalidOperationException("ExecuteReader: CommandText property has not been initialized");
            // The real SqlCommand runs stored procedures when CommandType is StoredProcedure; this
            // stub throws SqlException 2812 for any command type other than Text.
            if (CommandType != CommandType.Text) throw new SqlException("The SQL Server stand-in runs only text commands, not stored procedures: " + CommandText, 2812);
            if (Connection.CurrentTransaction != null && Transaction?.Inner == null)
                throw new InvalidOperationException("ExecuteReader requires the command to have a transaction when the connection assigned to the command is in a pending local transaction.  The Transaction property of the command has not been initialized.");
            return new TSqlBatch(Connection, Transaction, parameters).Run(CommandText);
        }

        public override int ExecuteNonQuery() => Run().RecordsAffected;

        public override object ExecuteScalar()
        {
            var result = Run();
            return result.Sets.Count > 0 && result.Sets[0].Rows.Count > 0 ? result.Sets[0].Rows[0][0] : null;
        }

        public new SqlDataReader ExecuteReader() => ExecuteReader(CommandBehavior.Default);

        /// <summary>
        /// Of the behavior flags only CloseConnection is honoured here; SchemaOnly, SingleRow,
        /// SequentialAccess and the rest are ignored, where the real SqlCommand acts on them.
        /// </summary>
        public new SqlDataReader ExecuteReader(CommandBehavior behavior)
            => new SqlDataReader(Run(), (behavior & CommandBehavior.CloseConnection) != 0 ? Connection : null);

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => ExecuteReader(behavior);
        public new Task<SqlDataReader> ExecuteReaderAsync() => ExecuteReaderAsync(CommandBehavior.Default, CancellationToken.None);
        public new Task<SqlDataReader> ExecuteReaderAsync(CancellationToken cancellationToken) => ExecuteReaderAsync(CommandBehavior.Default, cancellationToken);

        public new Task<SqlDataReader> ExecuteReaderAsync(CommandBehavior behavior, CancellationToken cancellationToken)
        {
            // Runs synchronously and ignores the cancellation token, where the real method
            // executes asynchronously and honours cancellation; a failure comes back as a faulted
            // task rather than being thrown.
            try { return Task.FromResult(ExecuteReader(behavior)); }
            catch (Exception ex) { return Task.FromException<SqlDataReader>(ex); }
        }

        protected override async Task<DbDataReader> ExecuteDbDataReaderAsync(CommandBehavior behavior, CancellationToken cancellationToken)
            => await ExecuteReaderAsync(behavior, cancellationToken);
    }

    public sealed class SqlParameter : DbParameter
    {
        private SqlDbType? sqlDbType;
        private string name = string.Empty;
        public SqlParameter() { }
        public SqlParameter(string parameterName, object value) { ParameterName = parameterName; Value = value; }
        public SqlParameter(string parameterName, SqlDbType dbType) { ParameterName = parameterName; SqlDbType = dbType; }
        public SqlParameter(string parameterName, SqlDbType dbType, int size) : this(parameterName, dbType) { Size = size; }
        public SqlDbType SqlDbType { get => sqlDbType ?? SqlTypeMap.Infer(Value); set => sqlDbType = value; }
        internal bool HasExplicitType => sqlDbType.HasValue;
        public override DbType DbType { get => SqlTypeMap.ToDbType(SqlDbType); set => sqlDbType = SqlTypeMap.FromDbType(value); }
        public override void ResetDbType() => sqlDbType = null;
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get => name; set => name = value ?? string.Empty; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; } = string.Empty;
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }

        /// <summary>Setting a System.Data.SqlTypes value stores its CLR value (or DBNull).</summary>
        public object SqlValue
        {
            // Gives back the stored CLR value, such as a string or DBNull, while the real
            // SqlParameter.SqlValue returns the System.Data.SqlTypes form, such as SqlString.
            get => Value;
            set => Value = value is INullable n && n.IsNull ? DBNull.Value
                : value is SqlXml x ? x.Value : value is SqlBinary b ? b.Value : value is SqlString s ? s.Value : value;
        }
    }

    public sealed class SqlParameterCollection : DbParameterCollection
    {
        private readonly List<SqlParameter> items = new List<SqlParameter>();
        internal static string Bare(string name) => (name ?? string.Empty).TrimStart('@');
        public new SqlParameter this[int index] { get => items[index]; set => items[index] = value; }

        public new SqlParameter this[string parameterName]
        {
            get { int i = IndexOf(parameterName); return i >= 0 ? items[i] : throw new IndexOutOfRangeException($"An SqlParameter with ParameterName '{parameterName}' is not contained by this SqlParameterCollection."); }
            set => items[IndexOf(parameterName)] = value;
        }

        public SqlParameter Add(SqlParameter value) { items.Add(value ?? throw new ArgumentNullException(nameof(value))); return value; }
        public SqlParameter Add(string parameterName, SqlDbType sqlDbType) => Add(new SqlParameter(parameterName, sqlDbType));
        public SqlParameter Add(string parameterName, SqlDbType sqlDbType, int size) => Add(new SqlParameter(parameterName, sqlDbType, size));
        public SqlParameter AddWithValue(string parameterName, object value) => Add(new SqlParameter(parameterName, value));
        public override int Add(object value) { Add((SqlParameter)value); return items.Count - 1; }
        public override void AddRange(Array values) { foreach (var v in values) Add(v); }
        public override void Clear() => items.Clear();
        public override bool Contains(object value) => items.Contains(value as SqlParameter);
        public override bool Contains(string value) => IndexOf(value) >= 0;
        public override void CopyTo(Array array, int index) => ((ICollection)items).CopyTo(array, index);
        public override int Count => items.Count;
        public override IEnumerator GetEnumerator() => items.GetEnumerator();
        protected override DbParameter GetParameter(int index) => items[index];
        protected override DbParameter GetParameter(string parameterName) => this[parameterName];
        public override int IndexOf(object value) => items.IndexOf(value as SqlParameter);

        public override int IndexOf(string parameterName)
            => items.FindIndex(p => string.Equals(Bare(p.ParameterName), Bare(parameterName), StringComparison.OrdinalIgnoreCase));

        public override void Insert(int index, object value) => items.Insert(index, (SqlParameter)value);
        public override void Remove(object value) => items.Remove(value as SqlParameter);
        public override void RemoveAt(int index) => items.RemoveAt(index);
        public override void RemoveAt(string parameterName) => items.RemoveAt(IndexOf(parameterName));
        protected override void SetParameter(int index, DbParameter value) => items[index] = (SqlParameter)value;
        protected override void SetParameter(string parameterName, DbParameter value) => items[IndexOf(parameterName)] = (SqlParameter)value;
        public override object SyncRoot => ((ICollection)items).SyncRoot;
    }
}
