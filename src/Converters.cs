using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace IxviVex
{
    /// <summary>
    /// Text conversions for notes and details, time zones and initials.
    /// </summary>
    public static class Converters
    {
        // RTF groups whose text is not part of the document body.
        private static readonly HashSet<string> RtfDestinations = new HashSet<string> { "fonttbl", "colortbl", "stylesheet", "info", "pict", "header", "footer", "object", "generator", "listtable", "listoverridetable", "themedata", "latentstyles" };

        /// <summary>
        /// The text of an RTF document: control words are dropped, \par and \line give new lines,
        /// \tab a tab, and \'hh and \uN escapes their characters.
        /// </summary>
        public static string RTFToPlainText(string rtf)
        {
            StringBuilder sb = new StringBuilder();
            Stack<bool> groups = new Stack<bool>();
            bool skipping = false;
            int i = 0;
            while (i < rtf.Length)
            {
                char c = rtf[i++];
                if (c == '{') { groups.Push(skipping); continue; }
                if (c == '}') { skipping = groups.Count > 0 && groups.Pop(); continue; }
                if (c == '\r' || c == '\n') continue;
                if (c != '\\') { if (!skipping) sb.Append(c); continue; }
                if (i >= rtf.Length) break;
                char n = rtf[i++];
                if (n == '\\' || n == '{' || n == '}') { if (!skipping) sb.Append(n); continue; }
                if (n == '*') { skipping = true; continue; }
                if (n == '~') { if (!skipping) sb.Append('\u00a0'); continue; }
                if (n == '\r' || n == '\n') { if (!skipping) sb.Append("\r\n"); continue; }
                if (n == '\'')
                {
                    if (i + 2 <= rtf.Length && !skipping)
                        sb.Append(Encoding.GetEncoding(1252).GetString(new[] { Convert.ToByte(rtf.Substring(i, 2), 16) }));
                    i += 2;
                    continue;
                }
                if (!char.IsLetter(n)) continue;
                int start = i - 1;
                while (i < rtf.Length && char.IsLetter(rtf[i])) i++;
                string word = rtf.Substring(start, i - start);
                int pstart = i;
                if (i < rtf.Length && rtf[i] == '-') i++;
                while (i < rtf.Length && char.IsDigit(rtf[i])) i++;
                string param = rtf.Substring(pstart, i - pstart);
                if (i < rtf.Length && rtf[i] == ' ') i++;
                if (RtfDestinations.Contains(word)) { skipping = true; continue; }
                if (skipping) continue;
                switch (word)
                {
                    case "par":
                    case "line":
                        sb.Append("\r\n");
                        break;
                    case "tab":
                        sb.Append('\t');
                        break;
                    case "u":
                        int code = int.Parse(param);
                        sb.Append((char)(code < 0 ? code + 65536 : code));
                        // The character after \uN is the fallback for readers without Unicode.
                        if (i < rtf.Length && rtf[i] != '\\' && rtf[i] != '{' && rtf[i] != '}') i++;
                        break;
                }
            }
            return sb.ToString().TrimEnd('\r', '\n');
        }

        /// <summary>
        /// The text of an HTML fragment or page: line breaks, paragraphs and list items give new
        /// lines, tags are dropped and entities decoded.
        /// </summary>
        public static string HTMLToPlainText(string html)
        {
            string text = Regex.Replace(html, @"<(head|style|script)\b.*?</\1\s*>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            text = Regex.Replace(text, @"[\r\n]+", " ");
            text = Regex.Replace(text, @"<br\s*/?>|</(p|div|li|tr|h[1-6])\s*>", "\r\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<[^>]*>", "");
            text = WebUtility.HtmlDecode(text);
            return text.Trim('\r', '\n');
        }

        /// <summary>
        /// RTF or HTML details as plain text, told apart as ActLibrary.clean_Details does; other text
        /// is returned as it is.
        /// </summary>
        public static string ToPlainText(string text)
        {
            return ActLibrary.clean_Details(text);
        }

        /// <summary>
        /// A local time as the time in the zone given; a null zone keeps the local time.
        /// </summary>
        public static DateTime ChangeTimezone(DateTime localTime, TimeZoneInfo timeZone)
        {
            if (timeZone == null)
                return localTime;
            return TimeZoneInfo.ConvertTime(localTime, TimeZoneInfo.Local, timeZone);
        }

        /// <summary>
        /// The first letter of each word, e.g. "E. Australia Standard Time" gives "EAST".
        /// </summary>
        public static string ToInitials(string text)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string word in (text ?? string.Empty).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                if (char.IsLetterOrDigit(word[0]))
                    sb.Append(char.ToUpper(word[0]));
            return sb.ToString();
        }
    }
}
