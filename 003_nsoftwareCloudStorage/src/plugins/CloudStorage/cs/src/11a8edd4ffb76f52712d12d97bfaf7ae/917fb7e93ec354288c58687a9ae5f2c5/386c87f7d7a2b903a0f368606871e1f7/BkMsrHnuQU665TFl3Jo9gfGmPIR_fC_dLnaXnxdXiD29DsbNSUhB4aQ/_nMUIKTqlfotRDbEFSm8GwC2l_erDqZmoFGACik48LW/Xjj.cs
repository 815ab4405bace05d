/*
 * Holds an indexed list of header name/value pairs. Built with isDynamic false, it is preloaded
 * with a fixed table; otherwise it starts empty and grows through H(). Lookups scan from index 0,
 * so the first match wins and the returned index is the list position. H() appends an entry,
 * adding to the running size pod and to the insert count, and nothing here removes or evicts
 * entries. trackedCount is a plain counter read through i() and set through e().
 */
using System;

namespace cs220J {
    internal sealed class Xjj {
        private bool dynamicTable;
        private YtB entries = new YtB();
        public long E = 0;
        private long insertCount = 0;
        private long trackedCount = 0;

        /// <summary>
        /// Running size: each insert adds the name length plus the value length plus 32, counted in
        /// chars, so ("a", "bc") adds 35.
        /// </summary>
        public long pod = 0;
        public long d = 0;

        public Xjj(bool isDynamic) {
            dynamicTable = isDynamic;
            if (!dynamicTable) {
                LoadStaticTable();
            }
        }
        public long i() {
            return trackedCount;
        }
        public void e(long value) {
            trackedCount = value;
        }
        public long W() {
            return insertCount;
        }
        /// <summary>
        /// Exact match compares the name through XOV.oN and the value through Equals. On the fixed
        /// table, (":method", "GET") gives 17, (":status", "204") gives 64, and any pair not listed
        /// gives -1.
        /// </summary>
        public int p(string name, string value) {
            int index = 0;
            for (; index < entries.Count; index++) {
                XjY entry = (XjY)entries[index];
                if (XOV.oN(entry.c(), name) && entry.W().Equals(value)) {
                    return index;
                }
            }
            return -1;
        }
        /// <summary>
        /// A name-only match returns the first entry with that name, so ":method" gives 15 and
        /// ":status" gives 24 even though later entries share those names.
        /// </summary>
        public int r(string name) {
            int index = 0;
            for (; index < entries.Count; index++) {
                XjY entry = (XjY)entries[index];
                if (XOV.oN(entry.c(), name)) {
                    return index;
                }
            }
            return -1;
        }
        public XjY n(int index) {
            return (XjY)entries[index];
        }
        public bool i(string name, string value) {
            return false;
        }
        /// <summary>
        /// The index is the list position, so on a preloaded table the first insert gets 99.
        /// </summary>
        public int H(string name, string value) {
            entries.Add(new XjY(name, value));
            pod += name.Length + value.Length + 32;
            insertCount++;
            return entries.Count - 1;
        }
        private void LoadStaticTable() {
            // Replaces the list so that the table holds exactly these entries in this order. p, r
            // and n use these positions, so inserting, removing or reordering a line shifts every
            // index after it.
            entries = new YtB();

            // static table (99 entries)
            // https://tools.ietf.org/html/draft-ietf-quic-qpack-05#appendix-A
            entries.Add(new XjY(":authority", ""));
            entries.Add(new XjY(":path", "/"));
            entries.Add(new XjY("age", "0"));
            entries.Add(new XjY("content-disposition", ""));
            entries.Add(new XjY("content-length", "0"));
            entries.Add(new XjY("cookie", ""));
            entries.Add(new XjY("date", ""));
            entries.Add(new XjY("etag", ""));
            entries.Add(new XjY("if-modified-since", ""));
            entries.Add(new XjY("if-none-match", ""));
            entries.Add(new XjY("last-modified", ""));
            entries.Add(new XjY("link", ""));
            entries.Add(new XjY("location", ""));
            entries.Add(new XjY("referer", ""));
            entries.Add(new XjY("set-cookie", ""));
            // The :method values occupy positions 15 to 21.
            entries.Add(new XjY(":method", "CONNECT"));
            entries.Add(new XjY(":method", "DELETE"));
            entries.Add(new XjY(":method", "GET"));
            entries.Add(new XjY(":method", "HEAD"));
            entries.Add(new XjY(":method", "OPTIONS"));
            entries.Add(new XjY(":method", "POST"));
            entries.Add(new XjY(":method", "PUT"));
            // :scheme http and https are at positions 22 and 23.
            entries.Add(new XjY(":scheme", "http"));
            entries.Add(new XjY(":scheme", "https"));
            // The first :status block covers positions 24 to 28, and r(":status") stops here at
            // the 103 entry.
            entries.Add(new XjY(":status", "103"));
            entries.Add(new XjY(":status", "200"));
            entries.Add(new XjY(":status", "304"));
            entries.Add(new XjY(":status", "404"));
            entries.Add(new XjY(":status", "503"));
            // Positions 29 to 62 pair common names with fixed values.
            entries.Add(new XjY("accept", "*/*"));
            entries.Add(new XjY("accept", "application/dns-message"));
            entries.Add(new XjY("accept-encoding", "gzip, deflate, br"));
            entries.Add(new XjY("accept-ranges", "bytes"));
            entries.Add(new XjY("access-control-allow-headers", "cache-control"));
            entries.Add(new XjY("access-control-allow-headers", "content-type"));
            entries.Add(new XjY("access-control-allow-origin", "*"));
            entries.Add(new XjY("cache-control", "max-age=0"));
            entries.Add(new XjY("cache-control", "max-age=2592000"));
            entries.Add(new XjY("cache-control", "max-age=604800"));
            entries.Add(new XjY("cache-control", "no-cache"));
            entries.Add(new XjY("cache-control", "no-store"));
            entries.Add(new XjY("cache-control", "public, max-age=31536000"));
            entries.Add(new XjY("content-encoding", "br"));
            entries.Add(new XjY("content-encoding", "gzip"));
            entries.Add(new XjY("content-type", "application/dns-message"));
            entries.Add(new XjY("content-type", "application/javascript"));
            entries.Add(new XjY("content-type", "application/json"));
            entries.Add(new XjY("content-type", "application/x-www-form-urlencoded"));
            entries.Add(new XjY("content-type", "image/gif"));
            entries.Add(new XjY("content-type", "image/jpeg"));
            entries.Add(new XjY("content-type", "image/png"));
            entries.Add(new XjY("content-type", "text/css"));
            entries.Add(new XjY("content-type", "text/html;charset=utf-8"));
            entries.Add(new XjY("content-type", "text/plain"));
            entries.Add(new XjY("content-type", "text/plain;charset=utf-8"));
            entries.Add(new XjY("range", "bytes=0-"));
            entries.Add(new XjY("strict-transport-security", "max-age=31536000"));
            entries.Add(new XjY("strict-transport-security", "max-age=31536000;includesubdomains"));
            entries.Add(new XjY("strict-transport-security", "max-age=31536000;includesubdomains;preload"));
            entries.Add(new XjY("vary", "accept-encoding"));
            entries.Add(new XjY("vary", "origin"));
            entries.Add(new XjY("x-content-type-options", "nosniff"));
            entries.Add(new XjY("x-xss-protection", "1; mode-block"));
            // The second :status block covers positions 63 to 71, reachable only through p with
            // the matching value.
            entries.Add(new XjY(":status", "100"));
            entries.Add(new XjY(":status", "204"));
            entries.Add(new XjY(":status", "206"));
            entries.Add(new XjY(":status", "302"));
            entries.Add(new XjY(":status", "400"));
            entries.Add(new XjY(":status", "403"));
            entries.Add(new XjY(":status", "421"));
            entries.Add(new XjY(":status", "425"));
            entries.Add(new XjY(":status", "500"));
            // Positions 72 to 98; an entry with an empty value matches p only when the caller also
            // passes an empty value.
            entries.Add(new XjY("accept-language", ""));
            entries.Add(new XjY("access-control-allow-credentials", "FALSE"));
            entries.Add(new XjY("access-control-allow-credentials", "TRUE"));
            entries.Add(new XjY("access-control-allow-headers", "*"));
            entries.Add(new XjY("access-control-allow-methods", "get"));
            entries.Add(new XjY("access-control-allow-methods", "get, post, options"));
            entries.Add(new XjY("access-control-allow-methods", "options"));
            entries.Add(new XjY("access-control-expose-headers", "content-length"));
            entries.Add(new XjY("access-control-request-headers", "content-type"));
            entries.Add(new XjY("access-control-request-method", "get"));
            entries.Add(new XjY("access-control-request-method", "post"));
            entries.Add(new XjY("alt-svc", "clear"));
            entries.Add(new XjY("authorization", ""));
            entries.Add(new XjY("content-security-policy", "script-src 'none';object-src 'none';base-uri 'none'"));
            entries.Add(new XjY("early-data", "1"));
            entries.Add(new XjY("expect-ct", ""));
            entries.Add(new XjY("forwarded", ""));
            entries.Add(new XjY("if-range", ""));
            entries.Add(new XjY("origin", ""));
            entries.Add(new XjY("purpose", "prefetch"));
            entries.Add(new XjY("server", ""));
            entries.Add(new XjY("timing-allow-origin", "*"));
            entries.Add(new XjY("upgrade-insecure-requests", "1"));
            entries.Add(new XjY("user-agent", ""));
            entries.Add(new XjY("x-forwarded-for", ""));
            // The last two positions are 97 and 98.
            entries.Add(new XjY("x-frame-options", "deny"));
            entries.Add(new XjY("x-frame-options", "sameorigin"));
        }
    }
}
