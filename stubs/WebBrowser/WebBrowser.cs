// Stand-in: System.Windows.Forms' WebBrowser, whose engine Mono lacks here (its Document is null). A plain control that
// shows the page's HTML as editable text, with only the members the window calls; compiled into the exe, it takes the
// place of System.Windows.Forms' WebBrowser (and of its HtmlDocument and HtmlElement) there.
using System.Net;
using System.Threading;

namespace System.Windows.Forms
{
    public class WebBrowser : TextBox
    {
        public WebBrowser()
        {
            Multiline = true;
            ScrollBars = ScrollBars.Both;
            ContextMenu = null; // the window's own menu (ContextMenuStrip) shows, as with the browser's menu disabled
            Document = new HtmlDocument(this);
        }

        public HtmlDocument Document { get; private set; }

        public bool ScriptErrorsSuppressed { get; set; }

        public bool IsWebBrowserContextMenuEnabled { get; set; }

        /// <summary>about:blank empties the pane; another address shows that page's HTML, or why it could not be had.</summary>
        public void Navigate(string url)
        {
            if (url == "about:blank")
            {
                Text = "";
                return;
            }
            new Thread(() =>
            {
                string html;
                try
                {
                    using (WebClient client = new WebClient()) html = client.DownloadString(url);
                }
                catch (Exception e)
                {
                    html = e.Message;
                }
                try
                {
                    BeginInvoke(new Action(() => Text = html));
                }
                catch (InvalidOperationException)
                {
                    // the pane is gone
                }
            }) { IsBackground = true }.Start();
        }
    }

    public class HtmlDocument : mshtml.IHTMLDocument2
    {
        readonly HtmlElement body;

        internal HtmlDocument(WebBrowser pane) { body = new HtmlElement(pane); }

        public HtmlElement Body { get { return body; } }

        public object DomDocument { get { return this; } }

        mshtml.IHTMLElement mshtml.IHTMLDocument2.body { get { return body; } }

        /// <summary>The pane is always editable text, so the editing commands (EditMode, LiveResize) have nothing to do.</summary>
        public void ExecCommand(string command, bool showUI, object value) { }
    }

    public class HtmlElement : mshtml.IHTMLElement
    {
        readonly WebBrowser pane;

        internal HtmlElement(WebBrowser pane) { this.pane = pane; }

        public string InnerHtml { get { return pane.Text; } set { pane.Text = value; } }

        string mshtml.IHTMLElement.innerHTML { get { return InnerHtml; } set { InnerHtml = value; } }
    }
}
