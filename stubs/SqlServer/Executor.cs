// SQL Server stand-in: runs T-SQL statements on SQLite. Procedural statements (declare, set,
// select @v = ..., exec, while, if, return) are interpreted here; queries and changes are
// rewritten where SQLite reads T-SQL otherwise, and run on SQLite with the variables bound.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public class SessionState
    {
        public bool InTransaction;
        public bool FormatOnly;
        public string BulkTable;
        public long LastRowCount;
    }

    public class Column
    {
        public string Name;
        public TypeInfo Type;
    }

    /// <summary>
    /// What one statement gives the client: a result set or none, and its DONE count.
    /// </summary>
    public class Result
    {
        public Column[] Columns;
        public List<object[]> Rows = new List<object[]>();
        public int Command;
        public long Count;
    }

    public class Argument
    {
        public string Name;
        public object Value;
        public bool Output;
        public string Variable;
    }

    public class Scope
    {
        private readonly Dictionary<string, KeyValuePair<string, object>> variables = new Dictionary<string, KeyValuePair<string, object>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Declaring a name again silently replaces it, whereas SQL Server raises an error for a
        /// variable declared twice in a batch.
        /// </summary>
        public void Set(string name, string type, object value) { variables[name] = new KeyValuePair<string, object>(type, value); }
        public bool Has(string name) { return variables.ContainsKey(name); }
        public string TypeOf(string name) { return variables[name].Key; }

        public object Get(string name)
        {
            if (!variables.ContainsKey(name)) throw new InvalidOperationException("Must declare the scalar variable \"" + name + "\".");
            return variables[name].Value;
        }

        public void Assign(string name, object value)
        {
            var type = variables.ContainsKey(name) ? variables[name].Key : null;
            if (!variables.ContainsKey(name)) Get(name);
            if (value is DBNull) value = null;
            if (value is bool) value = (bool)value ? 1L : 0L;
            // The value is stored as given, not converted to the declared type. An int variable
            // assigned 2.7 keeps 2.7 here, where SQL Server would hold 2.
            variables[name] = new KeyValuePair<string, object>(type, value);
        }
    }

    public class Executor
    {
        private const int SelectCommand = 0xC1, InsertCommand = 0xC3, DeleteCommand = 0xC4, UpdateCommand = 0xC5;
        private const int MaxLoopIterations = 100000;

        private readonly SqliteConnection connection;
        private readonly SessionState state;

        private class ReturnSignal : Exception { public object Value; }

        public Executor(SqliteConnection connection, SessionState state)
        {
            this.connection = connection;
            this.state = state;
        }

        public void RunBatch(string sql, Scope scope, List<Result> results)
        {
            try
            {
                foreach (var statement in Parser.Parse(Token.Tokenize(sql)))
                    Run(statement, scope, results);
            }
            catch (ReturnSignal)
            {
            }
        }

        public void Transaction(string command)
        {
            NonQuery(command, new Dictionary<string, object>());
            state.InTransaction = command == "BEGIN";
        }

        public static string BareName(string name)
        {
            var parts = Token.Tokenize(name).Where(t => t.Name != null).ToList();
            return parts.Count == 0 ? name : parts.Last().Text;
        }

        /// <summary>
        /// The destination of "insert bulk [dbo].[Table] (...)".
        /// </summary>
        public static string BulkTableName(string sql)
        {
            var tokens = Token.Tokenize(sql).Skip(2).TakeWhile(t => !t.Is("(")).Where(t => t.Name != null).ToList();
            return tokens.Last().Text;
        }

        public void BulkInsert(string table, string[] columns, List<object[]> rows)
        {
            var sql = "INSERT INTO [" + table + "] (" + string.Join(", ", columns.Select(c => "[" + c + "]")) + ") VALUES (" +
                      string.Join(", ", columns.Select((c, i) => "@p" + i)) + ")";
            foreach (var row in rows)
                NonQuery(sql, row.Select((v, i) => new { v, i }).ToDictionary(x => "@p" + x.i, x => x.v));
        }

        /// <summary>
        /// Runs a procedure kept by CREATE PROCEDURE; gives its return status and the final values
        /// of its parameters.
        /// </summary>
        public int RunProcedure(string name, List<Argument> arguments, List<Result> results, out Dictionary<string, object> outputs)
        {
            string definition;
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT definition FROM __procedures WHERE name = @name";
                command.Parameters.AddWithValue("@name", BareName(name));
                definition = command.ExecuteScalar() as string;
            }
            if (definition == null) throw new InvalidOperationException("Could not find stored procedure '" + name + "'.");

            var tokens = Token.Tokenize(definition);
            var i = 2;
            while (i < tokens.Count && !tokens[i].Is("AS") && (tokens[i].Name != null || tokens[i].Is("."))) i++;
            var scope = new Scope();
            var declared = new List<string>();
            var positional = 0;
            while (i < tokens.Count && !tokens[i].Is("AS"))
            {
                if (tokens[i].Kind != TokenKind.Variable) { i++; continue; }
                var parameter = tokens[i++].Text;
                var type = ReadType(tokens, ref i);
                List<Token> defaultValue = null;
                if (i < tokens.Count && tokens[i].Is("="))
                {
                    i++;
                    defaultValue = new List<Token>();
                    while (i < tokens.Count && !tokens[i].Is(",") && !tokens[i].Is("AS") && !tokens[i].Is("OUTPUT") && !tokens[i].Is("OUT") && !tokens[i].Is(")"))
                        defaultValue.Add(tokens[i++]);
                }
                var argument = arguments.FirstOrDefault(a => string.Equals(a.Name, parameter, StringComparison.OrdinalIgnoreCase))
                               ?? (positional < arguments.Count && string.IsNullOrEmpty(arguments[positional].Name) ? arguments[positional] : null);
                positional++;
                // A parameter with neither an argument nor a default gets null, and a named
                // argument that matches no parameter is ignored. SQL Server raises an error in
                // both cases.
                scope.Set(parameter, type, argument != null ? argument.Value : defaultValue != null ? Evaluate(defaultValue, new Scope()) : null);
                declared.Add(parameter);
            }

            var body = tokens.Skip(i + 1).ToList();
            object returned = 0L;
            try
            {
                foreach (var statement in Parser.Parse(body))
                    Run(statement, scope, results);
            }
            catch (ReturnSignal signal)
            {
                returned = signal.Value ?? 0L;
            }

            // Every parameter's final value is handed back, so Execute copies it to a caller
            // variable marked OUTPUT even when the procedure did not declare that parameter
            // OUTPUT, which SQL Server rejects.
            outputs = declared.ToDictionary(d => d, d => scope.Get(d), StringComparer.OrdinalIgnoreCase);
            return Convert.ToInt32(returned, CultureInfo.InvariantCulture);
        }

        private void Run(Statement statement, Scope scope, List<Result> results)
        {
            if (statement is BlockStatement block)
            {
                foreach (var inner in block.Body) Run(inner, scope, results);
                return;
            }
            if (statement is WhileStatement loop)
            {
                var iterations = 0;
                while (IsTrue(loop.Condition, scope))
                {
                    if (++iterations > MaxLoopIterations) throw new InvalidOperationException("WHILE loop ran more than " + MaxLoopIterations + " times.");
                    Run(loop.Body, scope, results);
                }
                return;
            }
            if (statement is IfStatement choice)
            {
                if (IsTrue(choice.Condition, scope)) Run(choice.Then, scope, results);
                else if (choice.Else != null) Run(choice.Else, scope, results);
                return;
            }
            if (statement is CreateProcedureStatement procedure)
            {
                NonQuery("INSERT OR REPLACE INTO __procedures (name, definition) VALUES (@name, @definition)",
                    new Dictionary<string, object> { { "@name", procedure.Name }, { "@definition", procedure.Definition } });
                return;
            }

            var simple = (SimpleStatement)statement;
            var tokens = simple.Tokens;
            switch (simple.Keyword)
            {
                case "DECLARE": Declare(tokens, scope); break;
                case "SET":
                    if (tokens.Count > 2 && tokens[1].Kind == TokenKind.Variable && tokens[2].Is("="))
                        scope.Assign(tokens[1].Text, Evaluate(tokens.Skip(3).ToList(), scope));
                    else if (tokens.Count > 2 && tokens[1].Is("FMTONLY"))
                        state.FormatOnly = tokens[2].Is("ON");
                    break;
                case "SELECT": Select(tokens, scope, results); break;
                case "INSERT": Change(tokens, scope, results, InsertCommand); break;
                case "UPDATE": Change(tokens, scope, results, UpdateCommand); break;
                case "DELETE": Change(tokens, scope, results, DeleteCommand); break;
                case "EXEC": case "EXECUTE": Execute(tokens, scope, results); break;
                case "RETURN": throw new ReturnSignal { Value = tokens.Count > 1 ? Evaluate(tokens.Skip(1).ToList(), scope) : 0L };
                // PRINT is dropped, whereas SQL Server sends the text to the client as an
                // informational message.
                case "PRINT": break;
                case "COMMIT": case "ROLLBACK":
                    // COMMIT or ROLLBACK without an open transaction is ignored, whereas SQL
                    // Server raises an error.
                    if (state.InTransaction) Transaction(simple.Keyword);
                    break;
                case "TRUNCATE":
                    NonQuery("DELETE FROM " + Translate(tokens.Skip(2).ToList(), scope, out var truncateValues), truncateValues);
                    break;
                case "CREATE": case "DROP": case "ALTER":
                    // CREATE, DROP and ALTER SCHEMA do nothing here, whereas SQL Server creates,
                    // drops or changes the schema.
                    if (tokens.Count > 1 && tokens[1].Is("SCHEMA")) break;
                    // A sql_variant column takes SQLite's BLOB affinity, so each value keeps its own type.
                    tokens = tokens.Select(t => t.Is("SQL_VARIANT") ? new Token(TokenKind.Word, "sql_variant_blob") : t).ToList();
                    NonQuery(Translate(tokens, scope, out var values), values);
                    break;
                default: throw new NotSupportedException("Statement not supported by the stand-in: " + string.Join(" ", tokens.Take(6).Select(t => t.Render())));
            }
        }

        private static string ReadType(List<Token> tokens, ref int i)
        {
            if (i >= tokens.Count || tokens[i].Name == null) return null;
            var type = tokens[i++].Text;
            if (i < tokens.Count && tokens[i].Is("("))
            {
                while (i < tokens.Count && !tokens[i].Is(")")) type += tokens[i++].Text;
                type += tokens[i++].Text;
            }
            return type;
        }

        private void Declare(List<Token> tokens, Scope scope)
        {
            var i = 1;
            while (i < tokens.Count)
            {
                if (tokens[i].Kind != TokenKind.Variable) { i++; continue; }
                var name = tokens[i++].Text;
                if (i < tokens.Count && tokens[i].Is("AS")) i++;
                var type = ReadType(tokens, ref i);
                object value = null;
                if (i < tokens.Count && tokens[i].Is("="))
                {
                    i++;
                    value = Evaluate(TopLevelUntilComma(tokens, ref i), scope);
                }
                scope.Set(name, type, value);
            }
        }

        private static List<Token> TopLevelUntilComma(List<Token> tokens, ref int i)
        {
            var result = new List<Token>();
            var depth = 0;
            while (i < tokens.Count)
            {
                if (tokens[i].Is("(")) depth++;
                if (tokens[i].Is(")")) depth--;
                if (depth == 0 && tokens[i].Is(",")) { i++; break; }
                result.Add(tokens[i++]);
            }
            return result;
        }

        private void Select(List<Token> tokens, Scope scope, List<Result> results)
        {
            if (tokens.Count > 2 && tokens[1].Kind == TokenKind.Variable && tokens[2].Is("="))
            {
                AssignFromSelect(tokens, scope);
                return;
            }

            var sql = Translate(tokens, scope, out var values, out var hints);
            if (state.FormatOnly) sql = "SELECT * FROM (" + sql + ") LIMIT 0";
            var result = Query(sql, values, hints);
            result.Command = SelectCommand;
            result.Count = result.Rows.Count;
            state.LastRowCount = result.Count;
            results.Add(result);
        }

        /// <summary>
        /// "select @a = x, @b = y from ...": every row assigns, so the last row's values stay; no
        /// row leaves the variables as they were.
        /// </summary>
        private void AssignFromSelect(List<Token> tokens, Scope scope)
        {
            var targets = new List<string>();
            var rewritten = new List<Token> { tokens[0] };
            var i = 1;
            var depth = 0;
            var expectTarget = true;
            for (; i < tokens.Count; i++)
            {
                var token = tokens[i];
                if (token.Is("(")) depth++;
                if (token.Is(")")) depth--;
                if (depth == 0 && token.Is("FROM")) break;
                if (expectTarget && token.Kind == TokenKind.Variable && i + 1 < tokens.Count && tokens[i + 1].Is("="))
                {
                    targets.Add(token.Text);
                    i++;
                    expectTarget = false;
                    continue;
                }
                if (depth == 0 && token.Is(",")) expectTarget = true;
                rewritten.Add(token);
            }
            rewritten.AddRange(tokens.Skip(i));

            var sql = Translate(rewritten, scope, out var values, out _);
            var result = Query(sql, values, new Dictionary<string, string>());
            foreach (var row in result.Rows)
                for (var t = 0; t < targets.Count; t++) scope.Assign(targets[t], row[t]);
            state.LastRowCount = result.Rows.Count;
        }

        private void Change(List<Token> tokens, Scope scope, List<Result> results, int command)
        {
            var count = NonQuery(Translate(tokens, scope, out var values), values);
            state.LastRowCount = count;
            results.Add(new Result { Command = command, Count = count });
        }

        private void Execute(List<Token> tokens, Scope scope, List<Result> results)
        {
            var i = 1;
            string returnVariable = null;
            if (tokens.Count > 2 && tokens[1].Kind == TokenKind.Variable && tokens[2].Is("="))
            {
                returnVariable = tokens[1].Text;
                i = 3;
            }
            var name = string.Empty;
            while (i < tokens.Count && (tokens[i].Name != null || tokens[i].Is(".")))
                name = tokens[i++].Name ?? name;

            if (name.StartsWith("sp_tablecollations", StringComparison.OrdinalIgnoreCase))
            {
                results.Add(TableCollations(BareName(tokens[i].Text)));
                return;
            }

            var arguments = new List<Argument>();
            while (i < tokens.Count)
            {
                var part = TopLevelUntilComma(tokens, ref i);
                var argument = new Argument();
                if (part.Count > 1 && part[0].Kind == TokenKind.Variable && part[1].Is("="))
                {
                    argument.Name = part[0].Text;
                    part = part.Skip(2).ToList();
                }
                if (part.Count > 1 && (part.Last().Is("OUTPUT") || part.Last().Is("OUT")))
                {
                    argument.Output = true;
                    part.RemoveAt(part.Count - 1);
                }
                if (part.Count == 1 && part[0].Kind == TokenKind.Variable) argument.Variable = part[0].Text;
                argument.Value = Evaluate(part, scope);
                arguments.Add(argument);
            }

            var status = RunProcedure(name, arguments, results, out var outputs);
            // Output is copied back only for arguments passed by name. A positional OUTPUT
            // argument keeps its old value, unlike in SQL Server.
            foreach (var argument in arguments.Where(a => a.Output && a.Variable != null && a.Name != null && outputs.ContainsKey(a.Name)))
                scope.Assign(argument.Variable, outputs[argument.Name]);
            if (returnVariable != null) scope.Assign(returnVariable, (long)status);
        }

        /// <summary>
        /// The answer SqlBulkCopy reads for its destination's collations: one row per column.
        /// </summary>
        private Result TableCollations(string table)
        {
            var result = new Result
            {
                Columns = new[]
                {
                    new Column { Name = "colid", Type = TypeInfo.Int(4) },
                    new Column { Name = "name", Type = TypeInfo.NVarChar(false) },
                    new Column { Name = "tds_collation_100", Type = TypeInfo.Binary() },
                    new Column { Name = "collation_name", Type = TypeInfo.NVarChar(false) }
                },
                Command = SelectCommand
            };
            var columns = Query("PRAGMA table_info([" + table + "])", new Dictionary<string, object>(), new Dictionary<string, string>());
            if (columns.Rows.Count == 0) throw new InvalidOperationException("Invalid object name '" + table + "'.");
            foreach (var row in columns.Rows)
                result.Rows.Add(new object[] { Convert.ToInt64(row[0]) + 1, row[1], null, null });
            result.Count = result.Rows.Count;
            return result;
        }

        private bool IsTrue(List<Token> condition, Scope scope)
        {
            var value = Evaluate(new[] { new Token(TokenKind.Word, "CASE"), new Token(TokenKind.Word, "WHEN") }
                .Concat(condition)
                .Concat(Token.Tokenize("THEN 1 ELSE 0 END")).ToList(), scope);
            return Convert.ToInt64(value) == 1;
        }

        private object Evaluate(List<Token> expression, Scope scope)
        {
            if (expression.Count == 0) return null;
            var sql = "SELECT " + Translate(expression, scope, out var values);
            using (var command = Command(sql, values))
            {
                var value = command.ExecuteScalar();
                return value is DBNull ? null : value;
            }
        }

        private string Translate(List<Token> tokens, Scope scope, out Dictionary<string, object> values)
        {
            return Translate(tokens, scope, out values, out _);
        }

        /// <summary>
        /// Rewrites T-SQL that SQLite reads otherwise: schema and database prefixes, TOP, ISNULL,
        /// LEN, GETDATE, DATEADD, @@TRANCOUNT and @@ROWCOUNT. Hints give the types that CAST and
        /// variables give result columns.
        /// </summary>
        private string Translate(List<Token> source, Scope scope, out Dictionary<string, object> values, out Dictionary<string, string> hints)
        {
            var tokens = new List<Token>(source);
            values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            hints = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string limit = null;

            for (var i = 0; i < tokens.Count; i++)
            {
                var token = tokens[i];
                // A database prefix, as in other..x or other.dbo.x, is dropped, so the table is
                // read from this connection's database, whereas SQL Server reads from the named
                // database.
                if (token.Name != null && i + 2 < tokens.Count && tokens[i + 1].Is(".") && tokens[i + 2].Is(".") && i > 0 && !tokens[i - 1].Is("."))
                {
                    tokens.RemoveRange(i, 3);
                    i--;
                    continue;
                }
                if (token.Name != null && i + 4 < tokens.Count && tokens[i + 1].Is(".") && IsSchema(tokens[i + 2]) && tokens[i + 3].Is("."))
                {
                    tokens.RemoveRange(i, 4);
                    i--;
                    continue;
                }
                // Only the dbo and gen prefixes are removed, so gen.X and dbo.X become the same
                // SQLite table X, whereas SQL Server keeps them apart.
                if (IsSchema(token) && i + 2 < tokens.Count && tokens[i + 1].Is(".") && (i == 0 || !tokens[i - 1].Is(".")))
                {
                    tokens.RemoveRange(i, 2);
                    i--;
                    continue;
                }
                if (token.Is("(") && i + 2 < tokens.Count && tokens[i + 1].Is("MAX") && tokens[i + 2].Is(")"))
                {
                    tokens.RemoveRange(i, 3);
                    i--;
                    continue;
                }
                var word = token.Upper;
                if (word == "ISNULL") tokens[i] = new Token(TokenKind.Word, "ifnull");
                else if (word == "LEN") tokens[i] = new Token(TokenKind.Word, "length");
                else if (word == "GETDATE" && i + 2 < tokens.Count && tokens[i + 1].Is("(") && tokens[i + 2].Is(")"))
                {
                    tokens.RemoveRange(i, 3);
                    // GETDATE becomes local time as text with milliseconds, whereas SQL Server
                    // returns a datetime value.
                    tokens.InsertRange(i, Token.Tokenize("strftime('%Y-%m-%d %H:%M:%f', 'now', 'localtime')"));
                }
                else if (word == "DATEADD" && i + 1 < tokens.Count && tokens[i + 1].Is("("))
                {
                    var end = Closing(tokens, i + 1);
                    var inner = tokens.GetRange(i + 2, end - i - 2);
                    var j = 0;
                    var unit = TopLevelUntilComma(inner, ref j);
                    var amount = TopLevelUntilComma(inner, ref j);
                    var date = inner.Skip(j).ToList();
                    var replacement = Token.Tokenize("strftime('%Y-%m-%d %H:%M:%f', ").Concat(date).Concat(Token.Tokenize(", (")).Concat(amount)
                        .Concat(Token.Tokenize(") || ' " + DateUnit(unit[0].Text) + "')")).ToList();
                    tokens.RemoveRange(i, end - i + 1);
                    tokens.InsertRange(i, replacement);
                }
                else if (word == "TOP" && i > 0 && (tokens[i - 1].Is("SELECT") || tokens[i - 1].Is("DISTINCT")))
                {
                    var parenthesised = tokens[i + 1].Is("(");
                    var count = parenthesised ? 4 : 2;
                    // Only the first SELECT's TOP becomes a LIMIT on the whole statement. A TOP in
                    // any later or nested SELECT is dropped, whereas SQL Server applies each TOP
                    // to its own query.
                    if (limit == null && tokens.Take(i).Count(t => t.Is("SELECT")) == 1) limit = tokens[i + (parenthesised ? 2 : 1)].Text;
                    tokens.RemoveRange(i, count);
                    i--;
                }
                else if (word == "CAST" && i + 1 < tokens.Count && tokens[i + 1].Is("("))
                {
                    var end = Closing(tokens, i + 1);
                    var asIndex = tokens.FindLastIndex(end, end - i, t => t.Is("AS"));
                    var alias = end + 1 < tokens.Count && tokens[end + 1].Is("AS") ? end + 2 : end + 1;
                    if (asIndex > 0 && alias < tokens.Count && tokens[alias].Name != null && !tokens[alias].Is("FROM"))
                        hints[tokens[alias].Text] = tokens[asIndex + 1].Text;
                }
                else if (token.Kind == TokenKind.Variable && token.Text.StartsWith("@@"))
                {
                    var name = token.Text.ToUpperInvariant();
                    // @@TRANCOUNT reads only the InTransaction flag, so it is 0 or 1, and any
                    // other @@ variable, such as @@IDENTITY, becomes 0. SQL Server counts nested
                    // transactions and gives each variable its own value.
                    var value = name == "@@TRANCOUNT" ? (state.InTransaction ? 1 : 0) : name == "@@ROWCOUNT" ? state.LastRowCount : 0;
                    tokens[i] = new Token(TokenKind.Number, value.ToString(CultureInfo.InvariantCulture));
                }
                else if (token.Kind == TokenKind.Variable)
                {
                    values[token.Text] = scope.Get(token.Text);
                    var alias = i + 2 < tokens.Count && tokens[i + 1].Is("AS") ? i + 2 : -1;
                    if (alias > 0 && (tokens[i - 1].Is("SELECT") || tokens[i - 1].Is(",")) && tokens[alias].Name != null && scope.TypeOf(token.Text) != null)
                        hints[tokens[alias].Text] = scope.TypeOf(token.Text);
                }
            }

            var sql = string.Join(" ", tokens.Select(t => t.Render()));
            return limit == null ? sql : sql + " LIMIT " + limit;
        }

        private static bool IsSchema(Token token)
        {
            return token.Name != null && (token.Text.Equals("dbo", StringComparison.OrdinalIgnoreCase) || token.Text.Equals("gen", StringComparison.OrdinalIgnoreCase));
        }

        private static int Closing(List<Token> tokens, int open)
        {
            var depth = 0;
            for (var i = open; i < tokens.Count; i++)
            {
                if (tokens[i].Is("(")) depth++;
                if (tokens[i].Is(")") && --depth == 0) return i;
            }
            throw new InvalidOperationException("Incorrect syntax: missing ')'.");
        }

        private static string DateUnit(string unit)
        {
            switch (unit.ToLowerInvariant())
            {
                case "year": case "yy": case "yyyy": return "years";
                case "month": case "mm": case "m": return "months";
                case "day": case "dd": case "d": return "days";
                case "hour": case "hh": return "hours";
                case "minute": case "mi": case "n": return "minutes";
                // Units not listed, such as week, quarter or millisecond, fall back to seconds.
                // DATEADD(week, 1, d) therefore adds one second here, where SQL Server adds seven
                // days.
                default: return "seconds";
            }
        }

        private SqliteCommand Command(string sql, Dictionary<string, object> values)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            foreach (var value in values)
                command.Parameters.AddWithValue(value.Key, value.Value ?? DBNull.Value);
            return command;
        }

        private int NonQuery(string sql, Dictionary<string, object> values)
        {
            using (var command = Command(sql, values))
                return command.ExecuteNonQuery();
        }

        /// <summary>
        /// Column types come from the hints, then from the declared types of the columns, then from
        /// the values themselves.
        /// </summary>
        private Result Query(string sql, Dictionary<string, object> values, Dictionary<string, string> hints)
        {
            var result = new Result();
            using (var command = Command(sql, values))
            using (var reader = command.ExecuteReader())
            {
                var declared = new string[reader.FieldCount];
                for (var i = 0; i < reader.FieldCount; i++)
                {
                    var name = reader.GetName(i);
                    declared[i] = hints.ContainsKey(name) ? hints[name] : DeclaredType(reader, i);
                }
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    for (var i = 0; i < row.Length; i++) row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                    result.Rows.Add(row);
                }
                result.Columns = new Column[reader.FieldCount];
                for (var i = 0; i < reader.FieldCount; i++)
                {
                    var type = TypeInfo.FromSqlName(declared[i]) ?? TypeFromValues(result.Rows.Select(r => r[i]));
                    if (type.Type == 0xE7 && result.Rows.Any(r => r[i] is string && ((string)r[i]).Length > 4000)) type = TypeInfo.NVarChar(true);
                    result.Columns[i] = new Column { Name = reader.GetName(i), Type = type };
                }
            }
            return result;
        }

        private static string DeclaredType(SqliteDataReader reader, int ordinal)
        {
            try
            {
                var name = reader.GetDataTypeName(ordinal);
                return name == "INTEGER" || name == "REAL" || name == "TEXT" || name == "BLOB" ? null : name;
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        private static TypeInfo TypeFromValues(IEnumerable<object> values)
        {
            var first = values.FirstOrDefault(v => v != null);
            if (first is long) return TypeInfo.Int(8);
            if (first is double) return TypeInfo.Float();
            if (first is byte[]) return TypeInfo.Binary();
            return TypeInfo.NVarChar(false);
        }
    }
}
