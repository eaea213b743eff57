// Stand-in: JRO.JetEngineClass; CompactDatabase writes a compacted copy of the source SQLite file to the destination.
using System;
using System.Data.OleDb;
using System.Data.SQLite;
using System.IO;

namespace JRO
{
    public class JetEngineClass : JetEngine
    {
        public void CompactDatabase(string SourceConnection, string Destconnection)
        {
            string src = JetSql.DataSource(SourceConnection);
            string dst = JetSql.DataSource(Destconnection);
            if (!File.Exists(src)) throw new FileNotFoundException("Could not find file '" + src + "'.", src);
            if (File.Exists(dst)) throw new IOException("Database already exists: " + dst);
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + src))
            {
                conn.Open();
                using (SQLiteCommand cmd = new SQLiteCommand("vacuum into @dst", conn))
                {
                    cmd.Parameters.AddWithValue("@dst", dst);
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
