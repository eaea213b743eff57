// Stand-in: System.Data.OleDb.OleDbDataReader; holds the rows read from SQLite, so statements may run while it is open.
using System.Collections.Generic;
using System.Data.SQLite;

namespace System.Data.OleDb
{
    public class OleDbDataReader : IDisposable
    {
        private List<string> names = new List<string>();
        private List<object[]> rows = new List<object[]>();
        private int row = -1;

        internal OleDbDataReader(SQLiteDataReader reader)
        {
            for (int i = 0; i < reader.FieldCount; i++) names.Add(reader.GetName(i));
            while (reader.Read())
            {
                object[] values = new object[reader.FieldCount];
                reader.GetValues(values);
                rows.Add(values);
            }
        }

        public bool Read()
        {
            return ++row < rows.Count;
        }

        /// <summary>Column by name, ignoring case as Jet does.</summary>
        public object this[string name]
        {
            get
            {
                int i = names.FindIndex(n => n.Equals(name, StringComparison.OrdinalIgnoreCase));
                if (i < 0) throw new IndexOutOfRangeException(name);
                return rows[row][i];
            }
        }

        public void Close()
        {
        }

        public void Dispose()
        {
        }
    }
}
