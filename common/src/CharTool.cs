using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;

namespace common
{
    public class CharTool
    {
        private static Random rdm = new Random();
        private const string RDM_CHARS = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

        /// <summary>
        /// Unzips a gzip reply body and decodes it.
        /// </summary>
        public static string parseHtmlGzip(byte[] data, Encoding encoding)
        {
            using (GZipStream gz = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (StreamReader sr = new StreamReader(gz, encoding))
            {
                return sr.ReadToEnd();
            }
        }

        /// <summary>
        /// Drops every tag, keeps the text between them (entities stay as they are).
        /// </summary>
        public static string removeHtmlTag(string html)
        {
            return Regex.Replace(html, "<[^>]*>", "");
        }

        /// <summary>
        /// Gzip of the encoded text; parseHtmlGzip reads it back.
        /// </summary>
        public static byte[] Compress(string text, Encoding encoding)
        {
            MemoryStream ms = new MemoryStream();
            using (GZipStream gz = new GZipStream(ms, CompressionMode.Compress))
            {
                byte[] data = encoding.GetBytes(text);
                gz.Write(data, 0, data.Length);
            }
            return ms.ToArray();
        }

        /// <summary>
        /// len random letters and digits (safe in file names and form values).
        /// </summary>
        public static string genRdmChar(int len)
        {
            StringBuilder sb = new StringBuilder();
            lock (rdm)
            {
                for (int i = 0; i < len; i++)
                {
                    sb.Append(RDM_CHARS[rdm.Next(RDM_CHARS.Length)]);
                }
            }
            return sb.ToString();
        }
    }
}
