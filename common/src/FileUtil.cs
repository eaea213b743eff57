using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace common
{
    /// <summary>
    /// Text files without an encoding are GB2312, the encoding the program's follow files
    /// (content.html) are read with.
    /// </summary>
    public class FileUtil
    {
        private static Encoding GB2312 = Encoding.GetEncoding("GB2312");

        /// <summary>
        /// A missing file reads as "" (dupfwfile.txt on first start).
        /// </summary>
        public static string readFile(string path)
        {
            if (!File.Exists(path)) return "";
            return readFile(path, GB2312);
        }

        /// <summary>
        /// Throws FileNotFoundException for a missing file; clickHotShare re-downloads on it.
        /// </summary>
        public static string readFile(string path, Encoding encoding)
        {
            using (StreamReader sr = new StreamReader(path, encoding))
            {
                return sr.ReadToEnd();
            }
        }

        public static void writeToFile(string path, string content)
        {
            writeToFile(path, content, GB2312);
        }

        /// <summary>
        /// Replaces the file's content.
        /// </summary>
        public static void writeToFile(string path, string content, Encoding encoding)
        {
            using (StreamWriter sw = new StreamWriter(path, false, encoding))
            {
                sw.Write(content);
            }
        }

        public static void appendToFile(string path, string content)
        {
            using (StreamWriter sw = new StreamWriter(path, true, GB2312))
            {
                sw.Write(content);
            }
        }

        public static void writeByteToFile(string path, byte[] data)
        {
            File.WriteAllBytes(path, data);
        }

        /// <summary>
        /// Lower-case hex MD5 of the file; "" when it cannot be read.
        /// </summary>
        public static string GetMD5HashFromFile(string path)
        {
            try
            {
                using (FileStream fs = File.OpenRead(path))
                using (MD5 md5 = MD5.Create())
                {
                    return BitConverter.ToString(md5.ComputeHash(fs)).Replace("-", "").ToLower();
                }
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
