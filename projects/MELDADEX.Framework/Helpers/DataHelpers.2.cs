/*
 * Runs SQL Server commands through ADO.NET and turns models into INSERT, UPDATE, upsert and DELETE
 * commands by reflection. Most operations come as chains of overloads. A connection-string
 * overload opens its own SqlConnection and disposes it when the awaited work ends, a connection
 * overload binds the command to the caller's connection, and a transaction overload binds it to
 * transaction.Connection and the transaction. The write path pairs model properties with the
 * table's schema columns in GetColumnMapping, builds the command text from property names, and
 * fills one parameter per property in BuildCommandParameters. Inserts and upserts return the row's
 * key through a trailing SELECT, which SetKeyValueBackToModel parses as an int and writes back
 * into the model. Map reads rows into new objects, using a static cache of each type's writable
 * properties.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace MELDADEX.Framework.Helpers
{
    public static class DataHelpers
    {
        /// <summary>
        /// Cache of each model type's public writable properties, filled on the first Map of that
        /// type and never cleared. It is static and shared by every caller, so each read and write
        /// happens inside lock(propertyDict).
        /// </summary>
        private static Dictionary<Type, List<PropertyInfo>> propertyDict = new Dictionary<Type, List<PropertyInfo>>();
        private static string[] sqlKeywords = new string[] { "open", "shift", "close", "count" };

        #region Non-Query
        public static async Task<int> ExecuteNonQueryAsync(string connectionString, string query)
        {
            // The new SqlCommand has no connection yet; the overload it calls attaches and opens
            // one.
            return await ExecuteNonQueryAsync(connectionString, new SqlCommand(query));
        }

        public static async Task<int> ExecuteNonQueryAsync(string connectionString, SqlCommand sqlCommand)
        {
            // The connection is created, opened and disposed here. Because the await sits inside
            // the using block, disposal waits until the command has finished. The result is
            // ADO.NET's affected-row count, which is -1 for statements that are not INSERT, UPDATE
            // or DELETE.
            using (var conn = new SqlConnection(connectionString))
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
            // Nothing is opened here: the transaction's connection is already open. SqlClient
            // rejects a command on a connection with a pending local transaction unless
            // Transaction is set, so both properties are needed.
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
            // Unlike the connection overloads of QueryAsync and ExecuteScalarAsync, this one never
            // opens the connection, so the caller must pass an open one.
            sqlCommand.Connection = connection;
            return await sqlCommand.ExecuteNonQueryAsync();
        }

        public static async Task<int> ExecuteNonQueryAsync(string connectionString, string query, DataTable dataTable)
        {
            // Each column of the table becomes one parameter named after the column, with its
            // SqlDbType taken from SqlValueHelper.GetSqlDbType for the column's .NET type. The
            // query must therefore use the column names as its parameter names.
            var sqlCommand = new SqlCommand(query);
            foreach (DataColumn cn in dataTable.Columns)
            {
                sqlCommand.Parameters.Add(new SqlParameter(cn.ColumnName, SqlValueHelper.GetSqlDbType(cn.DataType)));
            }
            return await ExecuteNonQueryAsync(connectionString, sqlCommand, dataTable);
        }

        public static async Task<int> ExecuteNonQueryAsync(string connectionString, SqlCommand sqlCommand, DataTable dataTable)
        {
            // Opens a connection just for this batch. Every row runs on it, one after the other,
            // without a transaction, so rows executed before a failure stay applied.
            using (var conn = new SqlConnection(connectionString))
            {
                sqlCommand.Connection = conn;
                await conn.OpenAsync();
                return await ExecuteNonQueryAsync(sqlCommand, dataTable);
            }
        }

        /// <summary>
        /// Runs the same command once per row, reusing its parameters and only overwriting their
        /// values. The returned count is the sum of the per-row counts: three rows that each update
        /// one record give 3, and an empty table gives 0 with nothing executed.
        /// </summary>
        public static async Task<int> ExecuteNonQueryAsync(SqlCommand sqlCommand, DataTable dataTable)
        {
            var affectedCount = 0;
            foreach (DataRow row in dataTable.Rows)
            {
                foreach (DataColumn cn in dataTable.Columns)
                {
                    // The lookup is by column name, so the command needs a parameter for every
                    // column. A DBNull cell is passed on as DBNull.
                    sqlCommand.Parameters[cn.ColumnName].Value = row[cn];
                }
                affectedCount += await sqlCommand.ExecuteNonQueryAsync();
            }
            return affectedCount;
        }
        #endregion

        #region Get Single Field
        /// <summary>
        /// The QueryAsync overloads return the first column of every row as T. Any other columns
        /// are ignored.
        /// </summary>
        public static async Task<List<T>> QueryAsync<T>(string connectionString, string query)
        {
            return await QueryAsync<T>(connectionString, new SqlCommand(query));
        }

        public static async Task<List<T>> QueryAsync<T>(string connectionString, SqlCommand sqlCommand)
        {
            // This overload does not open the connection itself: the connection overload sees it
            // Closed and opens it. It is disposed when the awaited query returns.
            using (var conn = new SqlConnection(connectionString))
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
            sqlCommand.Connection = connection;
            // Only a Closed connection is opened. The connection is not closed afterwards, so a
            // caller's connection stays open after the call.
            if (connection.State == ConnectionState.Closed)
                await connection.OpenAsync();
            var results = new List<T>();
            using (var dr = await sqlCommand.ExecuteReaderAsync())
            {
                while (await dr.ReadAsync())
                {
                    // GetFieldValue<T> does not convert, so T must match the column's type: an int
                    // column read as long throws InvalidCastException.
                    results.Add(dr.GetFieldValue<T>(0));
                }
            }
            return results;
        }

        public static async Task<List<T>> QueryAsync<T>(SqlTransaction transaction, string query)
        {
            return await QueryAsync<T>(transaction, new SqlCommand(query));
        }

        public static async Task<List<T>> QueryAsync<T>(SqlTransaction transaction, SqlCommand sqlCommand)
        {
            // Relies on the transaction's connection already being open, and opens nothing itself.
            sqlCommand.Connection = transaction.Connection;
            sqlCommand.Transaction = transaction;
            var results = new List<T>();
            using (var dr = await sqlCommand.ExecuteReaderAsync())
            {
                while (await dr.ReadAsync())
                {
                    results.Add(dr.GetFieldValue<T>(0));
                }
            }
            return results;
        }

        /// <summary>
        /// Synchronous counterpart of QueryAsync: it collects column 0 of each row into the list.
        /// The null check runs before the command is touched.
        /// </summary>
        public static List<T> ExecuteQuery<T>(SqlConnection connection, SqlCommand command)
        {
            var result = new List<T>();
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }
            command.Connection = connection;
            try
            {
                // A Closed connection is opened here and left open for the caller to close.
                if (connection.State == ConnectionState.Closed)
                    connection.Open();
                using (var dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        result.Add(dr.GetFieldValue<T>(0));
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        public static List<T> ExecuteQuery<T>(string connectionString, SqlCommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }
            // The connection is opened before the call, so the inner overload skips its own Open.
            // It is closed in finally and then disposed.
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

        /// <summary>
        /// Wraps the text in a new command and delegates to the connection-string overload.
        /// </summary>
        public static List<T> ExecuteQuery<T>(string connectionString, string query)
        {
            var command = new SqlCommand(query);
            return ExecuteQuery<T>(connectionString, command);
        }

        #endregion

        #region Mapping

        /// <summary>
        /// Both string overloads return the delegated Task directly. Map&lt;T&gt; needs T to have a
        /// parameterless constructor because each row becomes a new T().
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
            // Opens a connection only for this mapping and disposes it after every row has been
            // read.
            using (var conn = new SqlConnection(connectionString))
            {
                await conn.OpenAsync();
                return await Map<T>(conn, sqlCommand);
            }
        }

        public static async Task<List<T>> Map<T>(SqlConnection connection, SqlCommand sqlCommand) where T : new()
        {
            // Only attaches the connection and never opens it, so the caller must pass an open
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
            // Binds the command to the transaction and its already open connection before reading.
            sqlCommand.Transaction = transaction;
            sqlCommand.Connection = transaction.Connection;
            return await Map<T>(sqlCommand);
        }

        /// <summary>
        /// Core of every Map overload: it reads the command's rows into new T objects by matching
        /// column names to property names, ignoring case. A result with no rows returns an empty
        /// list without reading the schema. A column with no property is ignored, and a property
        /// with no column keeps the value it got from new T().
        /// </summary>
        private static async Task<List<T>> Map<T>(SqlCommand sqlCommand) where T : new()
        {
            var result = new List<T>();
            using (var dataReader = await sqlCommand.ExecuteReaderAsync())
            {
                if (dataReader.HasRows)
                {
                    // Column names come from the schema table in ordinal order and are lowercased.
                    // The list index of a name therefore equals the reader's ordinal for it, which
                    // the timestamp check below depends on.
                    var dataReaderColumns = dataReader.GetSchemaTable().Rows.Cast<DataRow>().Select(row => (row["ColumnName"] as string).ToLower()).ToList();
                    var type = typeof(T);
                    List<PropertyInfo> typeProps;
                    // The lock keeps the check and the insert atomic when several threads map the
                    // same type for the first time.
                    lock (propertyDict)
                    {
                        if (!propertyDict.ContainsKey(type))
                        {
                            propertyDict[type] = type.GetProperties().Where(pInfo => pInfo.CanWrite).ToList();
                        }
                        typeProps = propertyDict[type];
                    }
                    // Narrows the cached properties to those with a matching column, comparing
                    // lowercased names: a column USER_ID fills a property named User_Id.
                    var props = typeProps.Where(pInfo => dataReaderColumns.Contains(pInfo.Name.ToLower())).ToList();

                    while (await dataReader.ReadAsync())
                    {
                        var t = new T();
                        foreach (var prop in props)
                        {
                            // Fetches the value by the property's name, which the reader resolves
                            // to the same column the name match above found.
                            var columnValue = dataReader[prop.Name];
                            var ordinal = dataReaderColumns.IndexOf(prop.Name.ToLower());
                            // Timestamp (rowversion) columns come back as a byte array. A ulong
                            // property gets its numeric value from TimeStampToULong, and any other
                            // property type goes through the local ChangeType, which returns the
                            // array unchanged for a byte[] property.
                            if (ordinal >= 0 && dataReader.GetDataTypeName(ordinal) == "timestamp")
                            {
                                if (prop.PropertyType == typeof(ulong))
                                {
                                    prop.SetValue(t, TimeStampToULong(columnValue), null);
                                }
                                else
                                {
                                    prop.SetValue(t, ChangeType(columnValue, prop.PropertyType), null);
                                }
                            }
                            else if (prop.PropertyType.BaseType?.FullName == "System.Enum" && !Convert.IsDBNull(columnValue))
                            {
                                prop.SetValue(t, columnValue, null);
                            }
                            else if (Convert.IsDBNull(columnValue))
                            {
                                var b = !Convert.IsDBNull(columnValue) ? (bool?)columnValue : null;
                                prop.SetValue(t, b, null);
                            }
                            else if (columnValue.GetType().ToString() == "System.DateTime")
                            {
                                var dt = (DateTime?)(Convert.IsDBNull(columnValue) ? null : columnValue);
                                prop.SetValue(t, dt, null);
                            }
                            else if (columnValue.GetType() == typeof(string))
                            {
                                // Strings lose their trailing spaces, so a char(10) value "AB"
                                // padded to ten characters is stored as "AB".
                                prop.SetValue(t, (columnValue as string)?.TrimEnd(), null);
                            }
                            else
                            {
                                // Any remaining value is converted to the property's type by
                                // ChangeTypeExtension.ChangeType before it is assigned.
                                prop.SetValue(t, ChangeTypeExtension.ChangeType(columnValue, prop.PropertyType), null);
                            }
                        }
                        result.Add(t);
                    }
                }
            }
            return result;
        }
        #endregion

        #region Execute Scalar
        /// <summary>
        /// The ExecuteScalar overloads return the first column of the first row. A query with no
        /// rows returns null, and a NULL value returns DBNull.Value.
        /// </summary>
        public static Task<object> ExecuteScalarAsync(string connectionString, string query)
        {
            return ExecuteScalarAsync(connectionString, new SqlCommand(query));
        }

        public static async Task<object> ExecuteScalarAsync(string connectionString, SqlCommand sqlCommand)
        {
            // Opens a connection for this single scalar and disposes it once the awaited result is
            // in.
            using (var conn = new SqlConnection(connectionString))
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
            // A Closed connection is opened and then left open for the caller.
            if (connection.State == ConnectionState.Closed)
                await connection.OpenAsync();
            return await sqlCommand.ExecuteScalarAsync();
        }

        public static Task<object> ExecuteScalarAsync(SqlTransaction transaction, string query)
        {
            return ExecuteScalarAsync(transaction, new SqlCommand(query));
        }

        public static async Task<object> ExecuteScalarAsync(SqlTransaction transaction, SqlCommand sqlCommand)
        {
            // Binds the command to the transaction, whose connection is already open.
            sqlCommand.Connection = transaction.Connection;
            sqlCommand.Transaction = transaction;
            return await sqlCommand.ExecuteScalarAsync();
        }

        /// <summary>
        /// Runs every command and discards their results. Without a transaction, each command
        /// commits on its own.
        /// </summary>
        public static async Task ExecuteScalarAsync(string connectionString, IEnumerable<SqlCommand> sqlCommands)
        {
            await ExecuteScalarAsync(connectionString, sqlCommands, false);
        }

        /// <summary>
        /// With useTransaction, all commands share one transaction that is committed only after the
        /// last one succeeds. If any command throws, Commit is skipped and disposing the
        /// transaction rolls back everything done so far. Without it, commands that ran before a
        /// failure stay applied.
        /// </summary>
        public static async Task ExecuteScalarAsync(string connectionString, IEnumerable<SqlCommand> sqlCommands, bool useTransaction)
        {
            using (var connection = new SqlConnection(connectionString))
            {
                await connection.OpenAsync();
                if (useTransaction)
                {
                    using (var transaction = connection.BeginTransaction())
                    {
                        await ExecuteScalarAsync(transaction, sqlCommands);
                        transaction.Commit();
                    }
                }
                else
                {
                    await ExecuteScalarAsync(connection, sqlCommands);
                }
            }
        }

        public static async Task ExecuteScalarAsync(SqlConnection connection, IEnumerable<SqlCommand> sqlCommands)
        {
            // Opens the connection synchronously if it is Closed, then runs the commands in order,
            // awaiting each before the next starts.
            if (connection.State == ConnectionState.Closed)
                connection.Open();
            foreach (var sqlCommand in sqlCommands)
            {
                sqlCommand.Connection = connection;
                await sqlCommand.ExecuteScalarAsync();
            }
        }

        public static async Task ExecuteScalarAsync(SqlTransaction transaction, IEnumerable<SqlCommand> sqlCommands)
        {
            // Each command is bound to the same transaction, so a caller's rollback undoes all of
            // them.
            foreach (var sqlCommand in sqlCommands)
            {
                sqlCommand.Connection = transaction.Connection;
                sqlCommand.Transaction = transaction;
                await sqlCommand.ExecuteScalarAsync();
            }
        }

        /// <summary>
        /// Synchronous ExecuteScalar overloads mirror the async ones above step for step: the same
        /// connection handling, results and transaction rules.
        /// </summary>
        public static object ExecuteScalar(string connectionString, string query)
        {
            return ExecuteScalar(connectionString, new SqlCommand(query));
        }

        public static object ExecuteScalar(string connectionString, SqlCommand sqlCommand)
        {
            // Opens a private connection, and the using block closes it after the scalar is read.
            using (var conn = new SqlConnection(connectionString))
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
            // Opens the caller's connection only when it is Closed and leaves it open afterwards.
            if (connection.State == ConnectionState.Closed)
                connection.Open();
            return sqlCommand.ExecuteScalar();
        }

        public static object ExecuteScalar(SqlTransaction transaction, string query)
        {
            return ExecuteScalar(transaction, new SqlCommand(query));
        }

        public static object ExecuteScalar(SqlTransaction transaction, SqlCommand sqlCommand)
        {
            // Needs the transaction's open connection, and sets Transaction so SqlClient accepts
            // the command.
            sqlCommand.Connection = transaction.Connection;
            sqlCommand.Transaction = transaction;
            return sqlCommand.ExecuteScalar();
        }

        /// <summary>
        /// Runs the commands without a transaction, so each one commits on its own.
        /// </summary>
        public static void ExecuteScalar(string connectionString, IEnumerable<SqlCommand> sqlCommands)
        {
            ExecuteScalar(connectionString, sqlCommands, false);
        }

        /// <summary>
        /// Same all-or-nothing rule as the async version: if a command throws, the transaction is
        /// disposed uncommitted and rolled back.
        /// </summary>
        public static void ExecuteScalar(string connectionString, IEnumerable<SqlCommand> sqlCommands, bool useTransaction)
        {
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                if (useTransaction)
                {
                    using (var transaction = connection.BeginTransaction())
                    {
                        ExecuteScalar(transaction, sqlCommands);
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
            // Opens the connection if it is Closed, then executes the commands one after another
            // and drops their results.
            if (connection.State == ConnectionState.Closed)
                connection.Open();
            foreach (var sqlCommand in sqlCommands)
            {
                sqlCommand.Connection = connection;
                sqlCommand.ExecuteScalar();
            }
        }

        public static void ExecuteScalar(SqlTransaction transaction, IEnumerable<SqlCommand> sqlCommands)
        {
            // Binds every command to the caller's transaction, so commit or rollback is left to
            // the caller.
            foreach (var sqlCommand in sqlCommands)
            {
                sqlCommand.Connection = transaction.Connection;
                sqlCommand.Transaction = transaction;
                sqlCommand.ExecuteScalar();
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// convert timestamp data to ulong
        /// </summary>
        /// <param name="timeStamp">[timestamp] data</param>
        /// <returns>ulong</returns>
        public static ulong TimeStampToULong(object timeStamp)
        {
            // Anything that is not a non-empty byte array gives 0, and so do null and an empty
            // array.
            if (timeStamp != null && timeStamp is byte[])
            {
                var array = timeStamp as byte[];
                if (array.Length > 0)
                {
                    // SQL Server sends a rowversion most significant byte first, and BitConverter
                    // reads the machine's order, little-endian on common hardware. Reversing turns
                    // 00 00 00 00 00 00 07 D1 into D1 07 00 00 00 00 00 00, read as 0x7D1 = 2001.
                    // Array.Reverse works in place, so the caller's array is changed too. ToUInt64
                    // needs at least eight bytes.
                    Array.Reverse(array);
                    return BitConverter.ToUInt64(array, 0);
                }
            }
            return 0;
        }

        /// <summary>
        /// Converts a value to a target type and unwraps Nullable targets: a long 5 for an int?
        /// property becomes the int 5, and null for a Nullable target stays null. A value already
        /// of the target type comes back unchanged from Convert.ChangeType.
        /// </summary>
        private static object ChangeType(object value, Type conversion)
        {
            var t = conversion;
            if (t.IsGenericType && t.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
            {
                if (value == null)
                {
                    return null;
                }

                t = Nullable.GetUnderlyingType(t);
            }

            return Convert.ChangeType(value, t);
        }
        #endregion

        #region Insert/Update

        #region private method
        /// <summary>
        /// 依照Model的主鍵建立刪除指令
        /// </summary>
        /// <typeparam name="T">要刪除的Model型態</typeparam>
        /// <param name="tableName">表格名稱</param>
        /// <param name="sourceModel">要刪除的Model</param>
        /// <returns></returns>
        private static SqlCommand GetDeleteDataQuery<T>(string tableName, T sourceModel)
        {
            // A null model yields a command with empty text. SqlClient refuses to execute such a
            // command, so the delete fails rather than running.
            if (sourceModel == null)
            {
                return new SqlCommand(string.Empty);
            }
            // The key property's name is put into the WHERE clause, and its value goes through a
            // parameter. A model of runtime type Order whose key property ID is 5 gives DELETE
            // [Orders] WHERE ID = @keyValue, with @keyValue set to 5.
            var sqlCommandString = @"DELETE [" + tableName + "] WHERE {0} = @keyValue";
            var t = sourceModel.GetType();
            var properties = t.GetProperties();
            // The key is looked up on the model's runtime type, not on T.
            var keyPropertyName = AttributeHelper.GetKeyPropertyName(t);
            var keyProperty = properties.FirstOrDefault(o => keyPropertyName == o.Name);
            if (keyProperty == null)
            {
                throw new Exception("Cannot found the Primary Key, please use the method DeleteData(string connectionString, string tableName, int value, string tableID).");
            }
            var cmd = new SqlCommand(string.Format(sqlCommandString, keyProperty.Name));
            // A null key value is sent as DBNull.
            cmd.Parameters.AddWithValue("@keyValue", keyProperty.GetValue(sourceModel) ?? DBNull.Value);
            return cmd;
        }

        /// <summary>
        /// 依照property name取得對應的property value
        /// </summary>
        /// <param name="src"></param>
        /// <param name="propName"></param>
        /// <returns></returns>
        private static object GetPropValue(object src, string propName)
        {
            // The property must exist publicly on the runtime type of src. Otherwise GetProperty
            // returns null and the call throws.
            return src.GetType().GetProperty(propName).GetValue(src, null);
        }

        /// <summary>
        /// 取得PropertyInfo的Type Name, 取代原本的Type.FullName, 若是Nullable則回傳Nullable內的Type FullName, 否則回傳原本的Type
        /// </summary>
        /// <param name="propertyInfo"></param>
        /// <returns></returns>
        private static string GetTypeNameIncludedNullable(PropertyInfo propertyInfo)
        {
            // Unwraps Nullable so that int? reports "System.Int32" and Guid? reports
            // "System.Guid". Enums report their own full name.
            var type = propertyInfo.PropertyType;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                type = type.GetGenericArguments()[0];
            }
            return type.FullName;
        }

        /// <summary>
        /// Get Table Schema
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        private static List<Models.DataMappingColumn> GetSchemaByTableName(SqlConnection conn, string tableName)
        {
            // The restrictions for the Columns collection go in the order catalog, schema, table.
            // Only the table is fixed here, so tables with this name in different schemas
            // contribute all their columns.
            return GetColumnList(conn.GetSchema("Columns", new[] { null, null, tableName }));
        }

        /// <summary>
        /// 轉換Table Schema成DataMappingColumn, 方便之後取出操作結果集合
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        private static List<Models.DataMappingColumn> GetColumnList(DataTable table)
        {
            // Turns each schema row into a lowercased column name and a maximum length.
            // Non-character columns have no length and get Int32.MaxValue. SQL Server reports -1
            // for (max) types, and that value is passed on as the parameter size.
            var dataMappingColumnList = new List<Models.DataMappingColumn>();
            foreach (DataRow row in table.Rows)
            {
                var dataMappingColumn = new Models.DataMappingColumn()
                {
                    Name = row["COLUMN_NAME"].ToString().ToLower(),
                    MaximumLength = row["CHARACTER_MAXIMUM_LENGTH"] is int ? (int)row["CHARACTER_MAXIMUM_LENGTH"] : Int32.MaxValue
                };
                dataMappingColumnList.Add(dataMappingColumn);
            }
            return dataMappingColumnList;
        }

        /// <summary>
        /// 取得插入的Model與資料庫中的Column之對應
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="modelType"></param>
        /// <param name="tableName"></param>
        /// <param name="ignoreColumns"></param>
        /// <param name="shouldInsertKey"></param>
        /// <returns></returns>
        private static Dictionary<PropertyInfo, Models.DataMappingColumn> GetColumnMapping(SqlConnection cn, Type modelType, string tableName, List<string> ignoreColumns = null, bool shouldInsertKey = false)
        {
            // Returns the writable mapping for an insert or update: the model properties that have
            // a same-named table column, ignoring case. The pairs are kept in the order
            // GetProperties returns the properties.
            var columnList = DataHelpers.GetSchemaByTableName(cn, tableName);
            var properties = modelType.GetProperties();
            var propertyList = new Dictionary<PropertyInfo, Models.DataMappingColumn>();
            var keyColumnName = AttributeHelper.GetKeyPropertyName(modelType);
            foreach (var pInfo in properties)
            {
                var column = columnList.FirstOrDefault(o => o.Name == pInfo.Name.ToLower());
                if (column == null)
                {
                    continue;
                }
                // Names in ignoreColumns are matched without regard to case, and null entries are
                // skipped.
                if (ignoreColumns != null && ignoreColumns.Any(a => a != null && a.Equals(column.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }
                // The key is left out unless shouldInsertKey is true. Update and upsert callers
                // pass true because their WHERE clause needs the @key parameter that only a mapped
                // property provides. The comparison with the key name is case-sensitive.
                if (!shouldInsertKey && pInfo.Name == keyColumnName)
                {
                    continue;
                }
                // A property named exactly DBTimeStamp is never written, even when the table has
                // that column.
                if (pInfo.Name == "DBTimeStamp")
                {
                    continue;
                }

                // Example: a model with ID, Name and DBTimeStamp against columns id, name and
                // dbtimestamp, with ID as key and shouldInsertKey false, maps only Name.
                propertyList.Add(pInfo, column);
            }
            return propertyList;
        }
        /// <summary>
        /// 取得新增資料指令
        /// </summary>
        /// <param name="properties"></param>
        /// <param name="sourceModel"></param>
        /// <returns></returns>
        private static SqlCommand GetInsertCommand(Dictionary<PropertyInfo, Models.DataMappingColumn> properties, object sourceModel, string tableName)
        {
            // Builds the INSERT text and then fills its parameters from this model's property
            // values.
            var cmd = GetInsertCommand(properties, tableName);
            BuildCommandParameters(cmd, properties, sourceModel);
            return cmd;
        }

        private static SqlCommand GetInsertCommand(Dictionary<PropertyInfo, Models.DataMappingColumn> properties, string tableName)
        {
            // The trailing SELECT SCOPE_IDENTITY() returns the identity value created by this
            // INSERT, or NULL when the table has no identity column. ExecuteScalar returns that
            // value as the new key.
            var sqlCommandString = @"INSERT INTO [" + tableName + "] ({0}) VALUES ({1}); SELECT SCOPE_IDENTITY();";
            // Column and parameter names both come from the property names. Mapping Name and Price
            // for Orders gives INSERT INTO [Orders] ([Name],[Price]) VALUES (@Name,@Price).
            var columns = string.Join(",", properties.Keys.Select(o => string.Format("[{0}]", o.Name)));
            var values = string.Join(",", properties.Keys.Select(o => "@" + o.Name));

            var sqlCmd = new SqlCommand();
            sqlCommandString = string.Format(sqlCommandString, columns.Trim(','), values.Trim(','));
            sqlCmd.CommandText = sqlCommandString;
            return sqlCmd;
        }

        private static void BuildCommandParameters(SqlCommand cmd, Dictionary<PropertyInfo, Models.DataMappingColumn> properties, object sourceModel)
        {
            // Clearing first lets the Multiple methods reuse one command for many models,
            // rebuilding its parameters for each one.
            cmd.Parameters.Clear();
            foreach (var item in properties.Keys)
            {
                var column = properties[item];
                var name = item.Name;
                var value = GetPropValue(sourceModel, name);
                var typeName = GetTypeNameIncludedNullable(item);
                // Null property values become DBNull before the type branches below see them.
                if (value == null)
                {
                    value = DBNull.Value;
                }

                // Enum properties are sent as Int, using the value from EnumHelper.GetIndexByEnum.
                // A Nullable enum does not match this test and ends in the final Int branch with
                // its value as read.
                if (item.PropertyType.BaseType?.FullName == "System.Enum")
                {
                    value = EnumHelper.GetIndexByEnum(value);
                    cmd.Parameters.Add("@" + name, System.Data.SqlDbType.Int).Value = value;
                }
                else if (typeName == "System.DateTime")
                {
                    cmd.Parameters.Add("@" + name, System.Data.SqlDbType.DateTime).Value = value;
                }
                else if (typeName == "System.String")
                {
                    // Strings are sent as NVarChar with the column's schema length as size. A null
                    // string is sent as an empty string, not as NULL.
                    cmd.Parameters.Add("@" + name, System.Data.SqlDbType.NVarChar, column.MaximumLength).Value = value == DBNull.Value ? string.Empty : value;
                }
                else if (typeName == "System.Boolean")
                {
                    // true and false become 1 and 0, while a null bool? stays DBNull.
                    if (value != DBNull.Value)
                    {
                        value = (bool)value ? 1 : 0;
                    }
                    cmd.Parameters.Add("@" + name, System.Data.SqlDbType.Bit).Value = value;
                }
                else if (typeName == "System.Decimal")
                {
                    cmd.Parameters.Add("@" + name, System.Data.SqlDbType.Decimal).Value = value;
                }
                else if (typeName == "System.Single" || typeName == "System.Double")
                {
                    // Both float and double go out as SQL float.
                    cmd.Parameters.Add("@" + name, System.Data.SqlDbType.Float).Value = value;
                }
                else if (typeName == "System.Byte[]")
                {
                    cmd.Parameters.Add("@" + name, System.Data.SqlDbType.Binary).Value = value;
                }
                else if (typeName == "System.Guid")
                {
                    cmd.Parameters.Add("@" + name, System.Data.SqlDbType.UniqueIdentifier).Value = value;
                }
                else if (typeName == "System.Int64")
                {
                    cmd.Parameters.Add("@" + name, System.Data.SqlDbType.BigInt).Value = value;
                }
                else
                {
                    // Every type not listed above, such as int, short or byte, is sent as Int.
                    cmd.Parameters.Add("@" + name, System.Data.SqlDbType.Int).Value = value;
                }
            }
        }

        /// <summary>
        /// 依照更新的Model建立SqlCommand
        /// </summary>
        /// <param name="properties">欄位對應</param>
        /// <param name="sourceModel">要更新的Model</param>
        /// <param name="tableName">資料表名稱</param>
        /// <param name="identityColumnName">主鍵欄位名稱</param>
        /// <returns></returns>
        private static SqlCommand GetUpdateCommand(Dictionary<PropertyInfo, Models.DataMappingColumn> properties, object sourceModel, string tableName, string identityColumnName)
        {
            // Builds the UPDATE text and then fills its parameters from the model, including the
            // key that the WHERE clause needs.
            var cmd = GetUpdateCommand(properties, tableName, identityColumnName);
            BuildCommandParameters(cmd, properties, sourceModel);
            return cmd;
        }

        private static SqlCommand GetUpdateCommand(Dictionary<PropertyInfo, Models.DataMappingColumn> properties, string tableName, string identityColumnName)
        {
            var sqlCmd = new SqlCommand();

            var sqlCommandString = @"UPDATE [" + tableName + "] SET {0} WHERE {1} ";
            // Every mapped property except the key goes into SET. For Orders with ID, Name and
            // Price this gives UPDATE [Orders] SET [Name] = @Name,[Price] = @Price WHERE [ID] =
            // @ID.
            var columns = string.Join(",", properties.Keys.Where(o => o.Name != identityColumnName).Select(o => string.Format("[{0}] = @{0}", o.Name)));
            var wheres = string.Format("[{0}] = @{0}", identityColumnName);

            sqlCommandString = string.Format(sqlCommandString, columns, wheres);
            sqlCmd.CommandText = sqlCommandString;
            return sqlCmd;
        }

        /// <summary>
        /// Upsert by primary key for one model: the text comes from the overload further down, and
        /// the parameters from this model.
        /// </summary>
        private static SqlCommand GetInsertOrUpdateCommand(Dictionary<PropertyInfo, Models.DataMappingColumn> properties, object sourceModel, string tableName, string identityColumnName, bool shouldInsertKey)
        {
            var cmd = GetInsertOrUpdateCommand(properties, tableName, identityColumnName, shouldInsertKey);
            BuildCommandParameters(cmd, properties, sourceModel);
            return cmd;
        }

        /// <summary>
        /// Upsert matched on uniqueKeyName instead of the primary key. If a row with that value
        /// exists, it is updated and its identity column is selected. Otherwise the model is
        /// inserted and the new identity is returned. The unique key property must be mapped so
        /// that its parameter exists.
        /// </summary>
        private static SqlCommand GetInsertOrUpdateByUniqueKeyCommand(Dictionary<PropertyInfo, Models.DataMappingColumn> properties, object sourceModel, string tableName, string identityColumnName, string uniqueKeyName, bool shouldInsertKey)
        {
            var sqlCommand = new SqlCommand();

            var wheres = string.Format("[{0}] = @{0}", uniqueKeyName);
            // Neither the key nor the unique key is written by the update, so the matching column
            // itself is never changed.
            var updateStatements = string.Join(",", properties.Keys.Where(o => o.Name != identityColumnName && o.Name != uniqueKeyName).Select(o => string.Format("[{0}] = @{0}", o.Name)));
            var insertColumns = string.Join(",", properties.Keys.Where(o => shouldInsertKey || o.Name != identityColumnName).Select(o => string.Format("[{0}]", o.Name)));
            var insertValues = string.Join(",", properties.Keys.Where(o => shouldInsertKey || o.Name != identityColumnName).Select(o => string.Format("@{0}", o.Name)));

            // WITH (NOLOCK) lets the existence check and the key lookup read without taking shared
            // locks.
            var sqlCommandString = @"
                            IF EXISTS(SELECT 1 FROM [" + tableName + "] WITH (NOLOCK) WHERE " + wheres + @")
                                BEGIN            
                                    UPDATE [" + tableName + "] SET " + updateStatements + " WHERE " + wheres + @";
                                    SELECT TOP 1 " + identityColumnName + " FROM [" + tableName + "] WITH (NOLOCK) WHERE " + wheres + @";
                                END
                            ELSE
                                BEGIN            
                                    INSERT INTO [" + tableName + "] (" + insertColumns + ") VALUES (" + insertValues + @");
                                    SELECT SCOPE_IDENTITY();
                                END";
            sqlCommand.CommandText = sqlCommandString;
            BuildCommandParameters(sqlCommand, properties, sourceModel);

            return sqlCommand;
        }

        /// <summary>
        /// 如果存在就更新，不存在就插入(如果hasAutoIncreasedKey為true，不插入自動新增欄位)
        /// </summary>
        /// <param name="properties"></param>
        /// <param name="sourceModel"></param>
        /// <param name="tableName"></param>
        /// <param name="identityColumnName"></param>
        /// <param name="shouldInsertKey"></param>
        /// <returns></returns>
        private static SqlCommand GetInsertOrUpdateCommand(Dictionary<PropertyInfo, Models.DataMappingColumn> properties, string tableName, string identityColumnName, bool shouldInsertKey)
        {
            // Builds a primary-key upsert text whose single scalar result is always the row's key:
            // an existing row is updated and its own key is echoed back, and a missing row is
            // inserted and SCOPE_IDENTITY() is returned. A model with ID 7 present returns 7,
            // while ID 0 absent inserts and returns the new identity, say 42.
            var sqlCommand = new SqlCommand();

            var wheres = string.Format("[{0}] = @{0}", identityColumnName);
            var updateStatements = string.Join(",", properties.Keys.Where(o => o.Name != identityColumnName).Select(o => string.Format("[{0}] = @{0}", o.Name)));
            // With shouldInsertKey false, the key is left out of the INSERT so the database
            // generates it. With true, the model's key value is inserted as given.
            var insertColumns = string.Join(",", properties.Keys.Where(o => shouldInsertKey || o.Name != identityColumnName).Select(o => string.Format("[{0}]", o.Name)));
            var insertValues = string.Join(",", properties.Keys.Where(o => shouldInsertKey || o.Name != identityColumnName).Select(o => string.Format("@{0}", o.Name)));

            var sqlCommandString = @"
                            IF EXISTS(SELECT 1 FROM [" + tableName + "] WITH (NOLOCK) WHERE " + wheres + @")
                                BEGIN            
                                    UPDATE [" + tableName + "] SET " + updateStatements + " WHERE " + wheres + @";
                                    SELECT @" + identityColumnName + @";
                                END
                            ELSE
                                BEGIN            
                                    INSERT INTO [" + tableName + "] (" + insertColumns + ") VALUES (" + insertValues + @");
                                    SELECT SCOPE_IDENTITY();
                                END";
            sqlCommand.CommandText = sqlCommandString;
            return sqlCommand;
        }


        private static int SetKeyValueBackToModel<T>(T sourceModel, object key)
        {
            var modelType = typeof(T);
            // Finds the key property name for T and delegates.
            var keyColumnName = AttributeHelper.GetKeyPropertyName(modelType);
            return SetKeyValueBackToModel<T>(sourceModel, key, modelType, keyColumnName);
        }

        private static int SetKeyValueBackToModel<T>(T sourceModel, object key, Type modelType, string keyColumnName)
        {
            var newKey = 0;
            // The key is parsed from its text form. SCOPE_IDENTITY() arrives as a decimal such as
            // 42, whose text "42" parses to 42. DBNull gives empty text, so it parses to 0, and so
            // does a non-numeric or out-of-range key. In those cases the model is not touched.
            if (key != null && Int32.TryParse(key.ToString(), out newKey))
            {
                if (!string.IsNullOrWhiteSpace(keyColumnName))
                {
                    try
                    {
                        // Any failure here is swallowed, whether the property is missing or does
                        // not accept an int. The parsed value is returned anyway.
                        modelType.GetProperty(keyColumnName).SetValue(sourceModel, newKey);
                    }
                    catch
                    {

                    }
                }
            }
            return newKey;
        }

        /// <summary>
        /// Same parsing as above, but it takes a PropertyInfo resolved once for a whole list. A
        /// null property only skips the write-back.
        /// </summary>
        private static int SetKeyValueBackToModel<T>(T sourceModel, object key, PropertyInfo keyProperty)
        {
            var newKey = 0;
            if (key != null && Int32.TryParse(key.ToString(), out newKey))
            {
                if (keyProperty != null)
                {
                    try
                    {
                        keyProperty.SetValue(sourceModel, newKey);
                    }
                    catch
                    {
                        // Do Nothing
                    }
                }
            }
            return newKey;
        }
        #endregion

        #region public method
        /// <summary>
        /// 插入資料(AutoIncreased)
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sourceModel"></param>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public static async Task<bool> InsertMultipleData<T>(string connectionString, List<T> sourceModels, string tableName, List<string> ignoreColumns = null, bool shouldInsertKey = false)
        {
            // An empty or null list counts as success and never opens a connection.
            if (sourceModels == null || !sourceModels.Any())
            {
                return true;
            }

            using (var cn = new SqlConnection(connectionString))
            {
                await cn.OpenAsync();
                return await InsertMultipleData(cn, sourceModels, tableName, ignoreColumns, shouldInsertKey);
            }
        }

        /// <summary>
        /// Inserts each model with one reused INSERT command, one execution per model and no
        /// transaction of its own. Each new identity is written back into its model. It returns
        /// true whenever no exception occurs.
        /// </summary>
        public static async Task<bool> InsertMultipleData<T>(SqlConnection sqlConnection, List<T> sourceModels, string tableName, List<string> ignoreColumns = null, bool shouldInsertKey = false)
        {
            if (sourceModels == null || !sourceModels.Any())
            {
                return true;
            }

            // The mapping is built from the first element's runtime type, so that element must not
            // be null, even though later null entries are skipped.
            var t = sourceModels.First().GetType();
            var properties = GetColumnMapping(sqlConnection, t, tableName, ignoreColumns, shouldInsertKey);
            // With shouldInsertKey, no key is written back, because the caller supplies the keys.
            var keyColumnName = shouldInsertKey ? string.Empty : AttributeHelper.GetKeyPropertyName(t);
            var keyProperty = string.IsNullOrWhiteSpace(keyColumnName) ? null : t.GetProperty(keyColumnName);
            if (keyProperty != null)
            {
                // Keys are written back only through a writable int property. For any other key,
                // the models keep their values.
                if (!(keyProperty.CanWrite && keyProperty.PropertyType == typeof(Int32)))
                {
                    keyProperty = null;
                }
            }
            using (var cmd = GetInsertCommand(properties, tableName))
            {
                cmd.Connection = sqlConnection;
                foreach (var sourceModel in sourceModels)
                {
                    if (sourceModel == null)
                    {
                        continue;
                    }
                    // Each model replaces the previous parameter set before the command runs.
                    BuildCommandParameters(cmd, properties, sourceModel);
                    var key = await cmd.ExecuteScalarAsync();
                    SetKeyValueBackToModel<T>(sourceModel, key, keyProperty);
                }
            }
            return true;
        }

        /// <summary>
        /// Returns -1 for a null model. Otherwise it returns the new key parsed as an int, or 0
        /// when none could be parsed.
        /// </summary>
        public static async Task<int> InsertData<T>(string connectionString, T sourceModel, string tableName, List<string> ignoreColumns = null, bool shouldInsertKey = false)
        {
            if (sourceModel == null)
            {
                return -1;
            }
            using (var cn = new SqlConnection(connectionString))
            {
                await cn.OpenAsync();
                return await InsertData<T>(cn, sourceModel, tableName, ignoreColumns, shouldInsertKey);
            }
        }

        public static async Task<int> InsertData<T>(SqlConnection sqlConnection, T sourceModel, string tableName, List<string> ignoreColumns = null, bool shouldInsertKey = false)
        {
            if (sourceModel == null)
            {
                return -1;
            }

            // Uses the static type T, not the model's runtime type, to choose the columns and the
            // key.
            var modelType = typeof(T);
            var properties = GetColumnMapping(sqlConnection, modelType, tableName, ignoreColumns, shouldInsertKey);
            // An empty key name still lets the parsed key be returned, but skips writing it into
            // the model.
            var keyColumnName = shouldInsertKey ? string.Empty : AttributeHelper.GetKeyPropertyName(modelType);
            using (var cmd = GetInsertCommand(properties, sourceModel, tableName))
            {
                // This overload opens the connection if it is Closed, so a closed connection
                // passed in is accepted here.
                var key = await ExecuteScalarAsync(sqlConnection, cmd);
                return SetKeyValueBackToModel<T>(sourceModel, key, modelType, keyColumnName);
            }
        }

        /// <summary>
        /// 插入資料並回傳目標型別(用於非自動新增主鍵的Insert fn)
        /// </summary>
        /// <typeparam name="Tin"></typeparam>
        /// <typeparam name="Tout"></typeparam>
        /// <param name="connectionString"></param>
        /// <param name="sourceModel"></param>
        /// <param name="tableName"></param>
        /// <param name="ignoreColumns"></param>
        /// <returns></returns>
        public static async Task<Tout> InsertData<Tin, Tout>(string connectionString, Tin sourceModel, string tableName, List<string> ignoreColumns = null, bool shouldInsertKey = false)
        {
            // Returns default(Tout) for a null model. Otherwise it opens a connection for the
            // single insert.
            if (sourceModel == null)
            {
                return default(Tout);
            }
            using (var cn = new SqlConnection(connectionString))
            {
                await cn.OpenAsync();
                return await InsertData<Tin, Tout>(cn, sourceModel, tableName, ignoreColumns, shouldInsertKey);
            }
        }

        /// <summary>
        /// 插入資料並回傳目標型別(用於非自動新增主鍵的Insert fn)
        /// </summary>
        /// <typeparam name="Tin"></typeparam>
        /// <typeparam name="Tout"></typeparam>
        /// <param name="sqlConnection"></param>
        /// <param name="sourceModel"></param>
        /// <param name="tableName"></param>
        /// <param name="ignoreColumns"></param>
        /// <returns></returns>
        public static async Task<Tout> InsertData<Tin, Tout>(SqlConnection sqlConnection, Tin sourceModel, string tableName, List<string> ignoreColumns = null, bool shouldInsertKey = false)
        {
            // Inserts the model and returns the scalar result converted to Tout. The model itself
            // is not updated with the key.
            if (sourceModel == null)
            {
                return default(Tout);
            }

            var modelType = typeof(Tin);
            var properties = GetColumnMapping(sqlConnection, modelType, tableName, ignoreColumns, shouldInsertKey);
            using (var cmd = GetInsertCommand(properties, sourceModel, tableName))
            {
                var key = await ExecuteScalarAsync(sqlConnection, cmd);
                // A NULL SCOPE_IDENTITY(), as from a table without an identity column, gives
                // default(Tout).
                if (key != null && key is not DBNull)
                {
                    // Nullable targets are unwrapped before converting: for Tout long?, a decimal
                    // 42 becomes 42L.
                    return (Tout)Convert.ChangeType(key, Nullable.GetUnderlyingType(typeof(Tout)) ?? typeof(Tout));
                }
                return default(Tout);
            }
        }
        /// <summary>
        /// 更新Model(identityColumnName)
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sourceModel"></param>
        /// <param name="connectionString"></param>
        /// <param name="tableName"></param>
        /// <param name="ignoreColumns"></param>
        /// <returns></returns>
        public static async Task<bool> UpdateMultipleData<T>(string connectionString, List<T> sourceModels, string tableName, List<string> ignoreColumns = null)
        {
            // An empty or null list returns true without connecting.
            if (sourceModels == null || sourceModels.Count == 0)
            {
                return true;
            }

            using (var cn = new SqlConnection(connectionString))
            {
                await cn.OpenAsync();
                return await UpdateMultipleData(cn, sourceModels, tableName, ignoreColumns);
            }
        }

        /// <summary>
        /// 更新Model(identityColumnName)
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sourceModel"></param>
        /// <param name="connectionString"></param>
        /// <param name="tableName"></param>
        /// <param name="ignoreColumns"></param>
        /// <returns></returns>
        public static async Task<bool> UpdateMultipleData<T>(SqlConnection sqlConnection, List<T> sourceModels, string tableName, List<string> ignoreColumns = null)
        {
            // Updates each model with one reused UPDATE command and no transaction of its own. It
            // returns true even when some keys match no row.
            if (sourceModels == null || sourceModels.Count == 0)
            {
                return true;
            }

            var t = typeof(T);
            // Passing true keeps the key in the mapping, so @key exists for the WHERE clause.
            var properties = GetColumnMapping(sqlConnection, t, tableName, ignoreColumns, true);
            var identityColumnName = AttributeHelper.GetKeyPropertyName(t);
            // Without a key property name no UPDATE can be formed, so the method returns false
            // before executing anything.
            if (string.IsNullOrWhiteSpace(identityColumnName))
            {
                return false;
            }
            try
            {
                using (var cmd = GetUpdateCommand(properties, tableName, identityColumnName))
                {
                    cmd.Connection = sqlConnection;
                    foreach (var sourceModel in sourceModels)
                    {
                        if (sourceModel == null)
                        {
                            continue;
                        }
                        BuildCommandParameters(cmd, properties, sourceModel);
                        await cmd.ExecuteNonQueryAsync();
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
        /// 更新Model(identityColumnName)
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sourceModel"></param>
        /// <param name="connectionString"></param>
        /// <param name="tableName"></param>
        /// <param name="ignoreColumns"></param>
        /// <returns></returns>
        public static async Task<bool> UpdateData<T>(string connectionString, T sourceModel, string tableName, List<string> ignoreColumns = null)
        {
            // A null model counts as success. Otherwise it opens a connection for the update.
            if (sourceModel == null)
            {
                return true;
            }

            using (var cn = new SqlConnection(connectionString))
            {
                await cn.OpenAsync();
                return await UpdateData(cn, sourceModel, tableName, ignoreColumns);
            }
        }

        /// <summary>
        /// 更新Model(identityColumnName)
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sourceModel"></param>
        /// <param name="connectionString"></param>
        /// <param name="tableName"></param>
        /// <param name="ignoreColumns"></param>
        /// <returns></returns>
        public static async Task<bool> UpdateData<T>(SqlConnection cn, T sourceModel, string tableName, List<string> ignoreColumns = null)
        {
            // Uses the model's runtime type, so a null model throws here.
            var type = sourceModel.GetType();
            var properties = GetColumnMapping(cn, type, tableName, ignoreColumns, true);
            var identityColumnName = AttributeHelper.GetKeyPropertyName(type);
            if (string.IsNullOrWhiteSpace(identityColumnName))
            {
                return false;
            }
            using (var cmd = GetUpdateCommand(properties, sourceModel, tableName, identityColumnName))
            {
                // The connection is not opened by this call, so it must already be open. The
                // result is true only if at least one row changed: a key of 99 with no such row
                // gives false.
                return (await ExecuteNonQueryAsync(cn, cmd)) > 0;
            }
        }

        /// <summary>
        /// 如果Model存在key值並且表單有insert，則update，如果沒有則insert
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sourceModel"></param>
        /// <param name="connectionString"></param>
        /// <param name="tableName"></param>
        /// <param name="ignoreColumns"></param>
        /// <returns></returns>
        public static async Task<int> InsertOrUpdateData<T>(string connectionString, T sourceModel, string tableName, List<string> ignoreColumns = null, bool shouldInsertKey = false)
        {
            // Returns -1 for a null model. Otherwise it opens a connection for the upsert.
            if (sourceModel == null)
            {
                return -1;
            }
            using (var cn = new SqlConnection(connectionString))
            {
                await cn.OpenAsync();
                return await InsertOrUpdateData<T>(cn, sourceModel, tableName, ignoreColumns, shouldInsertKey);
            }
        }

        /// <summary>
        /// 如果Model存在key值並且表單有insert，則update，如果沒有則insert
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sourceModel"></param>
        /// <param name="connectionString"></param>
        /// <param name="tableName"></param>
        /// <param name="ignoreColumns"></param>
        /// <returns></returns>
        public static async Task<int> InsertOrUpdateData<T>(SqlConnection sqlConnection, T sourceModel, string tableName, List<string> ignoreColumns = null, bool shouldInsertKey = false)
        {
            // Upserts one model by its key and returns the key: the existing key after an update,
            // or the new identity after an insert. It also writes that key into the model.
            if (sourceModel == null)
            {
                return -1;
            }

            var modelType = typeof(T);
            // The mapping always includes the key so the upsert's @key parameter exists.
            // shouldInsertKey only decides whether the INSERT branch writes that key.
            var properties = GetColumnMapping(sqlConnection, modelType, tableName, ignoreColumns, true);
            var keyColumnName = AttributeHelper.GetKeyPropertyName(modelType);
            using (var cmd = GetInsertOrUpdateCommand(properties, sourceModel, tableName, keyColumnName, shouldInsertKey))
            {
                var key = await ExecuteScalarAsync(sqlConnection, cmd);
                var newKey = SetKeyValueBackToModel<T>(sourceModel, key, modelType, keyColumnName);
                return newKey;
            }
        }

        /// <summary>
        /// An empty or null list returns true without connecting.
        /// </summary>
        public static async Task<bool> InsertOrUpdateMultipleData<T>(string connectionString, List<T> sourceModels, string tableName, List<string> ignoreColumns = null, bool shouldInsertKey = false)
        {
            if (sourceModels == null || !sourceModels.Any())
            {
                return true;
            }

            using (var cn = new SqlConnection(connectionString))
            {
                await cn.OpenAsync();
                return await InsertOrUpdateMultipleData(cn, sourceModels, tableName, ignoreColumns, shouldInsertKey);
            }
        }

        /// <summary>
        /// Upserts each model with one reused command and no transaction of its own. Each returned
        /// key is written into its model through a writable int key property.
        /// </summary>
        public static async Task<bool> InsertOrUpdateMultipleData<T>(SqlConnection sqlConnection, List<T> sourceModels, string tableName, List<string> ignoreColumns = null, bool shouldInsertKey = false)
        {
            if (sourceModels == null || !sourceModels.Any())
            {
                return true;
            }

            var t = typeof(T);
            var properties = GetColumnMapping(sqlConnection, t, tableName, ignoreColumns, true);
            var keyColumnName = AttributeHelper.GetKeyPropertyName(typeof(T));
            var keyProperty = string.IsNullOrWhiteSpace(keyColumnName) ? null : t.GetProperty(keyColumnName);
            if (keyProperty != null)
            {
                if (!(keyProperty.CanWrite && keyProperty.PropertyType == typeof(Int32)))
                {
                    keyProperty = null;
                }
            }
            using (var cmd = GetInsertOrUpdateCommand(properties, tableName, keyColumnName, shouldInsertKey))
            {
                cmd.Connection = sqlConnection;
                foreach (var sourceModel in sourceModels)
                {
                    if (sourceModel == null)
                    {
                        continue;
                    }
                    BuildCommandParameters(cmd, properties, sourceModel);
                    // Each model's key comes from the upsert's scalar: its own key after an
                    // update, or the new identity after an insert.
                    var key = await cmd.ExecuteScalarAsync();
                    SetKeyValueBackToModel<T>(sourceModel, key, keyProperty);
                }
            }
            return true;
        }

        #endregion
        #region Delete

        /// <summary>
        /// Deletes the rows whose key column equals value. It returns true when at least one row
        /// was removed.
        /// </summary>
        public static async Task<bool> DeleteData(string connectionString, string tableName, int value, string keyColumn = "ID")
        {
            using (var cn = new SqlConnection(connectionString))
            {
                await cn.OpenAsync();
                return await DeleteData(cn, tableName, value, keyColumn);
            }
        }

        public static async Task<bool> DeleteData(SqlConnection sqlConnection, string tableName, int value, string keyColumn = "ID")
        {
            // The int is written into the text, so DeleteData(cn, "Orders", 5) runs DELETE
            // [Orders] WHERE ID = 5.
            var query = string.Format(@"DELETE [{0}] WHERE {1} = {2}", tableName, keyColumn, value);
            // This overload of ExecuteNonQueryAsync does not open the connection, so it must
            // already be open.
            return (await ExecuteNonQueryAsync(sqlConnection, query)) > 0;
        }

        /// <summary>
        /// Delete() using model
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="connectionString"></param>
        /// <param name="sourceModel"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public static async Task<bool> DeleteData<T>(string connectionString, T sourceModel, string tableName)
        {
            // Opens a connection and deletes the single row that matches the model's key.
            using (var cn = new SqlConnection(connectionString))
            {
                await cn.OpenAsync();
                return await DeleteData(cn, sourceModel, tableName);
            }
        }

        /// <summary>
        /// Delete() using model
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sqlConnection"></param>
        /// <param name="sourceModel"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public static async Task<bool> DeleteData<T>(SqlConnection sqlConnection, T sourceModel, string tableName)
        {
            // The delete is keyed on the model's key property. It returns true when at least one
            // row was removed.
            var cmd = GetDeleteDataQuery<T>(tableName, sourceModel);
            return (await ExecuteNonQueryAsync(sqlConnection, cmd)) > 0;
        }

        /// <summary>
        /// An empty or null list returns true without connecting.
        /// </summary>
        public static async Task<bool> DeleteMultipleData<T>(string connectionString, List<T> sourceModels, string tableName)
        {
            if (sourceModels == null || sourceModels.Count == 0)
            {
                return true;
            }

            using (var cn = new SqlConnection(connectionString))
            {
                await cn.OpenAsync();
                return await DeleteMultipleData(cn, sourceModels, tableName);
            }
        }

        /// <summary>
        /// Deletes the models one by one by key, with no transaction. The result ignores how many
        /// rows each delete removed, so it is always true unless a delete throws.
        /// </summary>
        public static async Task<bool> DeleteMultipleData<T>(SqlConnection connectionString, List<T> sourceModels, string tableName)
        {
            if (sourceModels == null || sourceModels.Count == 0)
            {
                return true;
            }
            foreach (var m in sourceModels)
            {
                await DeleteData(connectionString, m, tableName);
            }
            return true;
        }

        #endregion
        #endregion
    }
}
