using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Text;

namespace 鹊桥采集
{
    /// <summary>
    /// multipart/form-data upload: text fields and files, sent by Upload. Setting a field again
    /// replaces its value, so one client can send several requests.
    /// </summary>
    public class HttpRequestClient
    {
        // name -> string[] {value} for a text field, {filePath, contentType} for a file
        private Hashtable fields = new Hashtable();
        private ArrayList names = new ArrayList();

        public void SetFieldValue(string name, string value)
        {
            setField(name, new string[] { value });
        }

        public void SetFieldValue(string name, string filePath, string contentType)
        {
            setField(name, new string[] { filePath, contentType });
        }

        private void setField(string name, string[] value)
        {
            if (!fields.ContainsKey(name)) names.Add(name);
            fields[name] = value;
        }

        /// <summary>
        /// Posts the fields to url. True with the reply text when the server answered; false with
        /// the error reply (or "") when it answered with an error status. A connection failure is
        /// thrown.
        /// </summary>
        public bool Upload(string url, out string response)
        {
            string boundary = "----" + DateTime.Now.Ticks.ToString("x");
            MemoryStream body = new MemoryStream();
            foreach (string name in names)
            {
                string[] f = (string[])fields[name];
                StringBuilder head = new StringBuilder("--" + boundary + "\r\n");
                if (f.Length == 1)
                {
                    head.Append("Content-Disposition: form-data; name=\"" + name + "\"\r\n\r\n");
                    write(body, head.ToString() + f[0] + "\r\n");
                }
                else
                {
                    head.Append("Content-Disposition: form-data; name=\"" + name + "\"; filename=\"" + Path.GetFileName(f[0].Replace("\\", "/")) + "\"\r\n");
                    head.Append("Content-Type: " + f[1] + "\r\n\r\n");
                    write(body, head.ToString());
                    byte[] data = File.ReadAllBytes(f[0]);
                    body.Write(data, 0, data.Length);
                    write(body, "\r\n");
                }
            }
            write(body, "--" + boundary + "--\r\n");

            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "POST";
            req.ContentType = "multipart/form-data; boundary=" + boundary;
            req.Timeout = 60000;
            req.ContentLength = body.Length;
            using (Stream s = req.GetRequestStream())
            {
                body.WriteTo(s);
            }
            try
            {
                using (WebResponse resp = req.GetResponse())
                {
                    response = read(resp);
                }
                return true;
            }
            catch (WebException e)
            {
                if (e.Response == null) throw;
                response = read(e.Response);
                return false;
            }
        }

        private static void write(MemoryStream ms, string text)
        {
            byte[] b = Encoding.UTF8.GetBytes(text);
            ms.Write(b, 0, b.Length);
        }

        private static string read(WebResponse resp)
        {
            using (StreamReader sr = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
            {
                return sr.ReadToEnd();
            }
        }
    }
}
