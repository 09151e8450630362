// SQL Server stand-in: one SQLite file per database name, created on first use with the schema script.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public class Databases
    {
        private readonly string folder;
        private readonly string schemaScript;
        private readonly Dictionary<string, object> locks = new Dictionary<string, object>();

        public Databases(string folder, string schemaScript)
        {
            this.folder = folder;
            this.schemaScript = schemaScript;
            Directory.CreateDirectory(folder);
        }

        /// <summary>
        /// An open connection of its own to the named database, created and loaded with the schema
        /// script on first use.
        /// </summary>
        public SqliteConnection Open(string name)
        {
            if (string.IsNullOrEmpty(name)) name = "master";
            // Names that differ only in characters other than letters, digits and underscores
            // share one file, as "Db-1" and "db_1" do, whereas SQL Server keeps them apart.
            var path = Path.Combine(folder, Regex.Replace(name.ToLowerInvariant(), "[^a-z0-9_]", "_") + ".db");
            lock (LockFor(path))
            {
                var isNew = !File.Exists(path);
                var connection = new SqliteConnection("Data Source=" + path + ";Pooling=False;Default Timeout=30");
                connection.Open();
                // A database that does not exist yet is created here, whereas SQL Server fails to
                // open it.
                if (isNew)
                {
                    Run(connection, "PRAGMA journal_mode=WAL; CREATE TABLE __procedures (name TEXT PRIMARY KEY COLLATE NOCASE, definition TEXT)");
                    if (schemaScript != null)
                        RunScript(connection, File.ReadAllText(schemaScript));
                }
                return connection;
            }
        }

        public void LoadScript(string database, string scriptFile)
        {
            using (var connection = Open(database))
                RunScript(connection, File.ReadAllText(scriptFile));
        }

        /// <summary>
        /// Batches separated by GO lines, as sqlcmd reads them.
        /// </summary>
        private static void RunScript(SqliteConnection connection, string script)
        {
            var executor = new Executor(connection, new SessionState());
            foreach (var batch in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase).Where(b => b.Trim().Length > 0))
                executor.RunBatch(batch, new Scope(), new List<Result>());
        }

        private static void Run(SqliteConnection connection, string sql)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }

        private object LockFor(string path)
        {
            lock (locks)
            {
                if (!locks.ContainsKey(path)) locks[path] = new object();
                return locks[path];
            }
        }
    }
}
