using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace Priveren.Web.Common
{
    /// <summary>
    /// Text helpers the pages share: XML and JavaScript escaping, display sizes, IMAP folder
    /// name encoding (modified UTF-7, RFC 3501), RFC 2047 encoded words, cookies and the log.
    /// </summary>
    public static class Utility
    {
        private static readonly string[] DisplayUnits = { "b", "kb", "mb", "gb", "tb", "pb" };
        private static readonly Regex EncodedWord = new Regex(@"=\?([^?\s]+)\?([BbQq])\?([^?\s]*)\?=", RegexOptions.Compiled);
        private static readonly Regex ModBase64Run = new Regex("^[A-Za-z0-9+,]+$", RegexOptions.Compiled);
        private static readonly object LogLock = new object();

        /// <summary>Escapes text for XML content and attribute values.</summary>
        public static string XMLEncode(string value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '&': sb.Append("&amp;"); break;
                    case '<': sb.Append("&lt;"); break;
                    case '>': sb.Append("&gt;"); break;
                    case '"': sb.Append("&quot;"); break;
                    case '\'': sb.Append("&apos;"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        /// <summary>Reverses XMLEncode.</summary>
        public static string XMLDecode(string value)
        {
            return value.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"")
                        .Replace("&apos;", "'").Replace("&amp;", "&");
        }

        /// <summary>Escapes text so that it can stand inside a single- or double-quoted JavaScript literal.</summary>
        public static string HandleJavascriptReservedChars(string value)
        {
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\\\"); break;
                    case '\'': sb.Append("\\'"); break;
                    case '"': sb.Append("\\\""); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\n': sb.Append("\\n"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        /// <summary>The resource key of the unit a byte count is shown in: b below 1024, then kb, mb, gb, tb, pb.</summary>
        public static string GetCorrectDisplayUnits(decimal bytes)
        {
            int unit;
            ScaleToUnit(bytes, out unit);
            return DisplayUnits[unit];
        }

        /// <summary>The byte count in the unit GetCorrectDisplayUnits names, rounded to the given decimals.</summary>
        public static string GetCorrectDisplayAmt(decimal bytes, int decimals)
        {
            int unit;
            decimal amount = ScaleToUnit(bytes, out unit);
            return Math.Round(amount, decimals, MidpointRounding.AwayFromZero).ToString("F" + decimals);
        }

        private static decimal ScaleToUnit(decimal bytes, out int unit)
        {
            unit = 0;
            while (bytes >= 1024 && unit < DisplayUnits.Length - 1)
            {
                bytes /= 1024;
                unit++;
            }
            return bytes;
        }

        /// <summary>Decodes an IMAP modified UTF-7 folder name (RFC 3501 5.1.3).</summary>
        public static string DecodeModBase64Text(string text)
        {
            StringBuilder sb = new StringBuilder(text.Length);
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (c != '&')
                {
                    sb.Append(c);
                    i++;
                    continue;
                }
                int end = text.IndexOf('-', i + 1);
                string run = end < 0 ? "" : text.Substring(i + 1, end - i - 1);
                if (end == i + 1)
                {
                    sb.Append('&');
                }
                else if (run.Length % 4 == 1 || !ModBase64Run.IsMatch(run))
                {
                    // A "&" that opens no "&...-" run of modified base64 is the character itself.
                    sb.Append('&');
                    i++;
                    continue;
                }
                else
                {
                    string b64 = run.Replace(',', '/');
                    b64 = b64.PadRight(b64.Length + (4 - b64.Length % 4) % 4, '=');
                    byte[] bytes = Convert.FromBase64String(b64);
                    sb.Append(Encoding.BigEndianUnicode.GetString(bytes, 0, bytes.Length - bytes.Length % 2));
                }
                i = end + 1;
            }
            return sb.ToString();
        }

        /// <summary>Encodes a folder name as IMAP modified UTF-7 (RFC 3501 5.1.3).</summary>
        public static string ModBase64Encode(string text)
        {
            StringBuilder sb = new StringBuilder(text.Length);
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (c >= 0x20 && c <= 0x7e)
                {
                    sb.Append(c == '&' ? "&-" : c.ToString());
                    i++;
                    continue;
                }
                int start = i;
                while (i < text.Length && (text[i] < 0x20 || text[i] > 0x7e))
                {
                    i++;
                }
                byte[] bytes = Encoding.BigEndianUnicode.GetBytes(text.Substring(start, i - start));
                sb.Append('&').Append(Convert.ToBase64String(bytes).TrimEnd('=').Replace('/', ',')).Append('-');
            }
            return sb.ToString();
        }

        /// <summary>True when every character is 7-bit ASCII.</summary>
        public static bool IsAscii(string text)
        {
            foreach (char c in text)
            {
                if (c > 0x7f)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>Removes a tree-node prefix such as "email/" or "contacts/" from the start of a value; null stays null.</summary>
        public static string RemoveEmailNode(string value, string prefix)
        {
            if (value == null)
            {
                return null;
            }
            return value.StartsWith(prefix, StringComparison.Ordinal) ? value.Substring(prefix.Length) : value;
        }

        /// <summary>
        /// The bare address of a stored or typed e-mail address: white space trimmed, the part inside
        /// angle brackets when there are any ("Anna &lt;anna@example.com&gt;"), and no "mailto:" prefix.
        /// Null gives "".
        /// </summary>
        public static string RefineEmailAddress(string address)
        {
            if (address == null)
            {
                return string.Empty;
            }
            string result = address.Trim();
            int open = result.LastIndexOf('<');
            int close = open < 0 ? -1 : result.IndexOf('>', open);
            if (close > open)
            {
                result = result.Substring(open + 1, close - open - 1).Trim();
            }
            if (result.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase))
            {
                result = result.Substring("mailto:".Length).Trim();
            }
            return result;
        }

        /// <summary>Writes the per-user cookie "&lt;userName&gt;_&lt;name&gt;" (kept for a year).</summary>
        public static void SetCookieValue(string userName, string name, string value)
        {
            HttpCookie cookie = new HttpCookie(userName + "_" + name, value);
            cookie.Expires = DateTime.Now.AddYears(1);
            HttpContext.Current.Response.Cookies.Set(cookie);
        }

        /// <summary>True when the text is a number in the current culture.</summary>
        public static bool IsNumeric(string value)
        {
            double number;
            return double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out number);
        }

        /// <summary>
        /// Decodes RFC 2047 encoded words (=?charset?B|Q?text?=) in a header value. White space between
        /// two encoded words is dropped; a word whose charset .NET does not know stays as it is.
        /// </summary>
        public static string DecodeText(string text)
        {
            StringBuilder sb = new StringBuilder(text.Length);
            int last = 0;
            bool afterWord = false;
            foreach (Match word in EncodedWord.Matches(text))
            {
                string gap = text.Substring(last, word.Index - last);
                if (!(afterWord && gap.Trim().Length == 0))
                {
                    sb.Append(gap);
                }
                sb.Append(DecodeWord(word));
                last = word.Index + word.Length;
                afterWord = true;
            }
            sb.Append(text, last, text.Length - last);
            return sb.ToString();
        }

        private static string DecodeWord(Match word)
        {
            string charset = word.Groups[1].Value;
            int star = charset.IndexOf('*');
            if (star >= 0)
            {
                charset = charset.Substring(0, star);
            }
            Encoding encoding;
            try
            {
                encoding = Encoding.GetEncoding(charset);
            }
            catch (ArgumentException)
            {
                return word.Value;
            }
            string payload = word.Groups[3].Value;
            byte[] bytes;
            if (word.Groups[2].Value.ToUpperInvariant() == "B")
            {
                bytes = Convert.FromBase64String(payload);
            }
            else
            {
                MemoryStream ms = new MemoryStream(payload.Length);
                for (int i = 0; i < payload.Length; i++)
                {
                    char c = payload[i];
                    if (c == '_')
                    {
                        ms.WriteByte(0x20);
                    }
                    else if (c == '=' && i + 2 < payload.Length && Uri.IsHexDigit(payload[i + 1]) && Uri.IsHexDigit(payload[i + 2]))
                    {
                        ms.WriteByte(Convert.ToByte(payload.Substring(i + 1, 2), 16));
                        i += 2;
                    }
                    else
                    {
                        ms.WriteByte((byte)c);
                    }
                }
                bytes = ms.ToArray();
            }
            return encoding.GetString(bytes);
        }

        /// <summary>True when find occurs in s, ignoring case.</summary>
        public static bool StringFindEx(string s, string find)
        {
            return s.IndexOf(find, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>Replaces every occurrence of find in s with repl, ignoring case.</summary>
        public static string StringReplaceEx(string s, string find, string repl)
        {
            StringBuilder sb = new StringBuilder(s.Length);
            int start = 0;
            int hit;
            while ((hit = s.IndexOf(find, start, StringComparison.OrdinalIgnoreCase)) >= 0)
            {
                sb.Append(s, start, hit - start).Append(repl);
                start = hit + find.Length;
            }
            sb.Append(s, start, s.Length - start);
            return sb.ToString();
        }

        /// <summary>Appends a time-stamped line to the file the LogFile setting names (nothing when it names none).</summary>
        public static void WriteToLog(string message)
        {
            string logFile = AppSettings.GetSetting("LogFile");
            if (logFile.Length == 0)
            {
                return;
            }
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " " + message + Environment.NewLine;
            lock (LogLock)
            {
                File.AppendAllText(logFile, line);
            }
        }
    }
}
