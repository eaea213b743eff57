// Stand-in: System.Data.OleDb.OleDbCommand running its Jet SQL on the connection's SQLite file.
using System.Data.SQLite;

namespace System.Data.OleDb
{
    public class OleDbCommand : IDisposable
    {
        public string CommandText;
        public OleDbConnection Connection;
        public OleDbParameterCollection Parameters = new OleDbParameterCollection();

        public OleDbCommand()
        {
        }

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            CommandText = cmdText;
            Connection = connection;
        }

        private SQLiteCommand build()
        {
            if (Connection == null || Connection.sqlite == null) throw new InvalidOperationException("The connection is not open.");
            SQLiteCommand cmd = new SQLiteCommand(JetSql.NameMarks(JetSql.Translate(CommandText)), Connection.sqlite);
            for (int i = 0; i < Parameters.values.Count; i++)
            {
                cmd.Parameters.AddWithValue("@p" + i, Parameters.values[i]);
            }
            return cmd;
        }

        public int ExecuteNonQuery()
        {
            using (SQLiteCommand cmd = build())
            {
                return cmd.ExecuteNonQuery();
            }
        }

        public OleDbDataReader ExecuteReader()
        {
            using (SQLiteCommand cmd = build())
            using (SQLiteDataReader reader = cmd.ExecuteReader())
            {
                return new OleDbDataReader(reader);
            }
        }

        /// <summary>
        /// Does nothing, unlike System.Data.OleDb, whose Dispose releases the command.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
