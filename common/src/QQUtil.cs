using System;
using System.Text.RegularExpressions;

namespace common
{
    /// <summary>
    /// Clean-up of posts that come from QQ groups before their links are converted.
    /// </summary>
    public class QQUtil
    {
        /// <summary>
        /// Drops pictures loaded from the web (link previews); local pictures (file:///) stay.
        /// </summary>
        public static string RemoveLinkPic(string html)
        {
            return Regex.Replace(html, "<img[^>]*src\\s*=\\s*[\"']?https?://[^>]*>", "", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Drops QQ emotion pictures (files of QQ's face folder), which other clients cannot show.
        /// </summary>
        public static string ReplaceQQEmotion(string html)
        {
            return Regex.Replace(html, "<img[^>]*src\\s*=\\s*[\"']?[^\"'>]*[/\\\\]face[/\\\\][^>]*>", "", RegexOptions.IgnoreCase);
        }
    }
}
