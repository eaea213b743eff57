// Stand-in: System.Data.OleDb.OleDbConnection for Jet connection strings; the .mdb named by Data Source is a SQLite file.
using System.Data.SQLite;

namespace System.Data.OleDb
{
    public class OleDbConnection : IDisposable
    {
        internal SQLiteConnection sqlite;
        private string path;

        public OleDbConnection(string connectionString)
        {
            // Only Data Source is kept; OleDb checks the whole string.
            path = JetSql.DataSource(connectionString);
        }

        public ConnectionState State
        {
            get { return sqlite == null ? ConnectionState.Closed : sqlite.State; }
        }

        public void Open()
        {
            if (sqlite != null) throw new InvalidOperationException("The connection is already open.");
            sqlite = JetSql.Open(path);
        }

        public void Close()
        {
            if (sqlite != null)
            {
                sqlite.Close();
                sqlite.Dispose();
                sqlite = null;
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}
