/*
 * Stands in for the central server's REST API (the central server is not in this code base):
 * /api/Extension/ConsistencyChecker/* as the consistency checker's ApiWorker posts it, and
 * /api/Extension/InitialSync/* (and any other /api/<action>) as CentralApiWorker posts it. Bodies
 * come compressed (base64 of a length-prefixed gzip), sometimes wrapped in quotes; answers go back
 * compressed, errors as Web API HttpError JSON. Every answer is computed from the central database.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MELDADEX.Central.Stub
{
    /// <summary>The wire format both API workers use: 4-byte length, then gzip, all in base64.</summary>
    public static class ApiCodec
    {
        public static string Compress(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return string.Empty;
            using var output = new MemoryStream();
            using (var gzip = new GZipStream(output, CompressionLevel.Fastest, true))
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                gzip.Write(bytes, 0, bytes.Length);
            }
            var compressed = output.ToArray();
            var buffer = new byte[compressed.Length + 4];
            Buffer.BlockCopy(BitConverter.GetBytes(compressed.Length), 0, buffer, 0, 4);
            Buffer.BlockCopy(compressed, 0, buffer, 4, compressed.Length);
            return Convert.ToBase64String(buffer);
        }

        public static string Decompress(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return string.Empty;
            var buffer = Convert.FromBase64String(text);
            using var input = new GZipStream(new MemoryStream(buffer, 4, buffer.Length - 4), CompressionMode.Decompress);
            using var output = new MemoryStream();
            input.CopyTo(output);
            return Encoding.UTF8.GetString(output.ToArray());
        }

        public static bool IsCompressed(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return false;
            try { Decompress(text); return true; }
            catch { return false; }
        }

        /// <summary>Reads a request body: one pair of wrapping quotes is dropped, and compressed text is expanded.</summary>
        public static async Task<string> ReadBody(HttpContext context)
        {
            var body = (await new StreamReader(context.Request.Body).ReadToEndAsync()).Trim();
            if (body.Length >= 2 && body[0] == '"' && body[^1] == '"') body = body.Substring(1, body.Length - 2);
            return IsCompressed(body) ? Decompress(body) : body;
        }
    }

    public static class CentralApi
    {
        /// <summary>Number columns the checker compares by table; any other table compares its ID.</summary>
        private static readonly Dictionary<string, string> NumberColumns = new(StringComparer.OrdinalIgnoreCase)
        {
            ["Transaction"] = "TransactionNumber",
            ["Batch"] = "BatchNumber",
            ["SalesRep"] = "Number",
        };

        public static async Task Handle(HttpContext context, CentralDatabase db)
        {
            var path = context.Request.Path.Value.TrimEnd('/');
            try
            {
                if (!Authorized(context, db))
                {
                    await Error(context, StatusCodes.Status401Unauthorized, "Unauthorized: Token is missing or invalid.");
                    return;
                }

                var body = await ApiCodec.ReadBody(context);
                string answer = path.ToLowerInvariant() switch
                {
                    "/api/extension/consistencychecker/comparemissingnumber" => CompareMissingNumbers(db, body, false),
                    "/api/extension/consistencychecker/comparemissingtransentity" => CompareMissingNumbers(db, body, true),
                    "/api/extension/consistencychecker/comparemissingguid" => CompareMissingGuid(db, body),
                    "/api/extension/consistencychecker/postjob" => PostJob(db, body),
                    "/api/extension/initialsync/synctable" => SyncTable(db, body),
                    "/api/extension/initialsync/sendfeedback" => SendFeedBack(db, body),
                    _ => throw new ApiException(StatusCodes.Status404NotFound, $"No action '{path}' on the central server.")
                };
                context.Response.StatusCode = StatusCodes.Status200OK;
                context.Response.ContentType = "application/json";
                await context.Response.WriteAsync(ApiCodec.Compress(answer));
            }
            catch (ApiException e)
            {
                await Error(context, e.Status, e.Message);
            }
            catch (Exception e)
            {
                await Error(context, StatusCodes.Status500InternalServerError, "An error has occurred.", e.Message);
            }
        }

        /// <summary>
        /// Same rule as the store's own token check: with an AuthStoreID header, a known store that has
        /// a key must be sent that key as "Bearer key" in AuthStoreKey.
        /// </summary>
        private static bool Authorized(HttpContext context, CentralDatabase db)
        {
            string storeHeader = context.Request.Headers["AuthStoreID"];
            if (string.IsNullOrEmpty(storeHeader)) return true;
            if (!int.TryParse(storeHeader, out int storeId)) return false;
            var store = db.GetStore(storeId);
            if (!store.Found || string.IsNullOrEmpty(store.Key)) return true;
            string key = context.Request.Headers["AuthStoreKey"];
            return store.Key == (key ?? string.Empty).Replace("Bearer ", string.Empty);
        }

        private static Task Error(HttpContext context, int status, string message, string exceptionMessage = "")
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            // Web API's HttpError, when built from an exception with error detail included, also
            // carries ExceptionType and StackTrace, and it leaves ExceptionMessage out when there
            // is no exception. This stub writes only Message and ExceptionMessage, and writes
            // ExceptionMessage, empty, even for the 401 and 404 answers, where no exception lies
            // behind the error.
            return context.Response.WriteAsync(JsonConvert.SerializeObject(new { Message = message, ExceptionMessage = exceptionMessage }));
        }

        private sealed class ApiException : Exception
        {
            public ApiException(int status, string message) : base(message) => Status = status;
            public int Status { get; }
        }

        private static JObject ParseModel(string body)
        {
            try { return JObject.Parse(body); }
            catch (JsonException e) { throw new ApiException(StatusCodes.Status400BadRequest, "The request is not a JSON object: " + e.Message); }
        }

        private static string RequireTable(SqliteConnection connection, string name)
            => CentralDatabase.FindTable(connection, name)
               ?? throw new ApiException(StatusCodes.Status404NotFound, $"Table '{name}' is not known to the central server.");

        #region Consistency checker
        /// <summary>
        /// Answers the number checkers: IdCollection comes back as inclusive start/end pairs of the
        /// numbers central already has for the store (the checker resends the numbers outside them).
        /// CompareMissingTransEntity limits the numbers to rows whose TransactionNumber lies in the
        /// model's FromTransactionNumber..ToTransactionNumber.
        /// </summary>
        private static string CompareMissingNumbers(CentralDatabase db, string body, bool byTransaction)
        {
            var model = ParseModel(body);
            using var connection = db.Open();
            var table = RequireTable(connection, (string)model["TableName"]);
            var columns = CentralDatabase.Columns(connection, table);
            var column = CentralDatabase.FindColumn(columns, NumberColumns.TryGetValue(table, out var c) ? c : "ID")
                         ?? throw new ApiException(StatusCodes.Status400BadRequest, $"Table '{table}' has no number column to compare.");

            var where = new List<string>();
            var parameters = new List<(string, object)>();
            if (CentralDatabase.FindColumn(columns, "StoreID") is string storeColumn)
            {
                where.Add($"{CentralDatabase.Quote(storeColumn)} = @store");
                parameters.Add(("@store", (int?)model["StoreId"] ?? 0));
            }
            if (byTransaction && CentralDatabase.FindColumn(columns, "TransactionNumber") is string tnColumn)
            {
                where.Add($"{CentralDatabase.Quote(tnColumn)} BETWEEN @from AND @to");
                parameters.Add(("@from", (int?)model["FromTransactionNumber"] ?? 0));
                parameters.Add(("@to", (int?)model["ToTransactionNumber"] ?? int.MaxValue));
            }
            var sql = $"SELECT DISTINCT {CentralDatabase.Quote(column)} FROM {CentralDatabase.Quote(table)}" +
                      (where.Count > 0 ? " WHERE " + string.Join(" AND ", where) : string.Empty) +
                      $" ORDER BY 1";
            var numbers = CentralDatabase.Column(connection, sql, o => o is DBNull ? (long?)null : Convert.ToInt64(o, CultureInfo.InvariantCulture), parameters.ToArray())
                .Where(n => n.HasValue).Select(n => n.Value).ToList();

            var ranges = new JArray();
            for (int i = 0; i < numbers.Count; i++)
            {
                long start = numbers[i];
                while (i + 1 < numbers.Count && numbers[i + 1] == numbers[i] + 1) i++;
                ranges.Add(start);
                ranges.Add(numbers[i]);
            }
            model["IdCollection"] = ranges;
            return model.ToString(Formatting.None);
        }

        /// <summary>Answers CompareMissingGuid: IdCollection comes back holding the sent SyncGuids central lacks.</summary>
        private static string CompareMissingGuid(CentralDatabase db, string body)
        {
            var model = ParseModel(body);
            using var connection = db.Open();
            var table = RequireTable(connection, (string)model["TableName"]);
            if (CentralDatabase.FindColumn(CentralDatabase.Columns(connection, table), "SyncGuid") is not string syncColumn)
                throw new ApiException(StatusCodes.Status400BadRequest, $"Table '{table}' has no SyncGuid column.");

            var known = CentralDatabase.Column(connection, $"SELECT {CentralDatabase.Quote(syncColumn)} FROM {CentralDatabase.Quote(table)}", Normalize)
                .ToHashSet();
            var sent = model["IdCollection"] as JArray ?? new JArray();
            model["IdCollection"] = new JArray(sent.Where(id => !known.Contains(Normalize(((JValue)id).Value))).ToArray());
            return model.ToString(Formatting.None);
        }

        /// <summary>Keeps a job the checker posts; an empty answer is what the checker counts as success.</summary>
        private static string PostJob(CentralDatabase db, string body)
        {
            if (string.IsNullOrWhiteSpace(body)) throw new ApiException(StatusCodes.Status400BadRequest, "The job is empty.");
            string name = null;
            try { name = (string)JObject.Parse(body)["Name"]; }
            catch (JsonException) { throw new ApiException(StatusCodes.Status400BadRequest, "The job is not a JSON business object."); }
            db.KeepPostedJob(name, body);
            return string.Empty;
        }
        #endregion

        #region Initial sync
        /// <summary>
        /// Answers one page of the initial sync. The request carries the store's page of the table
        /// (its key columns and SyncGuid) as DataTable; for every row central has with the same key
        /// values, the row comes back with central's SyncGuid. Without a DataTable, the request's page
        /// of central's rows is sent (PageSize, default 5000, in SyncGuid order). TotalRecords is the
        /// count of central's rows for the store (StoreID of the store or 0 when the table has one).
        /// </summary>
        private static string SyncTable(CentralDatabase db, string body)
        {
            var request = ParseModel(body);
            int storeId = (int?)request["StoreID"] ?? 0;
            using var connection = db.Open();
            var table = RequireTable(connection, (string)request["TableName"]);
            var columns = CentralDatabase.Columns(connection, table);
            var syncColumn = CentralDatabase.FindColumn(columns, "SyncGuid")
                             ?? throw new ApiException(StatusCodes.Status400BadRequest, $"Table '{table}' has no SyncGuid column.");
            var storeColumn = CentralDatabase.FindColumn(columns, "StoreID");
            var from = $" FROM {CentralDatabase.Quote(table)}" + (storeColumn != null ? $" WHERE {CentralDatabase.Quote(storeColumn)} IN (@store, 0)" : string.Empty);
            int total = CentralDatabase.Column(connection, "SELECT COUNT(1)" + from, Convert.ToInt32, ("@store", storeId)).First();

            var result = new JArray();
            var storeRows = request["DataTable"] as JArray;
            if (storeRows != null && storeRows.Count > 0)
            {
                var storeNames = ((JObject)storeRows[0]).Properties().Select(p => p.Name).ToList();
                var keys = storeNames.Where(n => !n.Equals("SyncGuid", StringComparison.OrdinalIgnoreCase)).ToList();
                var centralKeys = keys.Select(k => CentralDatabase.FindColumn(columns, k)
                                        ?? throw new ApiException(StatusCodes.Status400BadRequest, $"Table '{table}' has no column '{k}'.")).ToList();
                if (keys.Count == 0) throw new ApiException(StatusCodes.Status400BadRequest, "The store's rows carry no key column.");

                var central = new Dictionary<string, List<string>>();
                using (var command = CentralDatabase.Command(connection,
                           $"SELECT {CentralDatabase.Quote(syncColumn)}, {string.Join(", ", centralKeys.Select(CentralDatabase.Quote))}" + from, ("@store", storeId)))
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                    {
                        var key = string.Join("\u0001", centralKeys.Select((k, i) => Normalize(reader.GetValue(i + 1))));
                        if (!central.TryGetValue(key, out var guids)) central[key] = guids = new List<string>();
                        guids.Add(Convert.ToString(reader.GetValue(0), CultureInfo.InvariantCulture));
                    }

                foreach (JObject row in storeRows)
                {
                    var key = string.Join("\u0001", keys.Select(k => Normalize((row[k] as JValue)?.Value)));
                    if (!central.TryGetValue(key, out var guids)) continue;
                    foreach (var guid in guids)
                    {
                        var answer = new JObject();
                        foreach (var name in storeNames)
                            answer[name] = name.Equals("SyncGuid", StringComparison.OrdinalIgnoreCase) ? guid : row[name]?.DeepClone();
                        if (!storeNames.Any(n => n.Equals("SyncGuid", StringComparison.OrdinalIgnoreCase))) answer["SyncGuid"] = guid;
                        result.Add(answer);
                    }
                }
            }
            else if (storeRows == null)
            {
                var wanted = (request["CompareColumns"] as JArray)?.Select(t => (string)t).ToList();
                var names = wanted == null ? columns : wanted.Select(k => CentralDatabase.FindColumn(columns, k) ?? throw new ApiException(StatusCodes.Status400BadRequest, $"Table '{table}' has no column '{k}'.")).ToList();
                if (!names.Contains(syncColumn)) names.Add(syncColumn);
                int page = Math.Max((int?)request["Page"] ?? 1, 1), size = (int?)request["PageSize"] ?? 5000;
                using var command = CentralDatabase.Command(connection,
                    $"SELECT {string.Join(", ", names.Select(CentralDatabase.Quote))}{from} ORDER BY {CentralDatabase.Quote(syncColumn)} LIMIT @size OFFSET @skip",
                    ("@store", storeId), ("@size", size), ("@skip", (page - 1) * size));
                using var reader = command.ExecuteReader();
                while (reader.Read())
                {
                    var row = new JObject();
                    for (int i = 0; i < names.Count; i++) row[names[i]] = reader.IsDBNull(i) ? JValue.CreateNull() : JToken.FromObject(reader.GetValue(i));
                    result.Add(row);
                }
            }
            return new JObject { ["DataTable"] = result, ["TotalRecords"] = total }.ToString(Formatting.None);
        }

        /// <summary>Keeps the SyncGuids a store reports as synced (its DataTable rows' SyncGuid values).</summary>
        private static string SendFeedBack(CentralDatabase db, string body)
        {
            var request = ParseModel(body);
            int storeId = (int?)request["StoreID"] ?? 0;
            string table;
            using (var connection = db.Open()) table = RequireTable(connection, (string)request["TableName"]);
            var guids = (request["DataTable"] as JArray ?? new JArray()).OfType<JObject>()
                .Select(r => r.Properties().FirstOrDefault(p => p.Name.Equals("SyncGuid", StringComparison.OrdinalIgnoreCase))?.Value)
                .Where(v => v != null && v.Type != JTokenType.Null).Select(v => v.ToString()).ToList();
            db.KeepSyncFeedback(storeId, table, guids);
            return new JObject { ["StoreID"] = storeId, ["TableName"] = table, ["Received"] = guids.Count }.ToString(Formatting.None);
        }
        #endregion

        /// <summary>
        /// One text form for a value whether it comes from SQLite or from JSON, compared the way SQL
        /// Server compares by default: GUIDs and numbers by value, dates by instant, text without case
        /// or trailing blanks.
        /// </summary>
        public static string Normalize(object value)
        {
            switch (value)
            {
                case null: case DBNull: return "\0";
                case bool b: return b ? "1" : "0";
                case Guid g: return g.ToString("D");
                case DateTime d: return d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                case DateTimeOffset o: return o.DateTime.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                case byte[] bytes: return bytes.Length == 16 ? new Guid(bytes).ToString("D") : Convert.ToBase64String(bytes);
                case string s:
                    s = s.TrimEnd();
                    if (Guid.TryParse(s, out var guid)) return guid.ToString("D");
                    if (decimal.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var number)) return number.ToString("0.############", CultureInfo.InvariantCulture);
                    if (s.Length >= 8 && char.IsDigit(s[0]) && DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                        return date.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                    return s.ToLowerInvariant();
                case IConvertible c when value is not char:
                    return Convert.ToDecimal(c, CultureInfo.InvariantCulture).ToString("0.############", CultureInfo.InvariantCulture);
                default: return Convert.ToString(value, CultureInfo.InvariantCulture).ToLowerInvariant();
            }
        }
    }
}
