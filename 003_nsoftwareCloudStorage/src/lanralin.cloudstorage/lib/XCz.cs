using cs220J;
using System;

namespace cs220J
{
    /// <summary>
    /// Utility methods for manipulating email messages in RFC 822 format.
    /// </summary>
    internal sealed class XCz
    {
        internal XCz() { }

        private static bool IsWhitespace(char c) { return c == ' ' || c == '\t'; }
    
        private string text = "";
        private YtB headers = new YtB();
        
        /// <summary>
        /// Extracts the name of a header.
        /// </summary>
        /// <param name="s">The input string.</param>
        /// <returns>The name of the header, or an empty string in case of an error.</returns>
        internal static String X(string s)
        {
            // A leading space or tab marks a continuation line, which has no name. Such lines, and
            // null or empty input, give "".
            if (s != null && s.Length != 0 && !IsWhitespace(s[0]))
            {
                int i = s.IndexOf(':');

                // A line with no colon counts as all name, so the end index is the whole length.
                if (i == -1)
                    i = s.Length;

                return XOV.H(s, 0, i);
            }
            else
                return "";
        }

        /// <summary>
        /// Gets the value of a header.
        /// </summary>
        /// <param name="s">The input string.</param>
        /// <returns>The value of the header, or an empty string in case of an error.</returns>
        internal static String d(string s)
        {
            if (s != null && s.Length != 0 && !IsWhitespace(s[0]))
            {
                // ": " is tried first so the single space after the colon is skipped. "a: b"
                // starts the value at 3, while "a:b" falls back to 2.
                int i = s.IndexOf(": ", StringComparison.Ordinal);
                if (i != -1)
                    return XOV.oA(s, i + 2);

                i = s.IndexOf(':');
                return i == -1 ? "" : XOV.oA(s, i + 1);
            }
            else
                return XOV.oA(s, 0);
        }

        /// <summary>
        /// Parses the headers in a given <see cref="String"/>.
        /// </summary>
        /// <param name="s">The <see cref="String"/> to parse.</param>
        /// <param name="oa">The header list to be filled in.</param>
        public static void b(YtB oa, String s) { p(oa, s, null); }

        /// <summary>
        /// Parses the headers in a given <see cref="String"/>.
        /// </summary>
        /// <param name="s">The <see cref="String"/> to parse.</param>
        /// <param name="oa">The header list to be filled in.</param>
        /// <param name="e">On output, error message in case of an error.</param>
        public static void p(YtB oa, String s, String[] e)
        {
            // Cleared even for null or empty input, so oa never keeps entries from an earlier
            // parse.
            oa.Clear();

            // Handle null s.
            if (s == null || s.Length == 0)
                return;

            // Parse headers.
            int pos = 0;

            while (pos < s.Length)
            {
                // Extract a header.
                // Headers can be split into multiple lines, and any line that begins
                // with a space or tab character is considered to be a continuation of the previous line.

                string header = "";

                while (pos < s.Length)
                {
                    int i = s.IndexOf("\r\n", pos, StringComparison.Ordinal);
                    if (i == -1)
                    {
                        int j = pos;
                        pos = s.Length;
                        header += XOV.oA(s, j);
                        break;
                    }

                    header += XOV.H(s, pos, i);
                    pos = i + 2;

                    // Stops at the end of input or at a line that does not start with space or
                    // tab. Otherwise the CRLF is kept, so "A: x\r\n y\r\nB: z" gives the header
                    // "A: x\r\n y".
                    if (pos == s.Length || !IsWhitespace(s[pos]))
                        break;

                    header += "\r\n";
                }

                // Blank lines, such as the empty line in "\r\n\r\n", are skipped.
                if (header.Length == 0)
                    continue;

                // Parse the header.
                int k = 0;
                bool quote = false;

                for (; k < header.Length; k++)
                {
                    char c = header[k];

                    // Colons inside double quotes do not end the name.
                    if (c == '"')
                        quote = !quote;

                    if (c == ':' && !quote)
                        break;
                }

                // A line with no unquoted colon is dropped. When e is non-null it needs at least
                // one element, and it keeps only the last message.
                if (k >= header.Length)
                {
                    if (e != null)
                        e[0] = "Invalid header line '" + header + "'.";
                    continue;
                }

                string hName = XOV.H(header, 0, k++).Trim();
                while (k < header.Length && IsWhitespace(header[k]))
                    k++;
                string hValue = XOV.oA(header, k).Trim();

                // A line starting with ':' has an empty name, and its value is passed to e of the
                // entry from oa.M().
                if (hName.Length == 0)
                    ((XCC)oa.M()).e(hValue);
                else
                    oa.W(new XCC(hName, hValue));
            }
        }

        /// <summary>
        /// Compiles the headers into a <see cref="String"/> containing correctly formatted headers.
        /// </summary>
        /// <returns>The formatted <see cref="String"/>.</returns>
        public static string V(YtB oa)
        {
            string s = "";

            for (int i = 0; i < oa.Count; i++)
            {
                XCC h = (XCC)oa[i];

                // A nameless entry is written as " value", which p reads back as a continuation of
                // the header before it.
                if (h.X().Length > 0)
                    s += h.X() + ":";
                // The name "X" and value "1" give "X: 1\r\n".
                s += " " + h.Y() + "\r\n";
            }

            return s;
        }

        /// <summary>
        /// Determines whether a header exists.
        /// </summary>
        /// <param name="name">Name of the header.</param>
        /// <returns>True if a header with the given name is present in the message.</returns>
        public static bool W(YtB oa, string name)
        {
            for (int i = 0; i < oa.Count; i++)
            {
                XCC h = (XCC)oa[i];

                if (h.b(name))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the first header with the given name.
        /// </summary>
        /// <param name="name">Name of the header.</param>
        /// <returns>The <see cref="XCC"/> that represents the header or null if not found.</returns>
        public static XCC k(YtB oa, string name)
        {
            // Only this lookup accepts a null list.
            if (oa == null)
                return null;

            for (int i = 0; i < oa.Count; i++)
            {
                XCC h = (XCC)oa[i];

                if (h.b(name))
                    return h;
            }

            return null;
        }

        /// <summary>
        /// Unfolds a string by removing every "\r\n" that is followed by a space or tab character.
        /// </summary>
        /// <param name="s">The string to be normalized</param>
        /// <returns>The normalized string</returns>
        public static string p(string s)
        {

            // s must not be null.
            string r = "";
            int pos = 0;
            while (pos < s.Length)
            {
                int i = s.IndexOf("\r\n", pos, StringComparison.Ordinal);

                if (i < 0)
                {
                    r += XOV.oA(s, pos);
                    pos = s.Length;
                }
                else
                {
                    r += XOV.H(s, pos, i);
                    pos = i + 2;
                    // A CRLF before a space or tab is dropped but the whitespace stays, so "a\r\n
                    // b" gives "a b". A CRLF at the very end is dropped too.
                    if (pos < s.Length && !IsWhitespace(s[pos]))
                        r += "\r\n";
                }

            }
            return r;
        }
    }
}
