// Stand-in for SQL Server's System.Data.SqlClient over SQLite: runs a T-SQL batch. The batch is split
// into statements and IF [NOT] ... [ELSE ...] / BEGIN ... END blocks; an IF condition is evaluated by
// SQLite and only the chosen branch runs. DECLARE / SET @variable, SET NOCOUNT, RETURN, PRINT and
// EXEC sp_executesql N'...' are handled here; every other statement goes through TSqlRules to SQLite.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    internal sealed class TSqlBatch
    {
        private abstract class Node { }
        private sealed class Simple : Node { public string Text; }
        private sealed class Block : Node { public List<Node> Items = new List<Node>(); }
        private sealed class IfNode : Node { public string Condition; public Node Then, Else; }
        private sealed class Token { public string Text, Upper; public int Start, End; }

        private static readonly Regex Tokens = new Regex("\u0002\\d+\u0003|\"(?:[^\"]|\"\")*\"|@@?\\w+|#\\w+|[A-Za-z_][\\w$]*|\\d+(?:\\.\\d+)?(?:[eE][-+]?\\d+)?|<>|!=|>=|<=|\\|\\||\\S");
        private static readonly HashSet<string> Starts = new HashSet<string>
        {
            "SELECT", "INSERT", "UPDATE", "DELETE", "IF", "ELSE", "BEGIN", "END", "DECLARE", "SET", "CREATE", "ALTER", "DROP", "EXEC", "EXECUTE",
            "RETURN", "PRINT", "WHILE", "TRUNCATE", "MERGE", "OPEN", "CLOSE", "FETCH", "DEALLOCATE", "USE", "DISABLE", "ENABLE", "COMMIT",
            "ROLLBACK", "RAISERROR", "THROW", "GOTO", "WAITFOR"
        };

        private readonly SqlConnection connection;
        private readonly SqlTransaction transaction;
        private readonly SqlParameterCollection parameters;
        private readonly Dictionary<string, object> variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly BatchResult result;
        private List<string> literals;
        private List<Token> tokens;
        private bool returned, noCount;
        private long rowCount;

        public TSqlBatch(SqlConnection connection, SqlTransaction transaction, SqlParameterCollection parameters, BatchResult result = null)
        {
            this.connection = connection;
            this.transaction = transaction;
            this.parameters = parameters;
            this.result = result ?? new BatchResult();
        }

        public BatchResult Run(string sql)
        {
            literals = new List<string>();
            string masked = TSqlRules.Mask(sql ?? string.Empty, literals);
            tokens = Tokens.Matches(masked).Select(m => new Token { Text = m.Value, Upper = m.Value.ToUpperInvariant(), Start = m.Index, End = m.Index + m.Length }).ToList();
            int i = 0;
            var batch = new Block();
            while (Parse(ref i, masked) is Node node) batch.Items.Add(node);
            if (i < tokens.Count) throw new SqlException($"Incorrect syntax near the keyword '{tokens[i].Text}': {sql}", 156);
            Exec(batch);
            return result;
        }

        // ---- parsing ----

        private Node Parse(ref int i, string masked)
        {
            while (i < tokens.Count && tokens[i].Text == ";") i++;
            if (i >= tokens.Count || tokens[i].Upper is "END" or "ELSE") return null;   // the caller's block or IF takes these
            var t = tokens[i];
            if (t.Upper == "BEGIN" && !(i + 1 < tokens.Count && tokens[i + 1].Upper is "TRAN" or "TRANSACTION" or "TRY" or "CATCH" or "DISTRIBUTED"))
            {
                var block = new Block();
                for (i++; i < tokens.Count && tokens[i].Upper is not "END" and not "ELSE";)
                    if (Parse(ref i, masked) is Node n) block.Items.Add(n);
                if (i >= tokens.Count || tokens[i].Upper != "END") throw new SqlException("Incorrect syntax: BEGIN without END: " + TSqlRules.Unmask(masked, literals), 102);
                i++;
                return block;
            }
            if (t.Upper == "IF" && !(i > 0 && tokens[i - 1].Upper is "TABLE" or "INDEX" or "VIEW"))
            {
                int start = ++i, depth = 0;
                for (; i < tokens.Count; i++)
                {
                    if (tokens[i].Text == "(") depth++;
                    else if (tokens[i].Text == ")") depth--;
                    else if (depth == 0 && Starts.Contains(tokens[i].Upper)) break;
                }
                var node = new IfNode { Condition = Span(masked, start, i) };
                node.Then = Parse(ref i, masked);
                while (i < tokens.Count && tokens[i].Text == ";") i++;
                if (i < tokens.Count && tokens[i].Upper == "ELSE") { i++; node.Else = Parse(ref i, masked); }
                return node;
            }
            return new Simple { Text = Span(masked, i, i = EndOfStatement(i)) };
        }

        /// <summary>The index just after a plain statement: at ';', ELSE/END outside CASE, or the next statement's first keyword.</summary>
        private int EndOfStatement(int i)
        {
            string first = tokens[i].Upper;
            int depth = 0, cases = 0;
            bool sawSet = false, sawBody = false;
            for (i++; i < tokens.Count; i++)
            {
                var t = tokens[i];
                string prev = tokens[i - 1].Upper;
                if (t.Text == "(") depth++;
                else if (t.Text == ")") depth--;
                else if (t.Upper == "CASE") cases++;
                else if (t.Upper == "END" && cases > 0) cases--;
                else if (depth > 0 || (t.Upper == "ELSE" && cases > 0)) continue;
                else if (t.Text == ";" || t.Upper == "END" || (t.Upper == "ELSE" && cases == 0)) break;
                else if (t.Upper == "VALUES" && first == "INSERT") sawBody = true;
                else if (Starts.Contains(t.Upper))
                {
                    bool goesOn = t.Upper switch
                    {
                        "SELECT" => prev is "UNION" or "ALL" or "EXCEPT" or "INTERSECT" or "AS" || (first == "INSERT" && !sawBody && (sawBody = true)),
                        "SET" => first == "UPDATE" && !sawSet && (sawSet = true),
                        "UPDATE" or "DELETE" => prev == "ON",
                        "ALTER" or "DROP" => first == "ALTER" && i + 1 < tokens.Count && tokens[i + 1].Upper is "COLUMN" or "CONSTRAINT",
                        "FETCH" => prev is "ROWS" or "ROW",
                        "IF" => prev is "TABLE" or "INDEX" or "VIEW",
                        _ => false
                    };
                    if (first == "WITH" && !sawBody && t.Upper is "SELECT" or "INSERT" or "UPDATE" or "DELETE") goesOn = sawBody = true;
                    if (!goesOn) break;
                }
            }
            return i;
        }

        private string Span(string masked, int from, int to) => from >= to ? string.Empty : masked.Substring(tokens[from].Start, tokens[to - 1].End - tokens[from].Start);

        // ---- execution ----

        private void Exec(Node node)
        {
            if (returned || node == null) return;
            switch (node)
            {
                case Block b: foreach (var n in b.Items) Exec(n); break;
                case IfNode f:
                    var set = Query("SELECT CASE WHEN (" + f.Condition + ") THEN 1 ELSE 0 END", out _, track: false);
                    Exec(Convert.ToInt64(set.Rows[0][0]) == 1 ? f.Then : f.Else);
                    break;
                case Simple s: Statement(s.Text); break;
            }
        }

        private void Statement(string text)
        {
            string original = TSqlRules.Unmask(text, literals);
            string first = Regex.Match(text, @"^\s*(\w+)").Groups[1].Value.ToUpperInvariant();
            Match m;
            switch (first)
            {
                case "DECLARE":
                    foreach (var part in TSqlRules.SplitTop(text.Substring(text.IndexOf(first, StringComparison.OrdinalIgnoreCase) + 7), ','))
                    {
                        m = Regex.Match(part, @"^\s*(@\w+)\s+(?:AS\s+)?(.+?)(?:\s*=\s*(.+))?\s*$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                        // DECLARE of a CURSOR or TABLE variable is rejected as not translated,
                        // while SQL Server accepts both.
                        if (!m.Success || Regex.IsMatch(m.Groups[2].Value, @"\b(CURSOR|TABLE)\b", RegexOptions.IgnoreCase)) throw TSqlRules.NotTranslated(original);
                        variables[m.Groups[1].Value] = m.Groups[3].Success ? Evaluate(m.Groups[3].Value) : DBNull.Value;
                    }
                    return;
                case "SET":
                    // SET NOCOUNT is honoured, but session options such as ANSI_NULLS, XACT_ABORT
                    // and IDENTITY_INSERT are accepted and ignored, whereas SQL Server applies
                    // them.
                    if ((m = Regex.Match(text, @"^\s*SET\s+NOCOUNT\s+(ON|OFF)\s*$", RegexOptions.IgnoreCase)).Success) noCount = m.Groups[1].Value.ToUpperInvariant() == "ON";
                    else if ((m = Regex.Match(text, @"^\s*SET\s+(@\w+)\s*=\s*(.+)$", RegexOptions.Singleline | RegexOptions.IgnoreCase)).Success)
                    {
                        variables[m.Groups[1].Value] = Evaluate(m.Groups[2].Value);
                        rowCount = 1;
                    }
                    else if (!Regex.IsMatch(text, @"^\s*SET\s+(ANSI_\w+|QUOTED_IDENTIFIER|ARITHABORT|XACT_ABORT|CONCAT_NULL_YIELDS_NULL|DEADLOCK_PRIORITY|LOCK_TIMEOUT|TRANSACTION\s+ISOLATION|DATEFORMAT|IDENTITY_INSERT)\b", RegexOptions.IgnoreCase))
                        throw TSqlRules.NotTranslated(original);
                    return;
                case "EXEC" or "EXECUTE":
                    // Only EXEC sp_executesql with a single string literal and no parameter list
                    // is run; SQL Server also runs stored procedures and passes sp_executesql
                    // parameters.
                    m = Regex.Match(text, @"^\s*EXEC(UTE)?\s+(?:""?sys""?\s*\.\s*)?""?sp_executesql""?\s+(\u0002\d+\u0003)\s*$", RegexOptions.IgnoreCase);
                    if (!m.Success) throw TSqlRules.NotTranslated(original);
                    new TSqlBatch(connection, transaction, new SqlParameterCollection(), result).Run(TSqlRules.LiteralValue(m.Groups[2].Value, literals));
                    return;
                case "RETURN": returned = true; return;
                // PRINT text is dropped and no info message is raised, unlike SQL Server.
                case "PRINT": rowCount = 0; return;
                case "DISABLE" or "ENABLE":
                    // SQL Server would disable or enable the table's triggers; this path never
                    // changes any trigger.
                    m = Regex.Match(text, @"^\s*(DISABLE|ENABLE)\s+TRIGGER\s+ALL\s+ON\s+(""[^""]*""|\w+)\s*$", RegexOptions.IgnoreCase);
                    if (!m.Success || Convert.ToInt64(Query($"SELECT COUNT(*) FROM sqlite_master WHERE type = 'trigger' AND tbl_name = '{m.Groups[2].Value.Trim('"').Replace("'", "''")}' COLLATE NOCASE", out _).Rows[0][0]) > 0)
                        throw TSqlRules.NotTranslated(original);   // a no-op only while the table has no triggers
                    return;
            }
            var set = Query(text, out int changes);
            if (set != null) result.Sets.Add(set);
            if (first is "INSERT" or "UPDATE" or "DELETE" or "WITH" && changes >= 0 && !noCount)
                result.RecordsAffected = Math.Max(result.RecordsAffected, 0) + changes;
        }

        private object Evaluate(string expression)
        {
            var set = Query("SELECT " + expression, out _, track: false);
            return set.Rows.Count > 0 ? set.Rows[0][0] : DBNull.Value;
        }

        /// <summary>Runs one masked statement on SQLite; returns its result set (null when it has no columns).</summary>
        private ResultSet Query(string text, out int changes, bool track = true)
        {
            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { ["@__rowcount"] = rowCount };
            foreach (SqlParameter p in parameters)
                values["@" + SqlParameterCollection.Bare(p.ParameterName)] = SqlTypeMap.ToSqlite(p.Value, p.HasExplicitType ? p.SqlDbType : null, p.Size);
            foreach (var v in variables) values[v.Key] = v.Value;
            // SQL Server matches variable names without regard to case; SQLite does not.
            text = Regex.Replace(text, @"(?<![\w@])@\w+", v => values.Keys.FirstOrDefault(k => k.Equals(v.Value, StringComparison.OrdinalIgnoreCase)) ?? v.Value);
            string sqlite = TSqlRules.Translate(text, literals, out var hints);
            try
            {
                using var command = connection.Inner.CreateCommand();
                command.Transaction = transaction?.Inner;
                command.CommandText = sqlite;
                foreach (var v in values) command.Parameters.AddWithValue(v.Key, v.Value ?? DBNull.Value);
                using var reader = command.ExecuteReader();
                ResultSet set = reader.FieldCount == 0 ? null : new ResultSet { Names = new string[reader.FieldCount], TypeNames = new string[reader.FieldCount] };
                while (set != null && reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    for (int c = 0; c < row.Length; c++) set.TypeNames[c] ??= reader.GetDataTypeName(c);
                    set.Rows.Add(row);
                }
                changes = reader.RecordsAffected;
                if (track) rowCount = set != null ? set.Rows.Count : Math.Max(changes, 0);
                if (set == null) return null;
                set.Types = new Type[set.Names.Length];
                for (int c = 0; c < set.Names.Length; c++)
                {
                    set.Names[c] = reader.GetName(c);
                    if (set.TypeNames[c] == null) try { set.TypeNames[c] = reader.GetDataTypeName(c); } catch (InvalidOperationException) { }
                    var type = SqlTypeMap.ClrType(set.TypeNames[c]) ?? (hints != null && c < hints.Length ? hints[c] : null);
                    set.Types[c] = type ?? SqlTypeMap.FromValues(set.Rows.Select(r => r[c]));
                    set.TypeNames[c] = SqlTypeMap.ClrType(set.TypeNames[c]) != null ? SqlTypeMap.BaseName(set.TypeNames[c]) : SqlTypeMap.TypeName(set.Types[c]);
                    foreach (var row in set.Rows) row[c] = SqlTypeMap.ConvertOut(row[c], set.Types[c]);
                }
                return set;
            }
            catch (SqliteException ex) { throw Wrap(ex, TSqlRules.Unmask(text, literals), sqlite); }
            catch (InvalidOperationException ex) when (ex.Message.Contains("parameter")) { throw new SqlException($"Must declare the scalar variable. {ex.Message} Statement: {TSqlRules.Unmask(text, literals)}", 137, ex); }
        }

        public static SqlException Wrap(SqliteException ex, string statement, string sqlite)
        {
            string message = ex.Message;
            // Error numbers are chosen from SQLite's message text; anything unmatched becomes
            // 50000 plus SQLite's error code, a number SQL Server would not report for the same
            // failure.
            int number = message.Contains("no such table") ? 208 : message.Contains("no such column") ? 207 : message.Contains("UNIQUE constraint") ? 2627
                : message.Contains("FOREIGN KEY constraint") ? 547 : message.Contains("NOT NULL constraint") ? 515 : message.Contains("syntax error") ? 102
                : message.Contains("no such function") ? 4121 : 50000 + ex.SqliteErrorCode;
            return new SqlException($"{message} Statement: {statement}" + (sqlite != null && sqlite != statement ? $" (as SQLite: {sqlite})" : ""), number, ex);
        }
    }
}
