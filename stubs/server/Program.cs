// Stand-in: the vendor's server (software.php, followsend.php, hotshare.php, ...) and the item-data sites, on 127.0.0.1:80.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace StubServer
{
    /// <summary>
    /// One HttpListener for every host name /etc/hosts maps to 127.0.0.1. Requests are handled one
    /// at a time: the Alimama/Taobao API first (AlimamaApi), then the vendor's pages (VendorApi),
    /// the item-data sites (ItemSites) and the files kept under DataDir.
    /// </summary>
    public static class Program
    {
        // The server's store: a folder of files beside the exe.
        public static string DataDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
        // Top folders whose files are served as they are.
        static string[] FileFolders = { "hotshare", "selhotshare", "sharehotshare", "mutualhotshare", "sendtask", "topitem", "ordercmb" };

        public static void Main(string[] args)
        {
            Directory.CreateDirectory(DataDir);
            HttpListener listener = new HttpListener();
            foreach (string host in LocalHosts()) listener.Prefixes.Add("http://" + host + ":80/");
            listener.Start();
            Console.WriteLine("listening on " + string.Join(" ", listener.Prefixes));
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                try
                {
                    if (!AlimamaApi.Handle(ctx)) Route(ctx);
                }
                catch (Exception e)
                {
                    Console.WriteLine(ctx.Request.Url + ": " + e);
                    try { Reply(ctx, 500, e.Message); } catch (Exception) { }
                }
                try { ctx.Response.Close(); } catch (Exception) { }
            }
        }

        static List<string> LocalHosts()
        {
            List<string> hosts = new List<string> { "127.0.0.1" };
            foreach (string line in File.ReadAllLines("/etc/hosts"))
            {
                string[] parts = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 2 || parts[0] != "127.0.0.1") continue;
                for (int i = 1; i < parts.Length && !parts[i].StartsWith("#"); i++)
                    if (!hosts.Contains(parts[i])) hosts.Add(parts[i]);
            }
            return hosts;
        }

        static void Route(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath;
            NameValueCollection form = Form(ctx.Request, out Upload file);
            string reply = VendorApi.Handle(path, form, file, ctx.Request.Url.Host);
            if (reply == null) reply = ItemSites.Handle(path, form);
            if (reply != null) { Reply(ctx, 200, reply); return; }
            string target = VendorApi.ShortLink(path);
            if (target != null) { ctx.Response.Redirect(target); return; }
            string rel = Uri.UnescapeDataString(path).TrimStart('/');
            string top = rel.Split('/')[0];
            string full = Array.IndexOf(FileFolders, top) >= 0 ? StorePath(rel) : null;
            if (ctx.Request.HttpMethod == "GET" && full != null && File.Exists(full))
            {
                if (rel.EndsWith("/hot.html")) VendorApi.CountHot(rel.Split('/')[1]);
                byte[] data = File.ReadAllBytes(full);
                ctx.Response.ContentType = rel.EndsWith(".html") ? "text/html" : "application/octet-stream";
                ctx.Response.OutputStream.Write(data, 0, data.Length);
                return;
            }
            Reply(ctx, 404, "not found");
        }

        public static void Reply(HttpListenerContext ctx, int status, string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "text/plain; charset=utf-8";
            ctx.Response.OutputStream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Full path of rel inside DataDir; null when rel leaves it.
        /// </summary>
        public static string StorePath(string rel)
        {
            string root = Path.GetFullPath(DataDir).TrimEnd('/') + "/";
            string full = Path.GetFullPath(Path.Combine(DataDir, rel.Replace('\\', '/')));
            return full.StartsWith(root) && full.Length > root.Length ? full : null;
        }

        /// <summary>
        /// Query and form values; multipart bodies give the fields of their "data" field
        /// ("k=v&amp;k=v") and their file.
        /// </summary>
        public static NameValueCollection Form(HttpListenerRequest req, out Upload file)
        {
            file = null;
            NameValueCollection form = HttpUtility.ParseQueryString(req.Url.Query, Encoding.UTF8);
            if (!req.HasEntityBody) return form;
            byte[] body;
            using (MemoryStream ms = new MemoryStream()) { req.InputStream.CopyTo(ms); body = ms.ToArray(); }
            string type = req.ContentType ?? "";
            if (!type.StartsWith("multipart/form-data"))
            {
                form.Add(HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body), Encoding.UTF8));
                return form;
            }
            byte[] boundary = Encoding.ASCII.GetBytes("--" + type.Substring(type.IndexOf("boundary=") + 9).Trim('"'));
            int pos = IndexOf(body, boundary, 0);
            while (pos >= 0)
            {
                int start = pos + boundary.Length + 2;
                int next = IndexOf(body, boundary, start);
                if (next < 0) break;
                int headEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
                string head = Encoding.UTF8.GetString(body, start, headEnd - start);
                byte[] content = new byte[next - 2 - (headEnd + 4)];
                Array.Copy(body, headEnd + 4, content, 0, content.Length);
                string name = Attr(head, "name");
                string filename = Attr(head, "filename");
                if (filename != null) file = new Upload { Name = Path.GetFileName(filename.Replace('\\', '/')), Data = content };
                else if (name == "data") form.Add(HttpUtility.ParseQueryString(Encoding.UTF8.GetString(content), Encoding.UTF8));
                else form[name] = Encoding.UTF8.GetString(content);
                pos = next;
            }
            return form;
        }

        static string Attr(string head, string attr)
        {
            int i = head.IndexOf(" " + attr + "=\"");
            if (i < 0) return null;
            i += attr.Length + 3;
            return head.Substring(i, head.IndexOf('"', i) - i);
        }

        static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j]) j++;
                if (j == pattern.Length) return i;
            }
            return -1;
        }
    }

    public class Upload
    {
        public string Name;
        public byte[] Data;
    }
}
