using System;
using System.IO;
using System.Collections;
using System.Data.OleDb;

namespace 鹊桥采集
{
    /// <summary>
    /// Access store of the link and picture of each bridge item (table bridgeitemurl of
    /// config\bridgeitemurl.mdb under the working directory).
    /// </summary>
    public class DBAccessSvcItemUrl
    {
        /// <summary>
        /// One connection per instance, opened by the constructor and held until Compact closes and
        /// reopens it.
        /// </summary>
        private OleDbConnection conn;

        /// <summary>
        /// Resolved when the instance is built, so the .mdb path follows the working directory at
        /// that moment, not the executable's folder.
        /// </summary>
        string basePath = System.IO.Directory.GetCurrentDirectory();

        public DBAccessSvcItemUrl()
        {
            this.getConn();
        }

        /// <summary>
        /// Doubling each single quote keeps a value inside its '...' literal. Null stays null, and
        /// concatenating null yields an empty string, so a null id matches only ''.
        /// </summary>
        private static string escapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Opens only when no connection object exists; a closed but non-null connection is not
        /// reopened.
        /// </summary>
        public void getConn()
        {
            if (conn == null)
            {
                string strConn = "Provider=Microsoft.Jet.OLEDB.4.0 ;Data Source=" + this.basePath + @"\config\bridgeitemurl.mdb";
                conn = new OleDbConnection(strConn);
                conn.Open();
            }
        }

        /// <summary>
        /// Returns an empty list on failure, with errMsg set; on success errMsg is "".
        /// </summary>
        public ArrayList selectBridgeItemUrlsByEventIdItemId(string eventId, string itemId, out string errMsg)
        {
            try
            {
                string sql = "select * from bridgeitemurl where eventId='" + escapeSql(eventId) + "' and itemId='" + escapeSql(itemId) + "'";
                ArrayList dt = new ArrayList();
                OleDbCommand cmd = new OleDbCommand(sql, conn);
                OleDbDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    AliBridgeItemUrl la = new AliBridgeItemUrl();
                    la.eventId = dr["eventId"].ToString();
                    la.itemId = dr["itemId"].ToString();
                    la.picUrl = dr["picUrl"].ToString();
                    dt.Add(la);
                }
                errMsg = "";
                dr.Close();
                return dt;
            }
            catch (Exception ex)
            {
                errMsg = "出错啦：" + ex.ToString();
                return new ArrayList();
            }
        }

        public bool updateBySql(string sql, out string errMsg)
        {
            try
            {
                OleDbCommand cmd = new OleDbCommand(sql, conn);
                cmd.ExecuteNonQuery();
                errMsg = "";
                return true;
            }
            catch (Exception ex)
            {
                errMsg = "出错啦：" + ex.ToString();
                return false;
            }
        }

        /// <summary>
        /// Writes a compacted copy beside the .mdb, copies it over the original and deletes the
        /// copy. The connection is closed first because Jet cannot compact a file it has open. A
        /// missing file throws before the connection is touched; any later failure is swallowed,
        /// and finally always reopens.
        /// </summary>
        public void Compact()
        {
            string path = basePath + @"\config\bridgeitemurl.mdb";
            if (!File.Exists(path))
            {
                throw new Exception("目标数据库不存在,无法压缩");
            }
            try
            {
                if (conn != null)
                {
                    conn.Close();
                    conn.Dispose();
                    conn = null;
                }
                // The name is "itemurl", a 14-digit second-resolution stamp and ".bak", so two
                // compactions in the same second target the same file.
                String filename = "itemurl" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".bak";
                // Keeps everything up to and including the last backslash, placing the copy in the
                // .mdb's own folder.
                filename = path.Substring(0, path.LastIndexOf("\\") + 1) + filename;
                string str_Source = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + filename;
                string str_Source0 = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + path;
                JRO.JetEngineClass CE = new JRO.JetEngineClass();
                CE.CompactDatabase(str_Source0, str_Source);
                File.Copy(filename, path, true);
                File.Delete(filename);
            }
            catch
            {
            }
            finally
            {
                getConn();
            }
        }
    }
}
