/*
 * Runs SQL Server commands through ADO.NET and turns a model's public properties into
 * parameterised INSERT, UPDATE, IF EXISTS upsert and DELETE statements. Each public operation
 * comes in two forms: one takes a connection string and opens and disposes its own connection, and
 * one takes a connection or transaction and uses the caller's. The CRUD methods first read the
 * table's columns from the server schema and match them to model properties by lower-cased name.
 * They then build the statement text once and refill its parameters for each model. After inserts
 * and upserts, the scalar result is parsed as an int and written back to the model's key property.
 */
namespace MELDADEX.Framework.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;
    using MELDADEX.Framework.Models;

    /// <summary>
    /// Has no instance state. The only state shared between calls is the per-type property cache
    /// that Map fills.
    /// </summary>
    public static class DataHelpers
    {
        /// <summary>
        /// Cache from a model type to its writable public properties. Map fills it the first time
        /// it sees a type and reuses the list for every later query into that type. It is static,
        /// so every caller in the process shares it.
        /// </summary>
        private static Dictionary<Type, List<PropertyInfo>> propertyDict = new Dictionary<Type, List<PropertyInfo>>();

        private static string[] sqlKeywords = new string[]
        {
            "open",
            "shift",
            "close",
            "count"
        };

        #region ExecuteNonQueryAsync

        /// <summary>
        /// The plain-text overloads in this region wrap the query in a SqlCommand with no
        /// parameters and then defer to the matching SqlCommand overload.
        /// </summary>
        public static async Task<int> ExecuteNonQueryAsync(string connectionString, string query)
        {
            return await ExecuteNonQueryAsync(connectionString, new SqlCommand(query));
        }

        /// <summary>
        /// Owns the connection: it is opened for this one call and disposed when the using block
        /// exits, including when execution throws. The result is the driver's rows-affected count,
        /// which is -1 for statements that report no count.
        /// </summary>
        public static async Task<int> ExecuteNonQueryAsync(string connectionString, SqlCommand sqlCommand)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                sqlCommand.Connection = conn;
                await conn.OpenAsync();

                return await sqlCommand.ExecuteNonQueryAsync();
            }
        }

        public static async Task<int> ExecuteNonQueryAsync(SqlTransaction transaction, string query)
        {
            return await ExecuteNonQueryAsync(transaction, new SqlCommand(query));
        }

        public static async Task<int> ExecuteNonQueryAsync(SqlTransaction transaction, SqlCommand sqlCommand)
        {
            // Both the connection and the transaction must be set on the command. SqlClient
            // refuses to run a command on a connection with a pending local transaction unless the
            // command is enlisted in it. The transaction's connection is expected to be open
            // already.
            sqlCommand.Connection = transaction.Connection;
            sqlCommand.Transaction = transaction;
            return await sqlCommand.ExecuteNonQueryAsync();
        }

        public static async Task<int> ExecuteNonQueryAsync(SqlConnection connection, string query)
        {
            return await ExecuteNonQueryAsync(connection, new SqlCommand(query));
        }

        public static async Task<int> ExecuteNonQueryAsync(SqlConnection connection, SqlCommand sqlCommand)
        {
            // Unlike the Query and Scalar connection overloads, this one never opens the
            // connection, so the caller must pass an open one.
            sqlCommand.Connection = connection;
            return await sqlCommand.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Declares one parameter per DataTable column, named exactly after the column and typed by
        /// the GetSqlDbType extension. The query text must therefore use placeholders that match
        /// the column names.
        /// </summary>
        public static async Task<int> ExecuteNonQueryAsync(string connectionString, string query, DataTable dataTable)
        {
            var sqlCommand = new SqlCommand(query);
            foreach (DataColumn column in dataTable.Columns)
            {
                sqlCommand.Parameters.Add(new SqlParameter(column.ColumnName, column.DataType.GetSqlDbType()));
            }

            return await ExecuteNonQueryAsync(connectionString, sqlCommand, dataTable);
        }

        public static async Task<int> ExecuteNonQueryAsync(string connectionString, SqlCommand sqlCommand, DataTable dataTable)
        {
            // Opens a connection just for the batch; every row runs on it, and it is disposed
            // after the last row.
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                sqlCommand.Connection = conn;
                await conn.OpenAsync();

                return await ExecuteNonQueryAsync(sqlCommand, dataTable);
            }
        }

        /// <summary>
        /// Reuses one command for every row: it overwrites the parameter values and executes again.
        /// For example, three rows whose statements each touch one record return 3. An empty table
        /// executes nothing and returns 0.
        /// </summary>
        public static async Task<int> ExecuteNonQueryAsync(SqlCommand sqlCommand, DataTable dataTable)
        {
            int recordsAffected = 0;
            foreach (DataRow row in dataTable.Rows)
            {
                foreach (DataColumn column in dataTable.Columns)
                {
                    // Looks each parameter up by column name, so a command passed in directly must
                    // already hold a parameter for every column, or the indexer throws. A DBNull
                    // cell is passed through unchanged as the value.
                    sqlCommand.Parameters[column.ColumnName].Value = row[column];
                }

                // Adds up the counts rather than keeping the last one. A row whose statement
                // reports -1 lowers the total by one.
                recordsAffected = recordsAffected + await sqlCommand.ExecuteNonQueryAsync();
            }

            return recordsAffected;
        }

        #endregion ExecuteNonQueryAsync

        #region QueryAsync

        /// <summary>
        /// The QueryAsync family returns only the first column of each row, read as T.
        /// </summary>
        public static async Task<List<T>> QueryAsync<T>(string connectionString, string query)
        {
            return await QueryAsync<T>(connectionString, new SqlCommand(query));
        }

        public static async Task<List<T>> QueryAsync<T>(string connectionString, SqlCommand sqlCommand)
        {
            // This overload does not open the connection itself. The SqlConnection overload it
            // calls sees the Closed state and opens it, and the using block here closes it
            // afterwards.
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                return await QueryAsync<T>(conn, sqlCommand);
            }
        }

        public static async Task<List<T>> QueryAsync<T>(SqlConnection connection, string query)
        {
            return await QueryAsync<T>(connection, new SqlCommand(query));
        }

        public static async Task<List<T>> QueryAsync<T>(SqlConnection connection, SqlCommand sqlCommand)
        {
            // When the connection is supplied by the caller and already open, it is reused and
            // left open on return. Only a closed connection is opened here.
            sqlCommand.Connection = connection;

            if (connection.State == ConnectionState.Closed)
            {
                await connection.OpenAsync();
            }

            List<T> result = new List<T>();

            using (SqlDataReader dataReader = await sqlCommand.ExecuteReaderAsync())
            {
                while (await dataReader.ReadAsync())
                {
                    // GetFieldValue<T> needs the column's CLR type to match T: for example, an int
                    // column read as long throws InvalidCastException. A NULL cell throws
                    // SqlNullValueException rather than giving a default. Columns after the first
                    // are ignored.
                    result.Add(dataReader.GetFieldValue<T>(0));
                }
            }

            return result;
        }

        public static async Task<List<T>> QueryAsync<T>(SqlTransaction transaction, string query)
        {
            return await QueryAsync<T>(transaction, new SqlCommand(query));
        }

        public static async Task<List<T>> QueryAsync<T>(SqlTransaction transaction, SqlCommand sqlCommand)
        {
            List<T> result = new List<T>();

            // Runs on the transaction's connection without checking its state, so that connection
            // must already be open.
            sqlCommand.Connection = transaction.Connection;
            sqlCommand.Transaction = transaction;

            using (SqlDataReader dataReader = await sqlCommand.ExecuteReaderAsync())
            {
                while (await dataReader.ReadAsync())
                {
                    result.Add(dataReader.GetFieldValue<T>(0));
                }
            }

            return result;
        }

        #endregion QueryAsync

        #region ExecuteQuery (Will be depreciated)

        /// <summary>
        /// Synchronous form of the single-column query, with the same first-column-only reading and
        /// the same open-if-closed handling of the connection.
        /// </summary>
        public static List<T> ExecuteQuery<T>(SqlConnection connection, SqlCommand command)
        {
            List<T> resultList = new List<T>();

            // The null check comes before any use of the command, so a null command fails with a
            // named argument instead of a NullReferenceException.
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            command.Connection = connection;

            try
            {
                // A caller's open connection is reused and stays open afterwards; only a closed
                // one is opened here.
                if (connection.State == ConnectionState.Closed)
                {
                    connection.Open();
                }

                using (var dataReader = command.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        resultList.Add(dataReader.GetFieldValue<T>(0));
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return resultList;
        }

        public static List<T> ExecuteQuery<T>(string connectionString, SqlCommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            // Opens its own connection before delegating, so the inner overload finds it open and
            // skips opening. The finally block and the using block both close it, whether the
            // query succeeds or throws.
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();

                try
                {
                    return ExecuteQuery<T>(connection, command);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    connection.Close();
                }
            }
        }

        public static List<T> ExecuteQuery<T>(string connectionString, string query)
        {
            SqlCommand cmd = new SqlCommand(query);
            return ExecuteQuery<T>(connectionString, cmd);
        }

        #endregion

        #region Map (will be depreciated)

        /// <summary>
        /// The Map family builds one new T per result row and copies each column into the writable
        /// property with the same name, ignoring case. The public overloads only attach a
        /// connection or transaction before calling the private core overload.
        /// </summary>
        public static Task<List<T>> Map<T>(string connectionString, string query) where T : new()
        {
            return Map<T>(connectionString, new SqlCommand(query));
        }

        public static Task<List<T>> Map<T>(SqlConnection connection, string query) where T : new()
        {
            return Map<T>(connection, new SqlCommand(query));
        }

        public static async Task<List<T>> Map<T>(string connectionString, SqlCommand sqlCommand) where T : new()
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                // Opens the new connection before delegating, because the connection overload of
                // Map does not open it. The using block disposes it once the list is fully built.
                await conn.OpenAsync();
                return await Map<T>(conn, sqlCommand);
            }
        }

        public static async Task<List<T>> Map<T>(SqlConnection connection, SqlCommand sqlCommand) where T : new()
        {
            // Attaches the connection without opening it, so the caller must pass an open
            // connection.
            sqlCommand.Connection = connection;
            return await Map<T>(sqlCommand);
        }

        public static async Task<List<T>> Map<T>(SqlTransaction transaction, string query) where T : new()
        {
            return await Map<T>(transaction, new SqlCommand(query));
        }

        public static async Task<List<T>> Map<T>(SqlTransaction transaction, SqlCommand sqlCommand) where T : new()
        {
            // Sets both the transaction and its connection, for the same reason as the transaction
            // overloads above; the transaction's connection must already be open.
            sqlCommand.Transaction = transaction;
            sqlCommand.Connection = transaction.Connection;
            return await Map<T>(sqlCommand);
        }

        /// <summary>
        /// Reads only the first result set. An empty result returns an empty list and does not
        /// touch the property cache.
        /// </summary>
        private static async Task<List<T>> Map<T>(SqlCommand sqlCommand) where T : new()
        {
            List<T> result = new List<T>();

            using (SqlDataReader dataReader = await sqlCommand.ExecuteReaderAsync())
            {
                if (dataReader.HasRows)
                {

                    // Lower-cases the reader's column names so they can be matched without regard
                    // to case. For example, columns "OrderID" and "Total" become "orderid" and
                    // "total".
                    List<string> dataReaderColumns = dataReader.GetSchemaTable().Rows.Cast<DataRow>().Select(row => (row["ColumnName"] as string).ToLower()).ToList();
                    Type type = typeof(T);
                    // Only writable public properties are cached. A property with a getter only
                    // never receives a value, even when a column of the same name exists.
                    List<PropertyInfo> typeProps;
                    lock (propertyDict)
                    {
                        if (!propertyDict.TryGetValue(type, out typeProps))
                        {
                            typeProps = type.GetProperties().Where(pInfo => pInfo.CanWrite).ToList();
                            propertyDict[type] = typeProps;
                        }
                    }

                    // Keeps the properties that have a matching column. This filter is computed
                    // once per query, not once per row. For example, a model with OrderID, Total
                    // and Note against columns orderid and total maps only OrderID and Total.
                    List<PropertyInfo> props = typeProps.Where(pInfo => dataReaderColumns.Contains((pInfo.Name).ToLower())).ToList();

                    while (await dataReader.ReadAsync())
                    {
                        // A new instance is created for every row, which is why T needs a
                        // parameterless constructor.
                        T item = new T();

                        foreach (var prop in props)
                        {
                            // Reads the value by the property's own name, so the reader's name
                            // lookup finds the column even when its case differs from the
                            // property's.
                            object val = dataReader[prop.Name];
                            // The column index is found in the lower-cased list so that the SQL
                            // type name can be checked. For a property kept by the filter above,
                            // it is always 0 or more.
                            int propColumnIndex = dataReaderColumns.IndexOf(prop.Name.ToLower());

                            // SQL Server reports rowversion columns as "timestamp". Their value is
                            // a byte array, which needs its own conversion.
                            if (propColumnIndex >= 0 && dataReader.GetDataTypeName(propColumnIndex) == "timestamp")
                            {
                                // A ulong property gets the big-endian bytes as a number. Any
                                // other property type goes through ChangeType with the raw byte
                                // array.
                                if (prop.PropertyType == typeof(UInt64)) prop.SetValue(item, TimeStampToULong(val), null);
                                else prop.SetValue(item, ChangeType(val, prop.PropertyType), null);
                            }
                            else if (prop.PropertyType.BaseType?.FullName == "System.Enum" && !Convert.IsDBNull(val))
                            {
                                // The raw reader value is assigned to the enum property without
                                // conversion, so its boxed type must be one that reflection
                                // accepts for that enum.
                                prop.SetValue(item, val, null);
                            }
                            else if (Convert.IsDBNull(val))
                            {
                                // Whatever the property's type, a DBNull column always passes a
                                // null here, because the condition is true inside this branch.
                                // Reflection turns null into the zero value for a non-nullable
                                // value type: an int property reads 0, and a bool property reads
                                // false.
                                bool? setValue = Convert.IsDBNull(val) ? (System.Boolean?)null : (System.Boolean?)val;

                                prop.SetValue(item, setValue, null);
                            }
                            else if (val.GetType().ToString() == "System.DateTime")
                            {
                                // A DateTime value is assigned as it is, and also suits a
                                // DateTime? property.
                                DateTime? setValue = Convert.IsDBNull(val) ? (System.DateTime?)null : (System.DateTime?)val;
                                prop.SetValue(item, setValue, null);
                            }
                            else if (val.GetType() == typeof(string))
                            {
                                // Removes trailing spaces, so a char(10) value "abc" padded to
                                // "abc       " is stored as "abc". Leading spaces are kept.
                                prop.SetValue(item, (val == null ? (String)null : val.ToString()).TrimEnd(), null);
                            }
                            else
                            {
                                // Every other value type goes through the ChangeTypeExtension
                                // helper, which is given the property's declared type.
                                prop.SetValue(item, ChangeTypeExtension.ChangeType(val, prop.PropertyType), null);
                            }
                        }

                        result.Add(item);
                    }
                }
            }

            return result;
        }

        #endregion

        #region ExecuteScalar Async

        public static Task<object> ExecuteScalarAsync(string connectionString, string query)
        {
            // The ExecuteScalarAsync family returns the first column of the first row: null when
            // there are no rows, and DBNull.Value when that cell is NULL.
            return ExecuteScalarAsync(connectionString, new SqlCommand(query));
        }

        public static async Task<object> ExecuteScalarAsync(string connectionString, SqlCommand sqlCommand)
        {
            // Opens and disposes its own connection around the single scalar call.
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                sqlCommand.Connection = conn;
                await conn.OpenAsync();

                return await sqlCommand.ExecuteScalarAsync();
            }
        }
        public static Task<object> ExecuteScalarAsync(SqlConnection connection, string query)
        {
            return ExecuteScalarAsync(connection, new SqlCommand(query));
        }

        public static async Task<object> ExecuteScalarAsync(SqlConnection connection, SqlCommand sqlCommand)
        {
            sqlCommand.Connection = connection;

            // Opens the connection only if it is closed. A caller's open connection is reused and
            // stays open.
            if (connection.State == ConnectionState.Closed)
            {
                await connection.OpenAsync();
            }

            return await sqlCommand.ExecuteScalarAsync();
        }

        public static Task<object> ExecuteScalarAsync(SqlTransaction transaction, string query)
        {
            return ExecuteScalarAsync(transaction, new SqlCommand(query));
        }

        public static async Task<object> ExecuteScalarAsync(SqlTransaction transaction, SqlCommand sqlCommand)
        {
            // Uses the transaction's connection as it is, so that connection must already be open.
            sqlCommand.Connection = transaction.Connection;
            sqlCommand.Transaction = transaction;
            return await sqlCommand.ExecuteScalarAsync();
        }

        /// <summary>
        /// The batch form runs every command without a transaction and discards the scalar results.
        /// </summary>
        public static async Task ExecuteScalarAsync(string connectionString, IEnumerable<SqlCommand> sqlCommands)
        {
            await ExecuteScalarAsync(connectionString, sqlCommands, false);
        }

        /// <summary>
        /// One connection is shared by the whole batch. With useTransaction, every command is
        /// enlisted in one transaction.
        /// </summary>
        public static async Task ExecuteScalarAsync(string connectionString, IEnumerable<SqlCommand> sqlCommands, bool useTransaction)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                await connection.OpenAsync();
                if (useTransaction)
                {
                    using (var transaction = connection.BeginTransaction())
                    {
                        await ExecuteScalarAsync(transaction, sqlCommands);
                        // Commit is reached only when every command has succeeded. If any command
                        // throws, disposing the uncommitted transaction rolls back the commands
                        // that already ran.
                        transaction.Commit();
                    }
                }
                else
                {
                    await ExecuteScalarAsync(connection, sqlCommands);
                }
            }
        }

        /// <summary>
        /// Opens a closed connection with the blocking Open rather than OpenAsync. The commands
        /// then run in enumeration order, and each one must finish before the next starts.
        /// </summary>
        public static async Task ExecuteScalarAsync(SqlConnection connection, IEnumerable<SqlCommand> sqlCommands)
        {
            if (connection.State == ConnectionState.Closed)
            {
                connection.Open();
            }

            foreach (var sqlCommand in sqlCommands)
            {
                sqlCommand.Connection = connection;
                // The scalar result of each command is thrown away; only side effects and
                // exceptions matter here.
                await sqlCommand.ExecuteScalarAsync();
            }
        }

        public static async Task ExecuteScalarAsync(SqlTransaction transaction, IEnumerable<SqlCommand> sqlCommands)
        {
            foreach (var sqlCommand in sqlCommands)
            {
                // Every command is enlisted in the same transaction, so the caller decides whether
                // the whole batch is committed or rolled back.
                sqlCommand.Connection = transaction.Connection;
                sqlCommand.Transaction = transaction;
                await sqlCommand.ExecuteScalarAsync();
            }
        }

        #endregion ExecuteScalarAsync

        #region ExecuteScalar

        /// <summary>
        /// The synchronous ExecuteScalar family mirrors the async one overload for overload,
        /// including which overloads open the connection and which expect it open.
        /// </summary>
        public static object ExecuteScalar(string connectionString, string query)
        {
            return ExecuteScalar(connectionString, new SqlCommand(query));
        }

        public static object ExecuteScalar(string connectionString, SqlCommand sqlCommand)
        {
            // Owns its connection: it is opened here and disposed when the scalar has been read or
            // the call throws.
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                sqlCommand.Connection = conn;
                conn.Open();

                return sqlCommand.ExecuteScalar();
            }
        }

        public static object ExecuteScalar(SqlConnection connection, string query)
        {
            return ExecuteScalar(connection, new SqlCommand(query));
        }

        public static object ExecuteScalar(SqlConnection connection, SqlCommand sqlCommand)
        {
            sqlCommand.Connection = connection;

            // Only a closed connection is opened, so a caller's open connection is reused and not
            // closed afterwards.
            if (connection.State == System.Data.ConnectionState.Closed)
            {
                connection.Open();
            }

            return sqlCommand.ExecuteScalar();
        }

        public static object ExecuteScalar(SqlTransaction transaction, string query)
        {
            return ExecuteScalar(transaction, new SqlCommand(query));
        }

        public static object ExecuteScalar(SqlTransaction transaction, SqlCommand sqlCommand)
        {
            // Sets both connection and transaction, because SqlClient rejects a command on a
            // connection that has a pending transaction the command is not enlisted in.
            sqlCommand.Connection = transaction.Connection;
            sqlCommand.Transaction = transaction;

            return sqlCommand.ExecuteScalar();
        }

        public static void ExecuteScalar(string connectionString, IEnumerable<SqlCommand> sqlCommands)
        {
            ExecuteScalar(connectionString, sqlCommands, false);
        }

        /// <summary>
        /// Opens one connection for the batch. With useTransaction, all commands share one
        /// transaction, committed only if none throws.
        /// </summary>
        public static void ExecuteScalar(string connectionString, IEnumerable<SqlCommand> sqlCommands, bool useTransaction)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                if (useTransaction)
                {
                    using (var transaction = connection.BeginTransaction())
                    {
                        ExecuteScalar(transaction, sqlCommands);
                        // An exception from any command skips Commit, and disposing the
                        // transaction then rolls back everything in the batch.
                        transaction.Commit();
                    }
                }
                else
                {
                    ExecuteScalar(connection, sqlCommands);
                }
            }
        }

        public static void ExecuteScalar(SqlConnection connection, IEnumerable<SqlCommand> sqlCommands)
        {
            if (connection.State == System.Data.ConnectionState.Closed)
            {
                connection.Open();
            }

            // Runs in enumeration order and ignores each scalar result.
            foreach (var sqlCommand in sqlCommands)
            {
                sqlCommand.Connection = connection;
                sqlCommand.ExecuteScalar();
            }
        }

        public static void ExecuteScalar(SqlTransaction transaction, IEnumerable<SqlCommand> sqlCommands)
        {
            foreach (var sqlCommand in sqlCommands)
            {
                // Each command is moved onto the transaction's connection and enlisted before it
                // runs.
                sqlCommand.Connection = transaction.Connection;
                sqlCommand.Transaction = transaction;
                sqlCommand.ExecuteScalar();
            }
        }

        #endregion ExecuteScalar

        #region Common DataMapping

        /// <summary>
        /// Converts a SQL TIMESTAMP to a ulong
        /// </summary>
        /// <param name="timeStamp"></param>
        /// <returns></returns>
        public static ulong TimeStampToULong(object timeStamp)
        {
            // Anything that is not a non-empty byte array, including null, DBNull and an empty
            // array, falls through to 0.
            if (timeStamp != null && timeStamp is byte[] && (timeStamp as byte[]).Length > 0) //  Contains data
            {
                byte[] bytes = timeStamp as byte[];
                // Array.Reverse works in place, so the caller's byte array is left reversed after
                // this call. Reversing turns SQL Server's big-endian order into the little-endian
                // order BitConverter reads on x86.
                Array.Reverse(bytes); // Reverses data to ulong
                // Reads the first 8 bytes. For example, rowversion bytes 00 00 00 00 00 00 07 D1
                // reverse to D1 07 00 … and give 2001. An array shorter than 8 bytes makes
                // BitConverter throw.
                return BitConverter.ToUInt64(bytes, 0);
            }

            return 0; // Empty
        }

        /// <summary>
        /// Unwraps Nullable&lt;T&gt; before calling Convert.ChangeType, which cannot target
        /// Nullable&lt;T&gt; directly. For example, converting 5 to long? becomes a conversion to
        /// long and returns 5L.
        /// </summary>
        private static object ChangeType(object value, Type conversion)
        {
            var t = conversion;

            if (t.IsGenericType && t.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
            {
                // For a nullable target, a null input returns null instead of calling
                // Convert.ChangeType.
                if (value == null)
                {
                    return null;
                }

                t = Nullable.GetUnderlyingType(t);
            }

            // A non-nullable target goes straight to Convert.ChangeType. Any input that does not
            // implement IConvertible throws InvalidCastException here.
            return Convert.ChangeType(value, t);
        }

        #endregion

        #region Insert into database

        /// <summary>
        /// Insert LIST of data into database
        /// Based on SourceModel's type, will automatically create a SQL insert Query based on mappings
        /// between database column and source model property
        /// Please refer to the datatype mapping between database column and C#
        /// </summary>
        /// <param name="connectionString">SQL server connection string</param>
        /// <param name="sourceModels">List of input model</param>
        /// <param name="tableName">destination table name</param>
        /// <param name="ignoreColumns">columns doesn't want to insert</param>
        /// <param name="shouldInsertKey">
        /// if source model contains Primary Key(Identity Property)
        /// this flag decides it should be inserted or not
        /// </param>
        /// <returns>return true if it successfully inserts the data</returns>
        public static async Task<bool> InsertMultipleData<T>(string connectionString, List<T> sourceModels, string tableName,
                                                                       List<string> ignoreColumns = null, bool shouldInsertKey = false)
        {
            // A null or empty list counts as success, and no connection is opened.
            if (sourceModels == null || !sourceModels.Any())
            {
                return true;
            }

            using (var cn = new SqlConnection(connectionString))
            {
                // Opens one connection and uses it for every insert in the list; it is disposed
                // when the method returns.
                await cn.OpenAsync();
                return await InsertMultipleData<T>(cn, sourceModels, tableName, ignoreColumns, shouldInsertKey);
            }
        }

        /// <summary>
        /// Insert LIST of data into database after Update
        /// Based on SourceModel's type, will automatically create a SQL insert Query based on mappings
        /// between database column and source model property
        /// Please refer to the datatype mapping between database column and C#
        /// </summary>
        /// <param name="SqlConnection">SQL Connection</param>
        /// <param name="sourceModels">List of input model</param>
        /// <param name="tableName">destination table name</param>
        /// <param name="ignoreColumns">columns doesn't want to insert</param>
        /// <param name="shouldInsertKey">
        /// if source model contains Primary Key(Identity Property)
        /// this flag decides it should be inserted or not
        /// </param>
        /// <returns>return true if it successfully inserts the data</returns>
        public static async Task<bool> InsertMultipleData<T>(SqlConnection sqlConnection, List<T> sourceModels, string tableName,
                                                                       List<string> ignoreColumns = null, bool shouldInsertKey = false)
        {
            // A null or empty list returns true without reading the schema.
            if (sourceModels == null || !sourceModels.Any())
            {
                return true;
            }

            // Takes the mapping type from the runtime type of the first element, not from T, so a
            // list typed as a base class maps the first element's derived properties.
            Type modelType = sourceModels.First().GetType();
            // With shouldInsertKey false, the key property is left out of the mapping, so the
            // identity column is not written and the server generates it.
            Dictionary<PropertyInfo, DataMappingColumn>
                properties = GetColumnMapping(sqlConnection, modelType, tableName, ignoreColumns, shouldInsertKey);

            // ***** SET THE KEY BACK TO EACH OF THE MODEL *****
            // Get the key property name
            string keyColumnName = shouldInsertKey ? string.Empty : modelType.GetKeyPropertyName();
            // The write-back target is resolved once for the whole list, and only when the key is
            // not being inserted. A key that is read-only or not an int is dropped, so nothing is
            // written back.
            PropertyInfo keyProperty = string.IsNullOrWhiteSpace(keyColumnName) ? null : modelType.GetProperty(keyColumnName);
            if (keyProperty != null)
            {
                if (!keyProperty.CanWrite || keyProperty.PropertyType != typeof(int))
                {
                    keyProperty = null;
                }
            }

            // Executing the insert query
            using (var cmd = GetInsertCommand(properties, tableName))
            {
                // The INSERT text is built once. Only the parameters change for each model.
                cmd.Connection = sqlConnection;

                //Fetch and execute the scaler for the output value
                foreach (T sourceModel in sourceModels)
                {
                    // Null entries in the list are skipped without error.
                    if (sourceModel != null)
                    {
                        // Clears and rebuilds every parameter from this model's current property
                        // values before it executes.
                        BuildCommandParameters(cmd, properties, sourceModel);
                        // The statement ends in SELECT SCOPE_IDENTITY(), so the scalar is the
                        // identity created on this connection. It comes back as a decimal, or
                        // DBNull when the table has no identity column.
                        object returnValue = await cmd.ExecuteScalarAsync();
                        // For example, a decimal 42 becomes "42", is parsed to 42 and is stored in
                        // the key property. DBNull parses as nothing, and the model is left
                        // unchanged.
                        SetKeyValueBackToModel(sourceModel, returnValue, keyProperty);
                    }
                }
            }

            // Returns true once every model has been processed. A failure surfaces as an
            // exception, never as false.
            return true;
        }

        /// <summary>
        /// Insert single to database
        /// Based on SourceModel's type, will automatically create a SQL insert Query based on mappings
        /// between database column and source model property
        /// Please refer to the datatype mapping between database column and C#
        /// </summary>
        /// <param name="connectionString">SQL server connection string</param>
        /// <param name="sourceModel">input model</param>
        /// <param name="tableName">destination table name</param>
        /// <param name="ignoreColumns">columns doesn't want to insert</param>
        /// <param name="shouldInsertKey">
        /// if source model contains Primary Key(Identity Property)
        /// this flag decides it should be inserted or not
        /// </param>
        /// <returns>return inserted row's identity PK(if applicable)</returns>
        public static async Task<int> InsertData<T>(string connectionString, T sourceModel,
                                                              string tableName, List<string> ignoreColumns = null,
                                                              bool shouldInsertKey = false)
        {
            // A null model returns -1 without opening a connection.
            if (sourceModel == null)
            {
                return -1;
            }

            using (var cn = new SqlConnection(connectionString))
            {
                // Opens a connection for this one insert, and the using block disposes it
                // afterwards.
                await cn.OpenAsync();
                return await InsertData<T>(cn, sourceModel, tableName, ignoreColumns, shouldInsertKey);
            }
        }

        /// <summary>
        /// Insert Data to Database
        /// Based on SourceModel's type, will automatically create a SQL insert Query based on mappings
        /// between database column and source model property
        /// Please refer to the datatype mapping between database column and C#
        /// </summary>
        /// <param name="SqlConnection ">SQL Connection </param>
        /// <param name="sourceModel">input model</param>
        /// <param name="tableName">destination table name</param>
        /// <param name="ignoreColumns">columns doesn't want to insert</param>
        /// <param name="shouldInsertKey">
        /// if source model contains Primary Key(Identity Property)
        /// this flag decides it should be inserted or not
        /// </param>
        /// <returns>return inserted row's identity PK(if applicable)</returns>
        public static async Task<int> InsertData<T>(SqlConnection sqlConnection, T sourceModel,
                                                                string tableName, List<string> ignoreColumns = null,
                                                                bool shouldInsertKey = false)
        {
            if (sourceModel == null)
            {
                return -1;
            }

            // Maps using the compile-time type T, unlike the list insert, which uses the first
            // element's runtime type.
            Type modelType = typeof(T);

            Dictionary<PropertyInfo, DataMappingColumn> properties = GetColumnMapping(sqlConnection, modelType, tableName, ignoreColumns, shouldInsertKey);

            // An empty key name here means no write-back when the caller supplies the key.
            string keyColumnName = shouldInsertKey ? string.Empty : modelType.GetKeyPropertyName();

            // Builds the INSERT text and fills its parameters from the model in one call.
            using (var cmd = GetInsertCommand(properties, sourceModel, tableName))
            {
                // Runs through the connection overload of ExecuteScalarAsync, which opens the
                // connection if it is closed.
                object returnValue = await ExecuteScalarAsync(sqlConnection, cmd);
                // Stores the parsed identity in the model's key property and returns it, or 0 when
                // the scalar cannot be parsed. Reflection errors on that property are swallowed.
                return SetKeyValueBackToModel(sourceModel, returnValue, modelType, keyColumnName);
            }
        }

        /// <summary>
        /// Insert Data to Database
        /// Based on SourceModel's type, will automatically create a SQL insert Query based on mappings
        /// between database column and source model property
        /// Please refer to the datatype mapping between database column and C#
        /// </summary>
        /// <param name="connectionString">SQL connection string</param>
        /// <param name="sourceModel">input model</param>
        /// <param name="tableName">destination table name</param>
        /// <param name="ignoreColumns">columns doesn't want to insert</param>
        /// <param name="shouldInsertKey">
        /// if source model contains Primary Key(Identity Property)
        /// this flag decides it should be inserted or not
        /// </param>
        /// <typeparam name="Tin">the input source model's type</typeparam>
        /// <typeparam name="Tout">the type which the query will returns</typeparam>
        /// <returns></returns>
        public static async Task<Tout> InsertData<Tin, Tout>(string connectionString, Tin sourceModel,
                                                                       string tableName, List<string> ignoreColumns = null,
                                                                       bool shouldInsertKey = false)
        {
            // A null model returns default(Tout) without opening a connection.
            if (sourceModel == null)
            {
                return default(Tout);
            }

            using (var cn = new SqlConnection(connectionString))
            {
                // Opens a connection for the single insert and disposes it when the generic call
                // returns.
                await cn.OpenAsync();
                return await InsertData<Tin, Tout>(cn, sourceModel, tableName, ignoreColumns, shouldInsertKey);
            }
        }

        /// <summary>
        /// Insert Data to Database
        /// Based on SourceModel's type, will automatically create a SQL insert Query based on mappings
        /// between database column and source model property
        /// Please refer to the datatype mapping between database column and C#
        /// </summary>
        /// <param name="SqlConnection">SQL Connection</param>
        /// <param name="sourceModel">input model</param>
        /// <param name="tableName">destination table name</param>
        /// <param name="ignoreColumns">columns doesn't want to insert</param>
        /// <param name="shouldInsertKey">
        /// if source model contains Primary Key(Identity Property)
        /// this flag decides it should be inserted or not
        /// </param>
        /// <typeparam name="Tin">the input source model's type</typeparam>
        /// <typeparam name="Tout">the type which the query will returns</typeparam>
        /// <returns></returns>
        public static async Task<Tout> InsertData<Tin, Tout>(SqlConnection sqlConnection, Tin sourceModel, string tableName, List<string> ignoreColumns = null, bool shouldInsertKey = false)
        {
            if (sourceModel == null)
            {
                return default(Tout);
            }

            Type modelType = typeof(Tin);
            // Mapping follows shouldInsertKey, so by default the key property is left out of the
            // INSERT.
            Dictionary<PropertyInfo, DataMappingColumn> properties = GetColumnMapping(sqlConnection, modelType, tableName, ignoreColumns, shouldInsertKey);
            // No key is written back to the model here. The raw scalar is handed to the caller
            // instead.
            using (var cmd = GetInsertCommand(properties, sourceModel, tableName))
            {
                object result = await ExecuteScalarAsync(sqlConnection, cmd);
                // SCOPE_IDENTITY comes back as a decimal and is converted to Tout; a DBNull
                // result gives default(Tout).
                if (result != null && result is not DBNull)
                {
                    return (Tout)Convert.ChangeType(result, Nullable.GetUnderlyingType(typeof(Tout)) ?? typeof(Tout));
                }

                return default(Tout);
            }
        }

        #endregion

        #region Update Data

        /// <summary>
        /// Update LIST of data based on SourceModel's PRIMARYKEY
        /// Generate a update query based on source model's properties
        /// Will exclude ID column
        /// </summary>
        /// <typeparam name="T">Model Type</typeparam>
        /// <param name="connectionString">SqlConnection</param>
        /// <param name="sourceModels">List of Model</param>
        /// <param name="tableName">Destination Table Name</param>
        /// <param name="ignoreColumns">Column ignore (Don't want to update)</param>
        /// <returns>if update successfully returns true</returns>
        public static async Task<bool> UpdateMultipleData<T>(string connectionString, List<T> sourceModels, string tableName, List<string> ignoreColumns = null)
        {
            // Null or empty input returns true without connecting.
            if (sourceModels == null || sourceModels.Count == 0)
            {
                return true;
            }

            using (var cn = new SqlConnection(connectionString))
            {
                // One opened connection serves every update in the list and is disposed
                // afterwards.
                await cn.OpenAsync();
                return await UpdateMultipleData<T>(cn, sourceModels, tableName, ignoreColumns);
            }
        }

        /// <summary>
        /// Update data based on SourceModel's PRIMARYKEY
        /// Generate a update query based on source model's properties
        /// Will exclude ID column
        /// </summary>
        /// <typeparam name="T">Model Type</typeparam>
        /// <param name="SqlConnection">SqlConnection</param>
        /// <param name="sourceModels">List of Model</param>
        /// <param name="tableName">Destination Table Name</param>
        /// <param name="ignoreColumns">Column ignore (Don't want to update)</param>
        /// <returns>if update successfully returns true</returns>
        public static async Task<bool> UpdateMultipleData<T>(SqlConnection sqlConnection, List<T> sourceModels, string tableName, List<string> ignoreColumns = null)
        {
            if (sourceModels == null || sourceModels.Count == 0)
            {
                return true;
            }

            Type modelType = typeof(T);
            // Passes true so that the key property stays in the mapping. The WHERE clause needs
            // the @Key parameter, and only mapped properties become parameters.
            Dictionary<PropertyInfo, DataMappingColumn> properties = GetColumnMapping(sqlConnection, modelType, tableName, ignoreColumns, true);
            string keyColumnName = modelType.GetKeyPropertyName();
            // Without a key name there is nothing to match rows on, so the method returns false
            // before any SQL runs.
            if (string.IsNullOrWhiteSpace(keyColumnName))
            {
                return false;
            }

            try
            {
                // The UPDATE text is built once from the mapping and reused for every model.
                using (var cmd = GetUpdateCommand(properties, tableName, keyColumnName))
                {
                    cmd.Connection = sqlConnection;
                    //Fetch and execute the scaler for the output value
                    foreach (T sourceModel in sourceModels)
                    {
                        // Null entries are skipped.
                        if (sourceModel != null)
                        {
                            BuildCommandParameters(cmd, properties, sourceModel);
                            // The rows-affected count is not checked, so a model with no matching
                            // row still leaves the result true.
                            await cmd.ExecuteNonQueryAsync();
                        }
                    }
                }

                return true;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Update data based on SourceModel's PRIMARYKEY
        /// Generate a update query based on source model's properties
        /// Will exclude ID column
        /// </summary>
        /// <typeparam name="T">Model Type</typeparam>
        /// <param name="connectionString">SqlConnection</param>
        /// <param name="sourceModel">Model which need to be updated</param>
        /// <param name="tableName">Destination Table Name</param>
        /// <param name="ignoreColumns">Column ignore (Don't want to update)</param>
        /// <returns>if update successfully returns true</returns>
        public static async Task<bool> UpdateData<T>(string connectionString, T sourceModel, string tableName, List<string> ignoreColumns = null)
        {
            // A null model returns true without connecting.
            if (sourceModel == null)
            {
                return true;
            }

            using (var cn = new SqlConnection(connectionString))
            {
                // Opens a connection for this single update and disposes it on return.
                await cn.OpenAsync();
                return await UpdateData<T>(cn, sourceModel, tableName, ignoreColumns);
            }
        }

        /// <summary>
        /// Update data based on SourceModel's PRIMARYKEY
        /// Generate a update query based on source model's properties
        /// Will exclude ID column
        /// </summary>
        /// <typeparam name="T">Model Type</typeparam>
        /// <param name="SqlConnection ">SqlConnection </param>
        /// <param name="sourceModel">Model which need to be updated</param>
        /// <param name="tableName">Destination Table Name</param>
        /// <param name="ignoreColumns">Column ignore (Don't want to update)</param>
        /// <returns>if update successfully returns true</returns>
        public static async Task<bool> UpdateData<T>(SqlConnection cn, T sourceModel, string tableName, List<string> ignoreColumns = null)
        {
            // Uses the runtime type of the model, so a derived instance updates its derived
            // columns too.
            Type modelType = sourceModel.GetType();
            // The key stays in the mapping because the WHERE clause binds it as a parameter.
            Dictionary<PropertyInfo, DataMappingColumn> properties = GetColumnMapping(cn, modelType, tableName, ignoreColumns, true);
            string keyColumnName = modelType.GetKeyPropertyName();
            if (string.IsNullOrWhiteSpace(keyColumnName))
            {
                return false;
            }

            using (var cmd = GetUpdateCommand(properties, sourceModel, tableName, keyColumnName))
            {
                // True only when at least one row changed. A key with no matching row gives false,
                // and so does a statement that reports -1.
                return await ExecuteNonQueryAsync(cn, cmd) > 0;
            }
        }

        #endregion

        #region Insert or Update

        /// <summary>
        /// Based on SourceModel's type and by given primart key value
        /// Generate a query, if primary key is 0 - generate Insert Query otherwise Update Query
        /// please refer to the datatype mapping between database column and C#
        /// </summary>
        /// <param name="SqlConnection ">SqlConnection </param>
        /// <param name="sourceModel">input model</param>
        /// <param name="tableName">destination table name</param>
        /// <param name="ignoreColumns">columns doesn't want to insert or update</param>
        /// <param name="shouldInsertKey">
        /// if the source model contains Primary Key value
        /// this flag decides if it should be inserted or not
        /// </param>
        /// <returns>return upserted row's identity PK(if applicable)</returns>
        public static async Task<int> InsertOrUpdateData<T>(string connectionString, T sourceModel, string tableName,
                                                                   List<string> ignoreColumns = null, bool shouldInsertKey = false)
        {
            // A null model returns -1 without connecting.
            if (sourceModel == null)
            {
                return -1;
            }

            using (var cn = new SqlConnection(connectionString))
            {
                // Opens one connection for the upsert and disposes it afterwards.
                await cn.OpenAsync();
                return await InsertOrUpdateData<T>(cn, sourceModel, tableName, ignoreColumns, shouldInsertKey);
            }
        }

        /// <summary>
        ///  Based on SourceModel's type and by given primart key value
        /// Generate a query, if primary key is 0 - generate Insert Query otherwise Update Query
        /// please refer to the datatype mapping between database column and C#
        /// </summary>
        /// <param name="SqlConnection">SqlConnection</param>
        /// <param name="sourceModel">input model</param>
        /// <param name="tableName">destination table name</param>
        /// <param name="ignoreColumns">columns doesn't want to insert or update</param>
        /// <param name="shouldInsertKey">
        /// if the source model contains Primary Key value
        /// this flag decides if it should be inserted or not
        /// </param>
        /// <returns>return upserted row's identity PK(if applicable)</returns>
        public static async Task<int> InsertOrUpdateData<T>(SqlConnection sqlConnection, T sourceModel, string tableName, List<string> ignoreColumns = null, bool shouldInsertKey = false)
        {
            if (sourceModel == null)
            {
                return -1;
            }

            Type modelType = typeof(T);
            // The key is always mapped, whatever shouldInsertKey says, because both the existence
            // check and the UPDATE's WHERE clause use it.
            Dictionary<PropertyInfo, DataMappingColumn> properties = GetColumnMapping(sqlConnection, modelType, tableName, ignoreColumns, true);
            string keyColumnName = modelType.GetKeyPropertyName();
            // The server decides between update and insert by checking whether a row with the
            // model's key exists.
            using (var cmd = GetInsertOrUpdateCommand(properties, sourceModel, tableName, keyColumnName, shouldInsertKey))
            {
                // Gives the key back either way: the SELECT of the key parameter after an update,
                // or SCOPE_IDENTITY after an insert.
                object returnValue = await ExecuteScalarAsync(sqlConnection, cmd);
                // Returns the parsed key and also stores it on the model. For example, after an
                // update of key 7 it returns 7, and after an insert that creates identity 43 it
                // returns 43. It returns 0 when the scalar cannot be parsed.
                return SetKeyValueBackToModel(sourceModel, returnValue, modelType, keyColumnName);
            }
        }

        /// <summary>
        /// Insert or update LIST of data to database after update
        /// Based on SourceModel's PRIMARYKEY to determine if it should generate a insert or update SQL
        /// Please refer to the datatype mapping between database column and C#
        /// </summary>
        /// <typeparam name="T">Model Type</typeparam>
        /// <param name="connectionString">SqlConnection </param>
        /// <param name="sourceModels">source model</param>
        /// <param name="tableName">destination table name</param>
        /// <param name="ignoreColumns">columns doesn't want to insert or update</param>
        /// <param name="shouldInsertKey">
        /// if the source model contains Primary Key value
        /// this flag decides if it should be inserted or not
        /// </param>
        /// <returns></returns>
        public static async Task<bool> InsertOrUpdateMultipleData<T>(string connectionString, List<T> sourceModels, string tableName,
                                                                            List<string> ignoreColumns = null, bool shouldInsertKey = false)
        {
            // Null or empty input returns true without connecting.
            if (sourceModels == null || !sourceModels.Any())
            {
                return true;
            }

            using (var cn = new SqlConnection(connectionString))
            {
                // Every upsert in the list runs on this one connection.
                await cn.OpenAsync();
                return await InsertOrUpdateMultipleData<T>(cn, sourceModels, tableName, ignoreColumns, shouldInsertKey);
            }
        }

        /// <summary>
        /// Insert or update LIST of data to database after update
        /// Based on SourceModel's PRIMARYKEY to determine if it should generate a insert or update SQL
        /// Please refer to the datatype mapping between database column and C#
        /// </summary>
        /// <typeparam name="T">Model Type</typeparam>
        /// <param name="SqlConnection">SQL connection </param>
        /// <param name="sourceModels">List of Model</param>
        /// <param name="tableName">destination table name</param>
        /// <param name="ignoreColumns">columns doesn't want to insert or update</param>
        /// <param name="shouldInsertKey">
        /// if the source model contains Primary Key value
        /// this flag decides if it should be inserted or not
        /// </param>
        /// <returns></returns>
        public static async Task<bool> InsertOrUpdateMultipleData<T>(SqlConnection sqlConnection, List<T> sourceModels, string tableName,
                                                                            List<string> ignoreColumns = null, bool shouldInsertKey = false)
        {
            if (sourceModels == null || !sourceModels.Any())
            {
                return true;
            }

            Type modelType = typeof(T);
            // The key is kept in the mapping so that every statement can bind @Key for its
            // existence check.
            Dictionary<PropertyInfo, DataMappingColumn> properties = GetColumnMapping(sqlConnection, modelType, tableName, ignoreColumns, true);

            // ***** SET THE KEY BACK TO EACH OF THE MODEL *****
            // Get the key property name
            string keyColumnName = modelType.GetKeyPropertyName();
            // Write-back is resolved once: only a writable int key property receives the returned
            // key, and any other key type leaves the models unchanged.
            PropertyInfo keyProperty = string.IsNullOrWhiteSpace(keyColumnName) ? null : modelType.GetProperty(keyColumnName);
            if (keyProperty != null)
            {
                if (!keyProperty.CanWrite || keyProperty.PropertyType != typeof(int))
                {
                    keyProperty = null;
                }
            }

            // The upsert text is built once and reused; only the parameter values change per
            // model.
            using (var cmd = GetInsertOrUpdateCommand(properties, tableName, keyColumnName, shouldInsertKey))
            {
                cmd.Connection = sqlConnection;
                // Fetch and execute the scaler for the output value
                foreach (T sourceModel in sourceModels)
                {
                    if (sourceModel != null)
                    {
                        // Parameters are cleared and rebuilt from this model before each run.
                        BuildCommandParameters(cmd, properties, sourceModel);

                        // Returns the existing key when a row matched and was updated, or the new
                        // identity when a row was inserted.
                        object returnValue = await cmd.ExecuteScalarAsync();

                        // Stores the key back, so a model sent with key 0 that ends up inserted
                        // leaves holding its new identity.
                        SetKeyValueBackToModel(sourceModel, returnValue, keyProperty);
                    }
                }
            }

            return true;
        }

        #endregion

        #region Delete Data

        /// <summary>
        /// Delete Data
        /// </summary>
        /// <param name="connectionString">SQL server connection string</param>
        /// <param name="tableName">Table Name</param>
        /// <param name="value">delete row based on the value, if no keyColumn pass in, it will be assumed as ID </param>
        /// <param name="keyColumn">the key column which the value is match to</param>
        /// <returns></returns>
        public static async Task<bool> DeleteData(string connectionString, string tableName, int value, string keyColumn = "ID")
        {
            // Opens a connection for the single delete and disposes it when done.
            using (var cn = new SqlConnection(connectionString))
            {
                await cn.OpenAsync();
                return await DeleteData(cn, tableName, value, keyColumn);
            }
        }

        /// <summary>
        /// Delete Data
        /// </summary>
        /// <param name="SqlConnection">SQL Connection</param>
        /// <param name="tableName">Table Name</param>
        /// <param name="value">delete row based on the value, if no keyColumn pass in, it will be assumed as ID </param>
        /// <param name="keyColumn">the key column which the value is match to</param>
        /// <returns></returns>
        public static async Task<bool> DeleteData(SqlConnection sqlConnection, string tableName, int value, string keyColumn = "ID")
        {
            // Builds the statement text directly from the arguments. For example, ("Orders", 5,
            // "ID") gives DELETE [Orders] WHERE ID = 5. The key column name is not bracketed.
            string sqlQuery = string.Format("DELETE [{0}] WHERE {1} = {2}", tableName, keyColumn, value);
            // True when at least one row was deleted; no match gives false.
            return await ExecuteNonQueryAsync(sqlConnection, sqlQuery) > 0;
        }

        /// <summary>
        /// Delete data from db based on given model's primary key or so called ID
        /// </summary>
        /// <typeparam name="T">type of source model</typeparam>
        /// <param name="connectionString">SqlConnection</param>
        /// <param name="sourceModel">source model</param>
        /// <param name="tableName">destination table name</param>
        /// <returns></returns>
        public static async Task<bool> DeleteData<T>(string connectionString, T sourceModel, string tableName)
        {
            // Opens a connection for the delete and disposes it afterwards.
            using (var cn = new SqlConnection(connectionString))
            {
                await cn.OpenAsync();
                return await DeleteData(cn, sourceModel, tableName);
            }
        }

        /// <summary>
        /// Delete data from db based on given model's primary key or so called ID
        /// </summary>
        /// <typeparam name="T">type of source model</typeparam>
        /// <param name="SqlConnection">SqlConnection</param>
        /// <param name="sourceModel">source model</param>
        /// <param name="tableName">destination table name</param>
        /// <returns></returns>
        public static async Task<bool> DeleteData<T>(SqlConnection sqlConnection, T sourceModel, string tableName)
        {
            // The key value comes from the model's key property and is sent as a parameter.
            SqlCommand sqlCommand = GetDeleteDataCommand<T>(tableName, sourceModel);
            return await ExecuteNonQueryAsync(sqlConnection, sqlCommand) > 0;
        }

        /// <summary>
        /// Delete LIST of data from db based on given model's primary key or so called ID
        /// </summary>
        /// <typeparam name="T">type of source model</typeparam>
        /// <param name="connectionString">sql connection</param>
        /// <param name="sourceModels">list of source model</param>
        /// <param name="tableName">destination table name</param>
        /// <returns></returns>
        public static async Task<bool> DeleteMultipleData<T>(string connectionString, List<T> sourceModels, string tableName)
        {
            // Null or empty input returns true without connecting.
            if (sourceModels == null || sourceModels.Count == 0)
            {
                return true;
            }

            using (var cn = new SqlConnection(connectionString))
            {
                // Every delete in the list shares this connection.
                await cn.OpenAsync();
                return await DeleteMultipleData<T>(cn, sourceModels, tableName);
            }
        }

        /// <summary>
        /// Delete LIST of data from db based on given model's primary key or so called ID
        /// </summary>
        /// <typeparam name="T">type of source model</typeparam>
        /// <param name="SqlConnection">SQL Connection</param>
        /// <param name="sourceModels">list of source model</param>
        /// <param name="tableName">destination table name</param>
        /// <returns></returns>
        public static async Task<bool> DeleteMultipleData<T>(SqlConnection connectionString, List<T> sourceModels, string tableName)
        {
            if (sourceModels == null || sourceModels.Count == 0)
            {
                return true;
            }

            // Runs one DELETE per model in list order and does not collect the individual results.
            // The method returns true even when some models matched no row.
            foreach (T sourceModel in sourceModels)
            {
                await DeleteData<T>(connectionString, sourceModel, tableName);
            }

            return true;
        }

        /// <summary>
        /// Builds a parameterised delete for a single model, matching the table row on the model's
        /// key property.
        /// </summary>
        private static SqlCommand GetDeleteDataCommand<T>(string tableName, T sourceModel)
        {
            // A null model yields a command whose text is empty.
            if (sourceModel == null)
            {
                return new SqlCommand(string.Empty);
            }

            // The table name is concatenated into the text at once. The {0} placeholder is filled
            // with the key's property name below.
            string deleteQuery = @"DELETE [" + tableName + "] WHERE {0} = @keyValue";
            Type type = sourceModel.GetType();
            PropertyInfo[] properties = type.GetProperties();
            string keyName = type.GetKeyPropertyName();
            // Finds the key by an exact, case-sensitive comparison with the name given by
            // GetKeyPropertyName.
            PropertyInfo pid = properties.FirstOrDefault(o => keyName == o.Name);
            // A model type without a resolvable key throws, and the message points the caller to
            // the overload that takes the value and column name.
            if (pid == null)
            {
                throw new Exception("Cannot found the Primary Key, please use the method DeleteData(string connectionString, string tableName, int value, string tableID).");
            }

            // For example, table Orders with key OrderID gives DELETE [Orders] WHERE OrderID =
            // @keyValue.
            SqlCommand cmd = new SqlCommand(string.Format(deleteQuery, pid.Name));
            // AddWithValue infers the SQL type from the runtime value, and a null key is sent as
            // DBNull.
            cmd.Parameters.AddWithValue("@keyValue", pid.GetValue(sourceModel) ?? DBNull.Value);
            return cmd;
        }

        #endregion

        #region private common methods

        /// <summary>
        /// Reads the property through the object's runtime type, so it can see properties that
        /// exist only on a derived type.
        /// </summary>
        private static object GetPropValue(object src, string propName)
        {
            return src.GetType().GetProperty(propName).GetValue(src, null);
        }

        /// <summary>
        /// Get type name, even the type is nullable (generic type with name Nullable<typeName>)
        /// Due to sometimes some property might with the type is nullable (int?, double?...)
        /// which will be returned "Nullable<int>, Nullable<double>"
        /// If forget the case, sqlHelper will failed to build the correct parameter (Use .PropertyType.Name
        /// to explicitly identify the generic type name based on the type definition generated by build's C#)
        /// </summary>
        /// <param name="propertyInfo">PropertyInfo</param>
        /// <returns></returns>
        private static string GetTypeNameIncludedNullable(PropertyInfo propertyInfo)
        {
            // Reduces a Nullable<T> to T, so that nullable and non-nullable properties select the
            // same SQL parameter type.
            var type = propertyInfo.PropertyType;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>)) // check for nullable
            {
                // For example, int? gives System.Int32 and DateTime? gives System.DateTime, which
                // match the type names that BuildCommandParameters compares against.
                type = type.GetGenericArguments()[0];
            }

            return type.FullName;
        }

        /// <summary>
        /// Getting schema from Conection
        /// </summary>
        /// <param name="conn">Connection</param>
        /// <param name="tableName">Table name</param>
        /// <returns>
        /// Generate a list of DataMappingColumn (Shortened Version of ColumnName and Column's Max Length)
        /// Will be used to compare against the PropertyInfo of the Model property names
        /// Will only include the ones which is not ignored and will return the Column Mapping to the property.
        /// </returns>
        private static List<DataMappingColumn> GetSchemaByTableName(SqlConnection conn, string tableName)
        {
            // The restriction array filters by table name only (catalog and schema are left null),
            // so columns of that name are taken from any schema.
            return GetColumnList(conn.GetSchema("Columns", new[] { null, null, tableName }));
        }

        /// <summary>
        /// Turns each schema row into a lower-cased column name and a length limit. The limit is
        /// used as the nvarchar parameter size when the statement is built.
        /// </summary>
        private static List<DataMappingColumn> GetColumnList(DataTable table)
        {
            var columnList = new List<DataMappingColumn>();
            foreach (DataRow o in table.Rows)
            {
                // Non-character columns report DBNull for CHARACTER_MAXIMUM_LENGTH and get
                // int.MaxValue. A max-length column reports -1, which is passed through as the
                // parameter size.
                DataMappingColumn column = new DataMappingColumn()
                {
                    Name = o["COLUMN_NAME"].ToString().ToLower(),
                    MaximumLength = o["CHARACTER_MAXIMUM_LENGTH"] is int ? (int)o["CHARACTER_MAXIMUM_LENGTH"] : int.MaxValue
                };

                columnList.Add(column);
            }

            return columnList;
        }

        /// <summary>
        /// Decides which properties become columns and parameters. A property is kept only when its
        /// lower-cased name matches a table column, it is not in ignoreColumns, it is not the key
        /// (unless shouldInsertKey) and it is not named DBTimeStamp.
        /// </summary>
        private static Dictionary<PropertyInfo, DataMappingColumn> GetColumnMapping(SqlConnection cn, Type modelType,
                                                                                    string tableName, List<string> ignoreColumns = null, bool shouldInsertKey = false)
        {
            // The schema is read from the server on every call. Nothing is cached, unlike the
            // reader mapping in Map.
            List<DataMappingColumn> schemaList = GetSchemaByTableName(cn, tableName);
            PropertyInfo[] properties = modelType.GetProperties();
            Dictionary<PropertyInfo, DataMappingColumn> propMappings = new Dictionary<PropertyInfo, DataMappingColumn>();
            string keyPropName = modelType.GetKeyPropertyName();
            // Mapping to the Column Names based on the PropertyInfo and SqlColumn
            foreach (PropertyInfo pInfo in properties)
            {
                // Matching is case-insensitive because both sides are lower-cased. For example, a
                // property "CustomerName" matches a column "customername".
                var column = schemaList.FirstOrDefault(o => o.Name == pInfo.Name.ToLower());
                if (column != null)
                {
                    // If the column does not belongs to ignore, then add in
                    if (ignoreColumns == null || !ignoreColumns.Any(a => a != null && a.Equals(column.Name, StringComparison.OrdinalIgnoreCase)))
                    {
                        // With shouldInsertKey false, the key property is dropped, so the INSERT
                        // leaves the column to the identity generator. Updates and upserts pass
                        // true to keep it.
                        if (shouldInsertKey || pInfo.Name != keyPropName)
                        {
                            // A property named DBTimeStamp is never written, since SQL Server
                            // generates rowversion values itself.
                            if (pInfo.Name != "DBTimeStamp")
                            {
                                propMappings.Add(pInfo, column);
                            }
                        }
                    }
                }
            }

            return propMappings;
        }

        /// <summary>
        /// Builds the INSERT text and fills its parameters for one model in a single step.
        /// </summary>
        private static SqlCommand GetInsertCommand(Dictionary<PropertyInfo, DataMappingColumn> properties, object sourceModel, string tableName)
        {
            var cmd = GetInsertCommand(properties, tableName);
            BuildCommandParameters(cmd, properties, sourceModel);
            return cmd;
        }

        /// <summary>
        /// Builds only the text, so that a batch can reuse one command and call
        /// BuildCommandParameters for each model.
        /// </summary>
        private static SqlCommand GetInsertCommand(Dictionary<PropertyInfo, DataMappingColumn> properties, string tableName)
        {
            // =======================================
            // Generating insert query
            string sqlQuery = "INSERT INTO [" + tableName + "] ({0}) VALUES ({1}); SELECT SCOPE_IDENTITY();";

            // Inside the () ** 'columnName', '[columnName]'
            string insertColumn = string.Join(",", properties.Keys.Select(o => string.Format("[{0}]", o.Name)));
            // Parameter names are the property names prefixed with @, the same names
            // BuildCommandParameters creates.
            string insertColumnParameter = string.Join(",", properties.Keys.Select(o => "@" + o.Name));
            SqlCommand cmd = new SqlCommand();

            // For example, properties Name and Age on table People give INSERT INTO [People]
            // ([Name],[Age]) VALUES (@Name,@Age); SELECT SCOPE_IDENTITY();
            sqlQuery = string.Format(sqlQuery, insertColumn.Trim(','), insertColumnParameter.Trim(','));
            cmd.CommandText = sqlQuery;

            return cmd;
        }

        /// <summary>
        /// Adds one typed parameter for each mapped property, named @ plus the property name, with
        /// the value read from the model. The parameter type is chosen from the property's type
        /// with Nullable unwrapped.
        /// </summary>
        private static void BuildCommandParameters(SqlCommand cmd, Dictionary<PropertyInfo, DataMappingColumn> properties, object sourceModel)
        {
            // Clearing first is what lets one command be reused for every model in a batch without
            // a duplicate-parameter error.
            cmd.Parameters.Clear();
            foreach (PropertyInfo propInfo in properties.Keys)
            {
                var mappingColumn = properties[propInfo];
                string propName = propInfo.Name;
                // The value is read by name through the model's runtime type, not through the
                // mapped PropertyInfo.
                object propValue = GetPropValue(sourceModel, propName);
                string propType = GetTypeNameIncludedNullable(propInfo);

                /*====================================================
                  Build the SqlCommand's parameter based on the type*/
                if (propValue == null)
                {
                    // A null value becomes DBNull.Value, so every typed parameter below can send a
                    // SQL NULL.
                    propValue = DBNull.Value;
                }

                // If the specified object value is enum, cast to int first
                if (propInfo.PropertyType.BaseType?.FullName == "System.Enum")
                {
                    // The enum value is turned into an int by the GetIndexByEnum extension. A
                    // nullable enum has ValueType as its base type, so it skips this branch and
                    // ends in the Int default.
                    propValue = propValue.GetIndexByEnum();
                    cmd.Parameters.Add("@" + propName, SqlDbType.Int).Value = propValue;
                }
                else if (propType == "System.DateTime")
                {
                    // DateTime values are sent as datetime, whatever the column's own date type
                    // is.
                    cmd.Parameters.Add("@" + propName, SqlDbType.DateTime).Value = propValue;
                }
                else if (propType == "System.String")
                {
                    // The size comes from the column's schema length. A null string is sent as an
                    // empty string, not NULL, so a nullable text column is written as ''.
                    cmd.Parameters.Add("@" + propName, SqlDbType.NVarChar, mappingColumn.MaximumLength).Value = propValue == DBNull.Value ? string.Empty : propValue;
                }
                else if (propType == "System.Boolean")
                {
                    if (propValue != DBNull.Value)
                    {
                        // A bool becomes 1 or 0 for the bit column. A null bool? stays DBNull and
                        // is sent as NULL.
                        propValue = (bool)propValue ? 1 : 0;
                    }

                    cmd.Parameters.Add("@" + propName, SqlDbType.Bit).Value = propValue;
                }
                else if (propType == "System.Decimal")
                {
                    cmd.Parameters.Add("@" + propName, SqlDbType.Decimal).Value = propValue;
                }
                else if (propType == "System.Single" || propType == "System.Double")
                {
                    // Float and double both map to SQL float.
                    cmd.Parameters.Add("@" + propName, SqlDbType.Float).Value = propValue;
                }
                else if (propType == "System.Byte[]") // byte[]
                {
                    // Byte arrays go out as binary, with no size set from the schema.
                    cmd.Parameters.Add("@" + propName, SqlDbType.Binary).Value = propValue;
                }
                else if (propType == "System.Guid")
                {
                    cmd.Parameters.Add("@" + propName, SqlDbType.UniqueIdentifier).Value = propValue;
                }
                else if (propType == "System.Int64")
                {
                    cmd.Parameters.Add("@" + propName, SqlDbType.BigInt).Value = propValue;
                }
                else // Default set to Type Int
                {
                    // Every type not listed above, including short and byte, is sent as an
                    // int parameter.
                    cmd.Parameters.Add("@" + propName, SqlDbType.Int).Value = propValue;
                }
                /* ================================================================*/
            } // foreach for generating the parameters
        }

        /// <summary>
        /// Builds the UPDATE text and fills its parameters for one model in a single step.
        /// </summary>
        private static SqlCommand GetUpdateCommand(Dictionary<PropertyInfo, DataMappingColumn> properties, object sourceModel, string tableName, string identityColumnName)
        {
            SqlCommand cmd = GetUpdateCommand(properties, tableName, identityColumnName);
            BuildCommandParameters(cmd, properties, sourceModel);
            return cmd;
        }

        private static SqlCommand GetUpdateCommand(Dictionary<PropertyInfo, DataMappingColumn> properties, string tableName, string identityColumnName)
        {
            SqlCommand cmd = new SqlCommand();

            // The SET and WHERE parts are filled in by the two Format calls below.
            string sqlQuery = "UPDATE [" + tableName + "] SET {0} WHERE {1} ";

            // Inside the () ** 'columnName', '[columnName]'
            string updateColumns = string.Join(",", properties.Keys.Where(o => o.Name != identityColumnName).Select(o => string.Format("[{0}] = @{0}", o.Name)));
            // The key is matched in the WHERE clause and is skipped in the SET list, so it is
            // never changed. For example, key OrderID with Total and Note gives UPDATE [Orders]
            // SET [Total] = @Total,[Note] = @Note WHERE [OrderID] = @OrderID.
            string verifyColumn = string.Format("[{0}] = @{0}", identityColumnName);
            // The @Key in the WHERE clause binds only when the key property is in the mapping,
            // which the update callers ensure by passing true to GetColumnMapping.
            sqlQuery = string.Format(sqlQuery, updateColumns, verifyColumn);
            cmd.CommandText = sqlQuery;
            return cmd;
        }

        /// <summary>
        /// Builds the upsert text and fills its parameters for one model.
        /// </summary>
        private static SqlCommand GetInsertOrUpdateCommand(Dictionary<PropertyInfo, DataMappingColumn> properties, object sourceModel, string tableName,
                                                                    string identityColumnName, bool shouldInsertKey)
        {
            SqlCommand cmd = GetInsertOrUpdateCommand(properties, tableName, identityColumnName, shouldInsertKey);
            BuildCommandParameters(cmd, properties, sourceModel);
            return cmd;
        }

        /// <summary>
        /// Like the key-based upsert below, but a row is matched by another unique column. When it
        /// updates, it returns the existing identity by selecting the identity column from the
        /// matched row.
        /// </summary>
        private static SqlCommand GetInsertOrUpdateByUniqueKeyCommand(Dictionary<PropertyInfo, DataMappingColumn> properties, object sourceModel, string tableName,
            string identityColumnName, string uniqueKeyName, bool shouldInsertKey)
        {
            SqlCommand cmd = new SqlCommand();
            string verifyColumn = string.Format("[{0}] = @{0}", uniqueKeyName);

            // Inside the () ** 'columnName', '[columnName]'

            string updateColumns = string.Join(",", properties.Keys.Where(o => o.Name != identityColumnName && o.Name != uniqueKeyName).Select(o => string.Format("[{0}] = @{0}", o.Name)));
            // Both the identity and the unique-key columns are left out of the SET list, so
            // neither is changed on update.
            string insertColumns = string.Join(",", properties.Keys.Where(o => shouldInsertKey || o.Name != identityColumnName).Select(o => string.Format("[{0}]", o.Name)));
            // The identity column appears in the INSERT only when shouldInsertKey is true. The
            // unique-key column is always inserted.
            string insertColumnParameters = string.Join(",", properties.Keys.Where(o => shouldInsertKey || o.Name != identityColumnName).Select(o => "@" + o.Name));

            // The existence check and the re-read of the identity both use the NOLOCK hint, which
            // reads the table without shared locks.
            string sqlQuery = @"
                            IF EXISTS(SELECT 1 FROM [" + tableName + "] WITH (NOLOCK) WHERE " + verifyColumn + @")
                                BEGIN            
                                    UPDATE [" + tableName + "] SET " + updateColumns + " WHERE " + verifyColumn + @";
                                    SELECT TOP 1 " + identityColumnName + " FROM [" + tableName + "] WITH (NOLOCK) WHERE " + verifyColumn + @";
                                END
                            ELSE
                                BEGIN            
                                    INSERT INTO [" + tableName + "] (" + insertColumns + ") VALUES (" + insertColumnParameters + @");
                                    SELECT SCOPE_IDENTITY();
                                END";
            cmd.CommandText = sqlQuery;
            // Parameters are filled in here, unlike the key-based builder, which returns text
            // only.
            BuildCommandParameters(cmd, properties, sourceModel);
            return cmd;
        }

        /// <summary>
        /// Builds IF EXISTS … UPDATE … ELSE INSERT text keyed on the identity column. Which branch
        /// runs is decided on the server from the key value bound at execution time.
        /// </summary>
        private static SqlCommand GetInsertOrUpdateCommand(Dictionary<PropertyInfo, DataMappingColumn> properties, string tableName,
                                                                    string identityColumnName, bool shouldInsertKey)
        {
            SqlCommand cmd = new SqlCommand();
            // For example, key OrderID gives the condition [OrderID] = @OrderID. It is used both
            // in the existence check and in the UPDATE's WHERE clause.
            string verifyColumn = string.Format("[{0}] = @{0}", identityColumnName);

            // Inside the () ** 'columnName', '[columnName]'

            string updateColumns = string.Join(",", properties.Keys.Where(o => o.Name != identityColumnName).Select(o => string.Format("[{0}] = @{0}", o.Name)));
            // The key column is inserted only with shouldInsertKey. Otherwise the identity
            // generator supplies it, and the key parameter is used only for the existence check.
            string insertColumns = string.Join(",", properties.Keys.Where(o => shouldInsertKey || o.Name != identityColumnName).Select(o => string.Format("[{0}]", o.Name)));
            string insertColumnParameters = string.Join(",", properties.Keys.Where(o => shouldInsertKey || o.Name != identityColumnName).Select(o => "@" + o.Name));

            // The update branch returns the bound key itself, and the insert branch returns
            // SCOPE_IDENTITY. For example, key 7 with a matching row updates it and returns 7. Key
            // 0 with no match inserts and returns the new identity, such as 43.
            string sqlQuery = @"
                            IF EXISTS(SELECT 1 FROM [" + tableName + "] WITH (NOLOCK) WHERE " + verifyColumn + @")
                                BEGIN            
                                    UPDATE [" + tableName + "] SET " + updateColumns + " WHERE " + verifyColumn + @";
                                    SELECT @" + identityColumnName + @";
                                END
                            ELSE
                                BEGIN            
                                    INSERT INTO [" + tableName + "] (" + insertColumns + ") VALUES (" + insertColumnParameters + @");
                                    SELECT SCOPE_IDENTITY();
                                END";
            // Returns text only. The batch path fills parameters once per model, and the
            // single-model overload fills them straight away.
            cmd.CommandText = sqlQuery;
            return cmd;
        }

        /// <summary>
        /// Looks up the key property name from T and then defers to the name-based overload.
        /// </summary>
        private static int SetKeyValueBackToModel<T>(T sourceModel, object key)
        {
            // ***** SET THE KEY BACK TO EACH OF THE MODEL *****
            Type modelType = typeof(T);

            // Get the key property name
            string keyColumnName = modelType.GetKeyPropertyName();
            return SetKeyValueBackToModel(sourceModel, key, modelType, keyColumnName);
        }

        /// <summary>
        /// Parses the scalar as an int and stores it in the named property. It returns the parsed
        /// value, or 0 when the key is null or not an int.
        /// </summary>
        private static int SetKeyValueBackToModel<T>(T sourceModel, object key, Type modelType, string keyColumnName)
        {
            int intKey = 0;
            // SCOPE_IDENTITY comes back as a decimal, and its text parses cleanly: 42m gives "42",
            // which gives 42. DBNull gives an empty string, which fails to parse and leaves 0.
            if (key != null && int.TryParse(key.ToString(), out intKey))
            {
                if (!string.IsNullOrWhiteSpace(keyColumnName))
                {
                    try
                    {
                        // A missing property, a read-only property or a property that is not an
                        // int throws inside the try and is ignored, so the model stays as it was.
                        modelType.GetProperty(keyColumnName).SetValue(sourceModel, intKey);
                    }
                    catch
                    {
                    }
                }
            }

            return intKey;
        }

        /// <summary>
        /// Variant used by the batch paths: the PropertyInfo is resolved once for the whole list,
        /// and a null property means no write-back.
        /// </summary>
        private static int SetKeyValueBackToModel<T>(T sourceModel, object key, PropertyInfo keyProperty)
        {
            int intKey = 0;
            if (key != null && int.TryParse(key.ToString(), out intKey))
            {
                try
                {
                    // The null-conditional call makes a null keyProperty a no-op, and any
                    // reflection error is swallowed.
                    keyProperty?.SetValue(sourceModel, intKey);
                }
                catch
                {
                }
            }

            // Returns the parsed key even when nothing was stored on the model.
            return intKey;
        }

        #endregion
    }
}
