// Stand-in: helpers of the System.Data.OleDb stand-in: the file a Jet connection string names, opening it as a
// SQLite file (a missing file is made from the schema SQL beside it), and the few Jet SQL forms SQLite cannot run.
using System.Data.SQLite;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.OleDb
{
    internal static class JetSql
    {
        /// <summary>The Data Source of a Jet connection string, with the host's path separators.</summary>
        public static string DataSource(string connStr)
        {
            foreach (string part in (connStr ?? "").Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq > 0 && part.Substring(0, eq).Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase))
                {
                    return part.Substring(eq + 1).Trim().Replace('\\', Path.DirectorySeparatorChar);
                }
            }
            throw new ArgumentException("No Data Source in the connection string.");
        }

        /// <summary>Opens the file; a missing X.mdb is created from X.sql in the same folder, else it fails as Jet does.</summary>
        public static SQLiteConnection Open(string path)
        {
            string schema = Path.ChangeExtension(path, ".sql");
            bool create = !File.Exists(path);
            if (create && !File.Exists(schema))
            {
                throw new FileNotFoundException("Could not find file '" + path + "'.", path);
            }
            SQLiteConnection conn = new SQLiteConnection("Data Source=" + path);
            conn.Open();
            if (create)
            {
                string script = Regex.Replace(File.ReadAllText(schema), "--[^\n]*", "");
                foreach (string stmt in script.Split(';'))
                {
                    if (stmt.Trim().Length == 0) continue;
                    using (SQLiteCommand cmd = new SQLiteCommand(Translate(stmt), conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            return conn;
        }

        /// <summary>Rewrites the Jet/MySQL-only forms the code sends: MSysObjects, AUTO_INCREMENT, COUNTER, ADD ... NOT NULL.</summary>
        public static string Translate(string sql)
        {
            if (Regex.IsMatch(sql, @"\bmsysobjects\b", RegexOptions.IgnoreCase))
            {
                return "select name as Name from sqlite_master where type='table' and name not like 'sqlite%' order by name";
            }
            sql = Regex.Replace(sql, @"\b(?:int\s+not\s+null\s+auto_increment|counter\s+not\s+null)\b", "INTEGER NOT NULL", RegexOptions.IgnoreCase);
            Match m = Regex.Match(sql, @"^\s*alter\s+table\s+(\w+)\s+add\s+(?:column\s+)?(\w+)\s+(\w+(?:\(\d+\))?)\s+not\s+null\s*;?\s*$", RegexOptions.IgnoreCase);
            if (m.Success)
            {
                // SQLite adds a NOT NULL column only with a default, which the rows already there take.
                string type = m.Groups[3].Value;
                string dflt = Regex.IsMatch(type, "^(int|integer|long|number)$", RegexOptions.IgnoreCase) ? "0" : "''";
                return "alter table " + m.Groups[1].Value + " add column " + m.Groups[2].Value + " " + type + " not null default " + dflt;
            }
            return sql;
        }

        /// <summary>Jet binds each '?' outside a string literal by position; SQLite gets them as @p0, @p1, ...</summary>
        public static string NameMarks(string sql)
        {
            StringBuilder sb = new StringBuilder();
            bool inString = false;
            int n = 0;
            foreach (char ch in sql)
            {
                if (ch == '\'') inString = !inString;
                if (ch == '?' && !inString) sb.Append("@p" + n++);
                else sb.Append(ch);
            }
            return sb.ToString();
        }
    }
}
