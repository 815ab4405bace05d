using System;
using System.Net.Sockets;

namespace BlobStorage {
    internal sealed class HeaderParser {
        private static bool IsWhitespace(char c) {
            return c == ' ' || c == '\t';
        } // IsWhitespace()
        
        private string text = "";
        
        private ObjectList2 headers = new ObjectList2();
        
        internal HeaderParser() {}
        
        // Returns the header field name from the specified header line
        internal static string GetHeaderName(string line) {
            // A line starting with a space or tab is a folded continuation and has no name of its
            // own, so it yields "". With no colon, the whole line is the name: "Host: a" gives
            // "Host", "Host" gives "Host".
            if (line == null || line.Length==0 || IsWhitespace(line[0]))// Invalid header
                return ""; // error condition

            int colon = line.IndexOf(':');
            if (colon == -1) colon = line.Length;
            return ByteSlicer.Substring(line, 0, colon); // return header field name
        } //GetHeaderName()

        // Returns the header field value from the specified header line. Does not
        // handle the case of multiple lines with the same field name.
        internal static string GetHeaderValue(string line) {
            if (line == null || line.Length==0 || IsWhitespace(line[0]))// Invalid header
                return ByteSlicer.SubstringFrom(line, 0); // return entire header

            // must handle the case where the field contains ": ", eg
            // WWW-Authenticate: Basic realm="Windows 2000: company.example"
            int colon = line.IndexOf(": ", System.StringComparison.Ordinal); // search for first occurrence of ": "
            if (colon != -1)
                return ByteSlicer.SubstringFrom(line, colon+2); // grab the string following ": "
            // if above fails, try the more naive search for a colon
            colon = line.IndexOf(':'); // search for first colon
            // A line with no colon at all has no value.
            if (colon == -1) return ""; // error condition

            return ByteSlicer.SubstringFrom(line, colon+1); // return header field value
        } //GetHeaderValue()

        // Uses the specified list to build a list of headers. Properly
        // concatenates multi-line header values as well, but does not try to
        // concatenate header fields with the same name into the same
        // entry.
        public static void ParseHeaders(ObjectList2 list, string text) {
            ParseHeadersInto(list, text, (string[])null);
        }// ParseHeaders()
        
        public static void ParseHeadersInto(ObjectList2 list, string text, string[] errors) {
            // The list is cleared first, so null or empty text leaves it empty.
            list.Clear();
            if(text == null || text.Length==0) return;
            int pos = 0;
            while (pos < text.Length ) {
                string line = "";
                // build up a single string out of multiple lines
                for (; pos < text.Length; line = line + "\r\n") {
                    int eol = text.IndexOf("\r\n", pos, StringComparison.Ordinal);
                    if (eol == -1) {
                        int start = pos;
                        pos = text.Length; // kill loop
                        line = line + ByteSlicer.SubstringFrom(text, start); // add rest of string to line
                        break;
                    } // if-then
                    line = line + ByteSlicer.Substring(text, pos, eol); // add string to line
                    pos = eol + 2; // move pos past new line
                    if (pos == text.Length || !IsWhitespace(text[pos])) { // this line is not continued on next
                        break;
                    } // if-then
                } // for-loop
                // An empty line between CRLFs produces no entry.
                if(line.Length==0) continue;
                int index = 0;
                bool inQuotes = false;
                // A colon inside double quotes is part of the name, not the separator.
                for (; index < line.Length; index++) {
                    char ch = line[index];
                    if (ch == '"')
                        inQuotes = !inQuotes;
                    if (ch == ':' && !inQuotes)
                        break;
                }
                if(index >= line.Length) {
                    // Only errors[0] is written, so a non-null array needs at least one slot and a
                    // later bad line replaces an earlier message. The bad line itself is dropped.
                    if(errors != null) errors[0] = "Invalid header line '" + line + "'.";
                    continue;
                }
                // index++ steps past the colon.
                string name = ByteSlicer.Substring(line, 0, index++);
                name = name.Trim();
                // and skip the spaces before the header value
                while (index < line.Length && IsWhitespace(line[index]))
                    index++;
                string value = ByteSlicer.SubstringFrom(line, index);
                value = value.Trim();
                // A name that is empty after trimming, as in " : x", is treated as more value for
                // the previous entry.
                if (name.Length == 0) {
                    ((HeaderEntry)ListUtil.Last(list)).AppendValue(value);
                } else {
                    
                    list.Add(new HeaderEntry(name, value));
                }
            } // while-loop
        } //ParseHeadersInto()

        // Returns an "unparsed" form of the headers for writing to the remote host.
        public static string Serialize(ObjectList2 list) {
            // unparse the headers into a string
            string result = "";
            for(int i = 0; i<list.Count; i++) {
                HeaderEntry header = (HeaderEntry) list[i];
                // An entry with no name is written as " value\r\n", which reads back as a folded
                // continuation. Each named entry becomes "Name: value\r\n", and no closing blank
                // line is added.
                if (header.GetName().Length > 0)
                    result = result + header.GetName() + ":";
                result = result + ' ' + header.GetValue() + "\r\n";
            }  
            return result;
        }//Serialize()

        // Returns true if the specified header field is present.
        public static bool ContainsHeader(ObjectList2 list, string name) {
            // Unlike FindHeader, a null list is not accepted here.
            for(int i = 0; i<list.Count; i++) {
                HeaderEntry header = (HeaderEntry) list[i];
                if (header.HasName(name)) {
                    return true; // header field found
                }
            }
            return false;
        }//ContainsHeader()
        
        // Returns the specified header field or null if there is
        // no such field.
        public static HeaderEntry FindHeader(ObjectList2 list, string name) {
            if (list == null)
                return null; // no headers at all, return null
            // Returns the first entry that matches, so later duplicates are never returned.
            for(int i = 0; i<list.Count; i++) {
                HeaderEntry header = (HeaderEntry) list[i];
                if (header.HasName(name)) {
                    return header; // header field found
                }
            }
            return null; // header field not found, return null
        }// FindHeader()

        // Returns the input string with all the header continuation lines joined
        // together. This method is useful after reading the first header line,
        // which could have multiple continuation lines.
        public static string UnfoldLines(string text) {
            // The CRLF before a line that starts with a space or tab is removed, and that
            // whitespace is kept. "a\r\n b\r\nc" becomes "a b\r\nc". A CRLF at the very end is
            // dropped.
            string result = "";
            int pos = 0;
            while (pos < text.Length) {
                int eol = text.IndexOf("\r\n", pos, StringComparison.Ordinal);
                if (eol < 0) {
                    result = result + ByteSlicer.SubstringFrom(text, pos);
                    pos = text.Length;
                }
                else {
                    result = result + ByteSlicer.Substring(text, pos, eol);
                    pos = eol + 2;
                    if (pos < text.Length && !IsWhitespace(text[pos]))
                        // at end of initial line, no more continued lines
                        result = result + "\r\n";
                } // if-else
            } // while-loop
            return result;
        }//UnfoldLines()
    }
}
