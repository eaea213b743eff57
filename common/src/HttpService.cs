using System;
using System.IO;
using System.Net;
using System.Text;

namespace common
{
    /// <summary>
    /// Form posts to the vendor's server. A network failure is thrown as WebException, so the
    /// callers' retry loops (postToSvc, postAppHighCms) can tell it from other errors.
    /// </summary>
    public class HttpService
    {
        /// <summary>
        /// Posts data ("k=v&amp;k=v") as application/x-www-form-urlencoded and returns the reply text.
        /// </summary>
        public string post(string url, string data)
        {
            return PostHttp(url, data, "application/x-www-form-urlencoded");
        }

        /// <summary>
        /// The hot-share server takes the same form posts.
        /// </summary>
        public string postHotShare(string url, string data)
        {
            return PostHttp(url, data, "application/x-www-form-urlencoded");
        }

        /// <summary>
        /// Posts data (UTF-8) with the given content type and returns the reply read as UTF-8.
        /// </summary>
        public static string PostHttp(string url, string data, string contentType)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "POST";
            req.ContentType = contentType;
            req.Timeout = 30000;
            byte[] body = Encoding.UTF8.GetBytes(data);
            req.ContentLength = body.Length;
            using (Stream s = req.GetRequestStream())
            {
                s.Write(body, 0, body.Length);
            }
            using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
            using (StreamReader sr = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
            {
                return sr.ReadToEnd();
            }
        }
    }
}
