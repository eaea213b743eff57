using System;
using System.Threading;
using System.Windows.Forms;

namespace 鹊桥采集
{
    public class Tools
    {
        private static Mutex dupStartMutex;

        /// <summary>
        /// The text between begin (searched from startIdx) and the next end; up to the string's end
        /// when end does not follow, "" when begin is not found.
        /// </summary>
        public static string getJsonValue(string str, int startIdx, string begin, string end)
        {
            int idx = str.IndexOf(begin, startIdx);
            if (idx == -1) return "";
            idx += begin.Length;
            int endIdx = str.IndexOf(end, idx);
            if (endIdx == -1) endIdx = str.Length;
            return str.Substring(idx, endIdx - idx);
        }

        /// <summary>
        /// Single-instance guard: a second start of the program tells the user and exits (a named
        /// mutex; Mono keeps those inside one process). A second call in the same process passes.
        /// </summary>
        public static void checkDupStart()
        {
            if (dupStartMutex != null) return;
            bool createdNew;
            dupStartMutex = new Mutex(true, "鹊桥采集_" + Application.StartupPath.GetHashCode(), out createdNew);
            if (!createdNew)
            {
                MessageBox.Show("软件已经在运行！");
                Environment.Exit(0);
            }
        }

        public static string getDateStr(string format)
        {
            return DateTime.Now.ToString(format);
        }

        /// <summary>
        /// Extension with its dot (".jpg"); "" when the file name has none.
        /// </summary>
        public static string getFileExt(string path)
        {
            int dot = path.LastIndexOf('.');
            if (dot == -1 || dot < path.LastIndexOf('\\') || dot < path.LastIndexOf('/')) return "";
            return path.Substring(dot);
        }

        /// <summary>
        /// The file:/// address of a local file, as the post HTML refers to its pictures.
        /// </summary>
        public static string getHttpPath(string path)
        {
            return "file:///" + path.Replace("\\", "/").Replace(" ", "%20");
        }
    }
}
