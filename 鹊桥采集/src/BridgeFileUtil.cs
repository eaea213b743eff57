using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;

namespace 鹊桥采集
{
    /// <summary>
    /// Keeps the bridge items answer of each event (AlimamaSvc.getAliBridgeItems' json) as
    /// config\鹊桥数据\&lt;PID&gt;\&lt;eventId&gt;.json under the program's folder, one folder per bridge PID.
    /// </summary>
    public static class BridgeFileUtil
    {
        public static string PID = "";

        static string filePath(string eventId)
        {
            return Application.StartupPath + "\\config\\鹊桥数据\\" + PID + "\\" + eventId + ".json";
        }

        public static bool writeBridge(string eventId, string json)
        {
            try
            {
                string path = filePath(eventId);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, json, Encoding.UTF8);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The item's entry in the event's file under the current PID; null when there is none.
        /// </summary>
        public static AliBridgeItemUrl getBridgeItemUrl(string eventId, string itemId)
        {
            try
            {
                string path = filePath(eventId);
                if (!File.Exists(path)) return null;
                foreach (JToken t in JObject.Parse(File.ReadAllText(path, Encoding.UTF8))["data"]["list"])
                {
                    if (itemId.Equals((string)t["itemId"]))
                    {
                        AliBridgeItemUrl itemUrl = new AliBridgeItemUrl();
                        itemUrl.eventId = eventId;
                        itemUrl.itemId = itemId;
                        itemUrl.picUrl = (string)t["picUrl"];
                        return itemUrl;
                    }
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        public static void deleteBridgeFile(string eventId)
        {
            try
            {
                File.Delete(filePath(eventId));
            }
            catch
            {
            }
        }
    }
}
