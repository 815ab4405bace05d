// Stand-in for the Backblaze B2 native API (api.backblazeb2.com, /b2api/v2/...): accounts and application keys,
// buckets, simple and large-file uploads, listings, downloads, hiding, copying and deleting file versions, kept in
// memory. Its master application key is written to DATAFOLDER/master-key.txt ("keyId\nkey") when it starts; every
// token it hands out is its own random value. Written from what BlobStorage.StorageClient sends.
// The engine authorizes at the fixed B2 address, so it reaches this stand-in through its Proxy setting: the
// stand-in also listens on 127.0.0.1 as a forward HTTP proxy (its port in DATAFOLDER/proxy-port.txt) that hands
// every request to this API, whatever host it names; https ones (CONNECT) it ends with TLS under a certificate of
// its own (DATAFOLDER/proxy-cert.pem, made with openssl), which the client accepts in SSLServerAuthentication.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;

namespace CloudApis
{
    public class B2Api : IApiService
    {
        const long PartSize = 5 * 1024 * 1024;

        class Key { public string Id, Secret, Name, BucketId, NamePrefix; public List<string> Caps; public long Expires; }
        class Bucket { public string Id, Name, Type; public Dictionary<string, object> Info; public long Revision; }
        class FileVersion
        {
            public string Id, BucketId, Name, ContentType, Action, Sha1;
            public Dictionary<string, object> Info;
            public byte[] Data;
            public long Uploaded;
            public SortedDictionary<int, Part> Parts;
        }
        class Part { public int Number; public byte[] Data; public string Sha1; public long Uploaded; }
        class Token { public Key Key; public string Kind, Target, Prefix; public long Expires; }

        readonly object sync = new object();
        readonly JavaScriptSerializer json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
        readonly Dictionary<string, Key> keys = new Dictionary<string, Key>();
        readonly List<Bucket> buckets = new List<Bucket>();
        readonly List<FileVersion> files = new List<FileVersion>();
        readonly Dictionary<string, Token> tokens = new Dictionary<string, Token>();
        string baseUrl, accountId;
        X509Certificate2 proxyCertificate;
        long clock;

        public void Start(string baseUrl, string dataFolder)
        {
            this.baseUrl = baseUrl.TrimEnd('/');
            accountId = NewId(12);
            var master = new Key { Id = accountId, Secret = NewId(31), Name = "master",
                Caps = new List<string> { "listKeys", "writeKeys", "deleteKeys", "listBuckets", "writeBuckets", "deleteBuckets",
                    "listFiles", "readFiles", "shareFiles", "writeFiles", "deleteFiles" } };
            keys[master.Id] = master;
            File.WriteAllText(Path.Combine(dataFolder, "master-key.txt"), master.Id + "\n" + master.Secret + "\n");
            proxyCertificate = MakeCertificate(dataFolder);
            var proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            File.WriteAllText(Path.Combine(dataFolder, "proxy-port.txt"), ((IPEndPoint)proxy.LocalEndpoint).Port + "\n");
            new Thread(() => ServeProxy(proxy)) { IsBackground = true }.Start();
        }

        void ServeProxy(TcpListener proxy)
        {
            while (true)
            {
                TcpClient client = proxy.AcceptTcpClient();
                new Thread(() => Forward(client)) { IsBackground = true }.Start();
            }
        }

        // A proxied request: in absolute form (plain HTTP), or a CONNECT tunnel (https, the fixed B2 address) that
        // this proxy ends itself with TLS under its own certificate (DATAFOLDER/proxy-cert.pem, made with openssl
        // when it starts). Either way the request goes on to this API in origin form, and the rest is piped both
        // ways (the engine sends Connection: close).
        void Forward(TcpClient client)
        {
            var target = new Uri(baseUrl);
            try
            {
                using (client)
                using (var server = new TcpClient(target.Host, target.Port))
                {
                    Stream from = client.GetStream(), to = server.GetStream();
                    string[] lines = ReadHead(from);
                    string[] request = lines[0].Split(' ');
                    Uri absolute;
                    if (request.Length == 3 && request[0] == "CONNECT")
                    {
                        byte[] established = Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n");
                        from.Write(established, 0, established.Length);
                        var tls = new SslStream(from, false);
                        tls.AuthenticateAsServer(proxyCertificate, false, SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls, false);
                        from = tls;
                        lines = ReadHead(from);
                        request = lines[0].Split(' ');
                    }
                    else if (request.Length == 3 && Uri.TryCreate(request[1], UriKind.Absolute, out absolute))
                    {
                        request[1] = absolute.PathAndQuery;
                    }
                    else
                    {
                        byte[] refused = Encoding.ASCII.GetBytes("HTTP/1.1 400 Bad Request\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                        from.Write(refused, 0, refused.Length);
                        return;
                    }
                    lines[0] = string.Join(" ", request);
                    for (int i = 1; i < lines.Length; i++)
                        if (lines[i].StartsWith("Host:", StringComparison.OrdinalIgnoreCase)) lines[i] = "Host: " + target.Authority;
                    byte[] rewritten = Encoding.ASCII.GetBytes(string.Join("\r\n", lines));
                    to.Write(rewritten, 0, rewritten.Length);
                    Stream source = from;
                    new Thread(() => { try { source.CopyTo(to); } catch (Exception) { } }) { IsBackground = true }.Start();
                    to.CopyTo(from);
                    from.Close();
                }
            }
            catch (Exception) { }
        }

        static string[] ReadHead(Stream stream)
        {
            var head = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0)
            {
                head.Append((char)b);
                if (head.Length >= 4 && head.ToString(head.Length - 4, 4) == "\r\n\r\n") break;
            }
            return head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.None);
        }

        static X509Certificate2 MakeCertificate(string folder)
        {
            string key = Path.Combine(folder, "proxy-key.pem"), cert = Path.Combine(folder, "proxy-cert.pem"), pfx = Path.Combine(folder, "proxy.pfx");
            Run("req -x509 -newkey rsa:2048 -nodes -days 30 -subj /CN=api.backblazeb2.com -keyout \"" + key + "\" -out \"" + cert + "\"");
            Run("pkcs12 -export -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1 -passout pass:b2 -inkey \"" + key + "\" -in \"" + cert + "\" -out \"" + pfx + "\"");
            return new X509Certificate2(pfx, "b2", X509KeyStorageFlags.Exportable);
        }

        static void Run(string arguments)
        {
            var start = new System.Diagnostics.ProcessStartInfo("openssl", arguments) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true };
            using (var process = System.Diagnostics.Process.Start(start))
            {
                string errors = process.StandardError.ReadToEnd();
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0) throw new InvalidOperationException("openssl " + arguments + ": " + errors);
            }
        }

        static string NewId(int length)
        {
            var bytes = new byte[length];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(bytes);
            var sb = new StringBuilder();
            foreach (byte b in bytes) sb.Append("0123456789abcdef"[b % 16]);
            return sb.ToString();
        }

        long Now()
        {
            long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
            clock = Math.Max(clock + 1, now);
            return clock;
        }

        class B2Error : Exception
        {
            public int Status; public string Code;
            public B2Error(int status, string code, string message) : base(message) { Status = status; Code = code; }
        }

        public void Handle(HttpListenerContext context)
        {
            var req = context.Request;
            var res = context.Response;
            try
            {
                string path = req.RawUrl;
                int q = path.IndexOf('?');
                NameValueCollection query = HttpUtility.ParseQueryString(q < 0 ? "" : path.Substring(q + 1));
                if (q >= 0) path = path.Substring(0, q);
                byte[] body;
                using (var ms = new MemoryStream()) { req.InputStream.CopyTo(ms); body = ms.ToArray(); }
                lock (sync)
                {
                    if (path.StartsWith("/file/")) { DownloadByName(req, res, path.Substring(6)); return; }
                    if (path.StartsWith("/upload/")) { Upload(req, res, path.Substring(8), body); return; }
                    if (!path.StartsWith("/b2api/v2/")) throw new B2Error(404, "not_found", "Unknown path " + path);
                    string op = path.Substring(10);
                    var p = new Dictionary<string, object>();
                    foreach (string k in query.AllKeys) if (k != null) p[k] = query[k];
                    if (req.HttpMethod == "POST" && body.Length > 0 && (req.ContentType ?? "").IndexOf("octet", StringComparison.Ordinal) < 0)
                    {
                        var parsed = json.DeserializeObject(Encoding.UTF8.GetString(body)) as Dictionary<string, object>;
                        if (parsed == null) throw new B2Error(400, "bad_json", "The request body is not a JSON object.");
                        foreach (var kv in parsed) p[kv.Key] = kv.Value;
                    }
                    if (op == "b2_authorize_account") { Reply(res, Authorize(req)); return; }
                    Token token = CheckToken(req, "account", null);
                    if (op == "b2_download_file_by_id")
                    {
                        FileVersion f = FindFile(Str(p, "fileId", true));
                        Need(token, "readFiles", f.BucketId, f.Name);
                        SendFile(req, res, f);
                        return;
                    }
                    Reply(res, Api(op, p, token));
                }
            }
            catch (B2Error e)
            {
                ReplyError(res, e.Status, e.Code, e.Message);
            }
            catch (Exception e)
            {
                ReplyError(res, 500, "internal_error", e.Message);
            }
        }

        void Reply(HttpListenerResponse res, object value)
        {
            byte[] data = Encoding.UTF8.GetBytes(json.Serialize(value));
            res.StatusCode = 200;
            res.ContentType = "application/json";
            res.ContentLength64 = data.Length;
            res.OutputStream.Write(data, 0, data.Length);
            res.Close();
        }

        void ReplyError(HttpListenerResponse res, int status, string code, string message)
        {
            try
            {
                byte[] data = Encoding.UTF8.GetBytes(json.Serialize(new Dictionary<string, object> { { "status", status }, { "code", code }, { "message", message } }));
                res.StatusCode = status;
                res.ContentType = "application/json";
                res.ContentLength64 = data.Length;
                res.OutputStream.Write(data, 0, data.Length);
                res.Close();
            }
            catch { }
        }

        static string Str(Dictionary<string, object> p, string name, bool required)
        {
            object v;
            if (p.TryGetValue(name, out v) && v != null && v.ToString().Length > 0) return v.ToString();
            if (required) throw new B2Error(400, "bad_request", "required field " + name + " is missing");
            return null;
        }

        static int Int(Dictionary<string, object> p, string name, int dflt)
        {
            string s = Str(p, name, false);
            int v;
            if (s == null) return dflt;
            if (!int.TryParse(s, out v)) throw new B2Error(400, "bad_request", name + " is not a number");
            return v;
        }

        object Authorize(HttpListenerRequest req)
        {
            string auth = req.Headers["Authorization"] ?? "";
            if (!auth.StartsWith("Basic ")) throw new B2Error(401, "bad_auth_token", "Basic authorization is required.");
            string pair;
            try { pair = Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6).Trim())); }
            catch (FormatException) { throw new B2Error(401, "bad_auth_token", "The authorization header is not Base64."); }
            int colon = pair.IndexOf(':');
            Key key;
            if (colon < 0 || !keys.TryGetValue(pair.Substring(0, colon), out key) || key.Secret != pair.Substring(colon + 1)
                || (key.Expires > 0 && key.Expires < Now()))
                throw new B2Error(401, "unauthorized", "The application key id or key is not valid.");
            string token = "4_" + NewId(40);
            tokens[token] = new Token { Key = key, Kind = "account" };
            Bucket allowed = key.BucketId == null ? null : buckets.FirstOrDefault(b => b.Id == key.BucketId);
            return new Dictionary<string, object> {
                { "accountId", accountId },
                { "authorizationToken", token },
                { "apiUrl", baseUrl },
                { "downloadUrl", baseUrl },
                { "recommendedPartSize", PartSize },
                { "absoluteMinimumPartSize", PartSize },
                { "allowed", new Dictionary<string, object> {
                    { "capabilities", key.Caps },
                    { "bucketId", key.BucketId },
                    { "bucketName", allowed == null ? null : allowed.Name },
                    { "namePrefix", key.NamePrefix } } } };
        }

        Token CheckToken(HttpListenerRequest req, string kind, string target)
        {
            string value = req.Headers["Authorization"] ?? "";
            Token token;
            if (value.Length == 0 || !tokens.TryGetValue(value, out token) || token.Kind != kind || (target != null && token.Target != target))
                throw new B2Error(401, "bad_auth_token", "Invalid authorization token.");
            if (token.Expires > 0 && token.Expires < Now()) throw new B2Error(401, "expired_auth_token", "Authorization token has expired.");
            return token;
        }

        static void Need(Token token, string capability, string bucketId, string fileName)
        {
            Key key = token.Key;
            if (!key.Caps.Contains(capability)) throw new B2Error(401, "unauthorized", "The key lacks the " + capability + " capability.");
            if (key.BucketId != null && bucketId != null && key.BucketId != bucketId)
                throw new B2Error(401, "unauthorized", "The key is restricted to another bucket.");
            if (key.NamePrefix != null && fileName != null && !fileName.StartsWith(key.NamePrefix))
                throw new B2Error(401, "unauthorized", "The key is restricted to names starting with " + key.NamePrefix + ".");
        }

        Bucket FindBucket(string id)
        {
            Bucket b = buckets.FirstOrDefault(x => x.Id == id);
            if (b == null) throw new B2Error(400, "bad_request", "Invalid bucketId: " + id);
            return b;
        }

        FileVersion FindFile(string id)
        {
            FileVersion f = files.FirstOrDefault(x => x.Id == id);
            if (f == null) throw new B2Error(404, "not_found", "File not present: " + id);
            return f;
        }

        static Dictionary<string, object> Info(object value)
        {
            var d = value as Dictionary<string, object>;
            return d == null ? new Dictionary<string, object>() : new Dictionary<string, object>(d);
        }

        object BucketJson(Bucket b)
        {
            return new Dictionary<string, object> { { "accountId", accountId }, { "bucketId", b.Id }, { "bucketName", b.Name },
                { "bucketType", b.Type }, { "bucketInfo", b.Info }, { "revision", b.Revision } };
        }

        object FileJson(FileVersion f)
        {
            long length = f.Data != null ? f.Data.Length : 0;
            return new Dictionary<string, object> { { "accountId", accountId }, { "action", f.Action }, { "bucketId", f.BucketId },
                { "contentLength", length }, { "contentSha1", f.Sha1 ?? "none" }, { "contentMd5", null }, { "contentType", f.ContentType },
                { "fileId", f.Id }, { "fileInfo", f.Info }, { "fileName", f.Name }, { "uploadTimestamp", f.Uploaded } };
        }

        static object PartJson(FileVersion f, Part part)
        {
            return new Dictionary<string, object> { { "fileId", f.Id }, { "partNumber", part.Number }, { "contentLength", (long)part.Data.Length },
                { "contentSha1", part.Sha1 }, { "contentMd5", null }, { "uploadTimestamp", part.Uploaded } };
        }

        static string Sha1(byte[] data)
        {
            using (var sha = SHA1.Create()) return string.Concat(sha.ComputeHash(data).Select(b => b.ToString("x2")));
        }

        string NewFileId()
        {
            return "4_z" + NewId(24) + "_f" + NewId(12);
        }

        string CheckBucketName(string name)
        {
            if (name.Length < 6 || name.Length > 50 || name.Any(c => !(char.IsLetterOrDigit(c) || c == '-')) || name.StartsWith("b2-"))
                throw new B2Error(400, "bad_request", "Invalid bucketName: " + name);
            if (buckets.Any(b => b.Name == name)) throw new B2Error(400, "duplicate_bucket_name", "Bucket name is already in use.");
            return name;
        }

        static byte[] Slice(byte[] data, string range)
        {
            if (range == null) return data;
            string r = range.StartsWith("bytes=") ? range.Substring(6) : range;
            int dash = r.IndexOf('-');
            long start, end;
            if (dash <= 0 || !long.TryParse(r.Substring(0, dash), out start)) throw new B2Error(400, "bad_request", "Invalid range " + range);
            if (dash == r.Length - 1) end = data.Length - 1;
            else if (!long.TryParse(r.Substring(dash + 1), out end)) throw new B2Error(400, "bad_request", "Invalid range " + range);
            end = Math.Min(end, data.Length - 1);
            if (start > end) throw new B2Error(416, "range_not_satisfiable", "Invalid range " + range);
            var slice = new byte[end - start + 1];
            Array.Copy(data, start, slice, 0, slice.Length);
            return slice;
        }

        IEnumerable<FileVersion> Listing(string bucketId, string prefix, bool versions, bool unfinished)
        {
            var list = files.Where(f => f.BucketId == bucketId && (prefix == null || f.Name.StartsWith(prefix, StringComparison.Ordinal))
                && (unfinished ? f.Action == "start" : f.Action != "start"))
                .OrderBy(f => f.Name, StringComparer.Ordinal).ThenByDescending(f => f.Uploaded).ToList();
            if (!versions && !unfinished)
            {
                // the newest version of each name, unless that is a hide marker
                list = list.GroupBy(f => f.Name).Select(g => g.First()).Where(f => f.Action != "hide").ToList();
            }
            return list;
        }

        object ListFiles(Dictionary<string, object> p, Token token, bool versions, bool unfinished)
        {
            Bucket bucket = FindBucket(Str(p, "bucketId", true));
            string prefix = Str(p, unfinished ? "namePrefix" : "prefix", false);
            Need(token, "listFiles", bucket.Id, prefix ?? token.Key.NamePrefix);
            string delimiter = Str(p, "delimiter", false);
            int max = Int(p, "maxFileCount", 100);
            if (max < 1 || max > 10000) throw new B2Error(400, "bad_request", "maxFileCount out of range");
            string startName = Str(p, "startFileName", false);
            string startId = Str(p, unfinished ? "startFileId" : "startFileId", false);
            var result = new List<object>();
            var folders = new HashSet<string>();
            string nextName = null, nextId = null;
            bool started = startName == null && startId == null;
            foreach (FileVersion f in Listing(bucket.Id, prefix, versions, unfinished))
            {
                if (!started)
                {
                    if (unfinished) started = f.Id == startId;
                    else if (versions && startId != null) started = string.CompareOrdinal(f.Name, startName) > 0 || (f.Name == startName && f.Id == startId);
                    else started = string.CompareOrdinal(f.Name, startName) >= 0;
                    if (!started) continue;
                }
                string name = f.Name;
                if (delimiter != null)
                {
                    int at = name.IndexOf(delimiter, (prefix ?? "").Length, StringComparison.Ordinal);
                    if (at >= 0)
                    {
                        string folder = name.Substring(0, at + delimiter.Length);
                        if (!folders.Add(folder)) continue;
                        if (result.Count == max) { nextName = folder; break; }
                        result.Add(new Dictionary<string, object> { { "action", "folder" }, { "fileId", null }, { "fileName", folder },
                            { "bucketId", bucket.Id }, { "contentLength", 0 }, { "contentSha1", null }, { "contentType", null },
                            { "fileInfo", new Dictionary<string, object>() }, { "uploadTimestamp", 0 } });
                        continue;
                    }
                }
                if (result.Count == max) { nextName = f.Name; nextId = f.Id; break; }
                result.Add(FileJson(f));
            }
            var answer = new Dictionary<string, object> { { "files", result } };
            if (unfinished) answer["nextFileId"] = nextId;
            else
            {
                answer["nextFileName"] = nextName;
                if (versions) answer["nextFileId"] = nextId;
            }
            return answer;
        }

        object Api(string op, Dictionary<string, object> p, Token token)
        {
            switch (op)
            {
                case "b2_create_bucket":
                {
                    Need(token, "writeBuckets", null, null);
                    if (Str(p, "accountId", true) != accountId) throw new B2Error(401, "unauthorized", "accountId does not match.");
                    string type = Str(p, "bucketType", true);
                    if (type != "allPrivate" && type != "allPublic") throw new B2Error(400, "bad_request", "Invalid bucketType: " + type);
                    var b = new Bucket { Id = NewId(24), Name = CheckBucketName(Str(p, "bucketName", true)), Type = type,
                        Info = Info(p.ContainsKey("bucketInfo") ? p["bucketInfo"] : null), Revision = 1 };
                    buckets.Add(b);
                    return BucketJson(b);
                }
                case "b2_list_buckets":
                {
                    Need(token, "listBuckets", Str(p, "bucketId", false), null);
                    string id = Str(p, "bucketId", false), name = Str(p, "bucketName", false);
                    return new Dictionary<string, object> { { "buckets", buckets.Where(b => (id == null || b.Id == id) && (name == null || b.Name == name)
                        && (token.Key.BucketId == null || token.Key.BucketId == b.Id)).Select(BucketJson).ToList() } };
                }
                case "b2_update_bucket":
                {
                    Bucket b = FindBucket(Str(p, "bucketId", true));
                    Need(token, "writeBuckets", b.Id, null);
                    string rev = Str(p, "ifRevisionIs", false);
                    if (rev != null && rev != b.Revision.ToString()) throw new B2Error(409, "conflict", "The bucket's revision has changed.");
                    string type = Str(p, "bucketType", false);
                    if (type != null) b.Type = type;
                    if (p.ContainsKey("bucketInfo")) b.Info = Info(p["bucketInfo"]);
                    b.Revision++;
                    return BucketJson(b);
                }
                case "b2_delete_bucket":
                {
                    Bucket b = FindBucket(Str(p, "bucketId", true));
                    Need(token, "deleteBuckets", b.Id, null);
                    if (files.Any(f => f.BucketId == b.Id)) throw new B2Error(400, "cannot_delete_non_empty_bucket", "Cannot delete non-empty bucket");
                    buckets.Remove(b);
                    return BucketJson(b);
                }
                case "b2_get_upload_url":
                {
                    Bucket b = FindBucket(Str(p, "bucketId", true));
                    Need(token, "writeFiles", b.Id, null);
                    string t = "upload_" + NewId(32);
                    tokens[t] = new Token { Key = token.Key, Kind = "upload", Target = b.Id };
                    return new Dictionary<string, object> { { "bucketId", b.Id }, { "uploadUrl", baseUrl + "/upload/file/" + b.Id }, { "authorizationToken", t } };
                }
                case "b2_start_large_file":
                {
                    Bucket b = FindBucket(Str(p, "bucketId", true));
                    string name = Str(p, "fileName", true);
                    Need(token, "writeFiles", b.Id, name);
                    var f = new FileVersion { Id = NewFileId(), BucketId = b.Id, Name = name, Action = "start",
                        ContentType = Str(p, "contentType", true), Info = Info(p.ContainsKey("fileInfo") ? p["fileInfo"] : null),
                        Uploaded = Now(), Parts = new SortedDictionary<int, Part>() };
                    files.Add(f);
                    return FileJson(f);
                }
                case "b2_get_upload_part_url":
                {
                    FileVersion f = FindFile(Str(p, "fileId", true));
                    if (f.Action != "start") throw new B2Error(400, "bad_request", "The file is not an unfinished large file.");
                    Need(token, "writeFiles", f.BucketId, f.Name);
                    string t = "part_" + NewId(32);
                    tokens[t] = new Token { Key = token.Key, Kind = "upload", Target = f.Id };
                    return new Dictionary<string, object> { { "fileId", f.Id }, { "uploadUrl", baseUrl + "/upload/part/" + f.Id }, { "authorizationToken", t } };
                }
                case "b2_list_parts":
                {
                    FileVersion f = FindFile(Str(p, "fileId", true));
                    if (f.Parts == null) throw new B2Error(400, "bad_request", "The file is not a large file.");
                    Need(token, "writeFiles", f.BucketId, f.Name);
                    int start = Int(p, "startPartNumber", 1), max = Int(p, "maxPartCount", 100);
                    var list = f.Parts.Values.Where(x => x.Number >= start).ToList();
                    object next = list.Count > max ? (object)list[max].Number : null;
                    return new Dictionary<string, object> { { "parts", list.Take(max).Select(x => PartJson(f, x)).ToList() }, { "nextPartNumber", next } };
                }
                case "b2_finish_large_file":
                {
                    FileVersion f = FindFile(Str(p, "fileId", true));
                    if (f.Action != "start") throw new B2Error(400, "bad_request", "The file is not an unfinished large file.");
                    Need(token, "writeFiles", f.BucketId, f.Name);
                    var shas = (p.ContainsKey("partSha1Array") ? p["partSha1Array"] as object[] : null) ?? new object[0];
                    if (shas.Length != f.Parts.Count || shas.Length < 1) throw new B2Error(400, "bad_request", "partSha1Array does not match the parts uploaded.");
                    int n = 1;
                    foreach (Part part in f.Parts.Values)
                    {
                        if (part.Number != n || part.Sha1 != (string)shas[n - 1]) throw new B2Error(400, "bad_request", "Part " + n + " is missing or its SHA1 differs.");
                        if (n < shas.Length && part.Data.Length < PartSize) throw new B2Error(400, "bad_request", "Part " + n + " is smaller than the minimum part size.");
                        n++;
                    }
                    f.Data = f.Parts.Values.SelectMany(x => x.Data).ToArray();
                    f.Sha1 = null;
                    if (f.Info.ContainsKey("large_file_sha1")) f.Sha1 = f.Info["large_file_sha1"] as string;
                    f.Parts = null;
                    f.Action = "upload";
                    return FileJson(f);
                }
                case "b2_cancel_large_file":
                {
                    FileVersion f = FindFile(Str(p, "fileId", true));
                    if (f.Action != "start") throw new B2Error(400, "bad_request", "The file is not an unfinished large file.");
                    Need(token, "writeFiles", f.BucketId, f.Name);
                    files.Remove(f);
                    return new Dictionary<string, object> { { "accountId", accountId }, { "bucketId", f.BucketId }, { "fileId", f.Id }, { "fileName", f.Name } };
                }
                case "b2_list_file_names": return ListFiles(p, token, false, false);
                case "b2_list_file_versions": return ListFiles(p, token, true, false);
                case "b2_list_unfinished_large_files": return ListFiles(p, token, false, true);
                case "b2_get_file_info":
                {
                    FileVersion f = FindFile(Str(p, "fileId", true));
                    Need(token, "readFiles", f.BucketId, f.Name);
                    return FileJson(f);
                }
                case "b2_hide_file":
                {
                    Bucket b = FindBucket(Str(p, "bucketId", true));
                    string name = Str(p, "fileName", true);
                    Need(token, "writeFiles", b.Id, name);
                    FileVersion newest = Listing(b.Id, name, true, false).FirstOrDefault(x => x.Name == name);
                    if (newest == null) throw new B2Error(404, "no_such_file", "File not present: " + name);
                    if (newest.Action == "hide") throw new B2Error(400, "already_hidden", "File already hidden: " + name);
                    var f = new FileVersion { Id = NewFileId(), BucketId = b.Id, Name = name, Action = "hide", ContentType = "application/x-bz-hide-marker",
                        Info = new Dictionary<string, object>(), Data = new byte[0], Uploaded = Now() };
                    files.Add(f);
                    return FileJson(f);
                }
                case "b2_delete_file_version":
                {
                    FileVersion f = FindFile(Str(p, "fileId", true));
                    if (f.Name != Str(p, "fileName", true)) throw new B2Error(400, "bad_request", "fileName does not match the file id.");
                    Need(token, "deleteFiles", f.BucketId, f.Name);
                    files.Remove(f);
                    return new Dictionary<string, object> { { "fileId", f.Id }, { "fileName", f.Name } };
                }
                case "b2_copy_file":
                {
                    FileVersion src = FindFile(Str(p, "sourceFileId", true));
                    Need(token, "readFiles", src.BucketId, src.Name);
                    string bucketId = Str(p, "destinationBucketId", false) ?? src.BucketId;
                    string name = Str(p, "fileName", true);
                    Need(token, "writeFiles", FindBucket(bucketId).Id, name);
                    bool replace = Str(p, "metadataDirective", false) == "REPLACE";
                    byte[] data = Slice(src.Data, Str(p, "range", false));
                    var f = new FileVersion { Id = NewFileId(), BucketId = bucketId, Name = name, Action = "copy", Data = data, Sha1 = Sha1(data),
                        ContentType = replace ? Str(p, "contentType", true) : src.ContentType,
                        Info = replace ? Info(p.ContainsKey("fileInfo") ? p["fileInfo"] : null) : new Dictionary<string, object>(src.Info), Uploaded = Now() };
                    files.Add(f);
                    return FileJson(f);
                }
                case "b2_copy_part":
                {
                    FileVersion src = FindFile(Str(p, "sourceFileId", true));
                    FileVersion large = FindFile(Str(p, "largeFileId", true));
                    if (large.Action != "start") throw new B2Error(400, "bad_request", "The file is not an unfinished large file.");
                    Need(token, "readFiles", src.BucketId, src.Name);
                    Need(token, "writeFiles", large.BucketId, large.Name);
                    int number = Int(p, "partNumber", 0);
                    if (number < 1 || number > 10000) throw new B2Error(400, "bad_request", "partNumber out of range");
                    byte[] data = Slice(src.Data, Str(p, "range", false));
                    var part = new Part { Number = number, Data = data, Sha1 = Sha1(data), Uploaded = Now() };
                    large.Parts[number] = part;
                    return PartJson(large, part);
                }
                case "b2_create_key":
                {
                    Need(token, "writeKeys", null, null);
                    var caps = ((p.ContainsKey("capabilities") ? p["capabilities"] as object[] : null) ?? new object[0]).Select(c => c.ToString()).ToList();
                    if (caps.Count == 0) throw new B2Error(400, "bad_request", "capabilities is empty");
                    string bucketId = Str(p, "bucketId", false);
                    if (bucketId != null) FindBucket(bucketId);
                    long duration = Int(p, "validDurationInSeconds", 0);
                    var key = new Key { Id = "00" + accountId.Substring(0, 12) + NewId(10), Secret = "K00" + NewId(28), Name = Str(p, "keyName", true),
                        Caps = caps, BucketId = bucketId, NamePrefix = Str(p, "namePrefix", false), Expires = duration > 0 ? Now() + duration * 1000 : 0 };
                    keys[key.Id] = key;
                    var answer = (Dictionary<string, object>)KeyJson(key);
                    answer["applicationKey"] = key.Secret;
                    return answer;
                }
                case "b2_list_keys":
                {
                    Need(token, "listKeys", null, null);
                    int max = Int(p, "maxKeyCount", 100);
                    string start = Str(p, "startApplicationKeyId", false);
                    var list = keys.Values.Where(k => k.Name != "master" && (start == null || string.CompareOrdinal(k.Id, start) >= 0))
                        .OrderBy(k => k.Id, StringComparer.Ordinal).ToList();
                    object next = list.Count > max ? list[max].Id : null;
                    return new Dictionary<string, object> { { "keys", list.Take(max).Select(KeyJson).ToList() }, { "nextApplicationKeyId", next } };
                }
                case "b2_delete_key":
                {
                    Need(token, "deleteKeys", null, null);
                    Key key;
                    string id = Str(p, "applicationKeyId", true);
                    if (!keys.TryGetValue(id, out key) || key.Name == "master") throw new B2Error(400, "bad_request", "Invalid applicationKeyId: " + id);
                    keys.Remove(id);
                    foreach (var t in tokens.Where(t => t.Value.Key == key).Select(t => t.Key).ToList()) tokens.Remove(t);
                    return KeyJson(key);
                }
                case "b2_get_download_authorization":
                {
                    Bucket b = FindBucket(Str(p, "bucketId", true));
                    string prefix = Str(p, "fileNamePrefix", true);
                    Need(token, "shareFiles", b.Id, prefix);
                    int seconds = Int(p, "validDurationInSeconds", 0);
                    if (seconds < 1 || seconds > 604800) throw new B2Error(400, "bad_request", "validDurationInSeconds out of range");
                    string t = "3_" + NewId(32);
                    tokens[t] = new Token { Key = token.Key, Kind = "download", Target = b.Id, Prefix = prefix, Expires = Now() + seconds * 1000L };
                    return new Dictionary<string, object> { { "bucketId", b.Id }, { "fileNamePrefix", prefix }, { "authorizationToken", t } };
                }
            }
            throw new B2Error(400, "bad_request", "Unknown operation " + op);
        }

        object KeyJson(Key k)
        {
            return new Dictionary<string, object> { { "accountId", accountId }, { "applicationKeyId", k.Id }, { "keyName", k.Name },
                { "capabilities", k.Caps }, { "bucketId", k.BucketId }, { "namePrefix", k.NamePrefix },
                { "expirationTimestamp", k.Expires > 0 ? (object)k.Expires : null } };
        }

        void Upload(HttpListenerRequest req, HttpListenerResponse res, string rest, byte[] body)
        {
            bool part = rest.StartsWith("part/");
            string target = rest.Substring(rest.IndexOf('/') + 1);
            Token token = CheckToken(req, "upload", target);
            string sha = req.Headers["X-Bz-Content-Sha1"];
            if (string.IsNullOrEmpty(sha)) throw new B2Error(400, "bad_request", "X-Bz-Content-Sha1 is required.");
            string actual = Sha1(body);
            if (!string.Equals(sha, actual, StringComparison.OrdinalIgnoreCase) && sha != "do_not_verify")
                throw new B2Error(400, "bad_request", "Checksum did not match data received.");
            if (part)
            {
                FileVersion f = FindFile(target);
                if (f.Action != "start") throw new B2Error(400, "bad_request", "The file is not an unfinished large file.");
                int number;
                if (!int.TryParse(req.Headers["X-Bz-Part-Number"], out number) || number < 1 || number > 10000)
                    throw new B2Error(400, "bad_request", "X-Bz-Part-Number is missing or out of range.");
                var p = new Part { Number = number, Data = body, Sha1 = actual, Uploaded = Now() };
                f.Parts[number] = p;
                Reply(res, PartJson(f, p));
                return;
            }
            Bucket b = FindBucket(target);
            string name = HttpUtility.UrlDecode(req.Headers["X-Bz-File-Name"] ?? "");
            if (name.Length == 0) throw new B2Error(400, "bad_request", "X-Bz-File-Name is required.");
            Need(token, "writeFiles", b.Id, name);
            var info = new Dictionary<string, object>();
            foreach (string h in req.Headers.AllKeys)
                if (h.StartsWith("X-Bz-Info-", StringComparison.OrdinalIgnoreCase)) info[h.Substring(10)] = HttpUtility.UrlDecode(req.Headers[h]);
            string type = req.ContentType;
            if (string.IsNullOrEmpty(type) || type == "b2/x-auto") type = "application/octet-stream";
            var file = new FileVersion { Id = NewFileId(), BucketId = b.Id, Name = name, Action = "upload", ContentType = type, Info = info,
                Data = body, Sha1 = actual, Uploaded = Now() };
            files.Add(file);
            Reply(res, FileJson(file));
        }

        void DownloadByName(HttpListenerRequest req, HttpListenerResponse res, string rest)
        {
            int slash = rest.IndexOf('/');
            if (slash < 0) throw new B2Error(404, "not_found", "No file name given.");
            string bucketName = Uri.UnescapeDataString(rest.Substring(0, slash));
            string name = Uri.UnescapeDataString(rest.Substring(slash + 1).Replace('+', ' '));
            Bucket b = buckets.FirstOrDefault(x => x.Name == bucketName);
            if (b == null) throw new B2Error(404, "not_found", "Bucket " + bucketName + " does not exist.");
            if (b.Type != "allPublic")
            {
                string value = req.Headers["Authorization"] ?? "";
                Token token;
                if (!tokens.TryGetValue(value, out token) || (token.Kind != "account" && token.Kind != "download"))
                    throw new B2Error(401, "bad_auth_token", "Invalid authorization token.");
                if (token.Expires > 0 && token.Expires < Now()) throw new B2Error(401, "expired_auth_token", "Authorization token has expired.");
                if (token.Kind == "download" && (token.Target != b.Id || !name.StartsWith(token.Prefix, StringComparison.Ordinal)))
                    throw new B2Error(401, "unauthorized", "The download authorization does not cover " + name + ".");
                if (token.Kind == "account") Need(token, "readFiles", b.Id, name);
            }
            FileVersion f = Listing(b.Id, name, true, false).FirstOrDefault(x => x.Name == name);
            if (f == null || f.Action == "hide") throw new B2Error(404, "not_found", "File not present: " + name);
            SendFile(req, res, f);
        }

        void SendFile(HttpListenerRequest req, HttpListenerResponse res, FileVersion f)
        {
            if (f.Data == null || f.Action == "hide" || f.Action == "start") throw new B2Error(404, "not_found", "File not present: " + f.Name);
            byte[] data = f.Data;
            string range = req.Headers["Range"];
            res.StatusCode = 200;
            if (!string.IsNullOrEmpty(range))
            {
                data = Slice(f.Data, range);
                res.StatusCode = 206;
                string r = range.Substring(6);
                long start = long.Parse(r.Substring(0, r.IndexOf('-')));
                res.Headers["Content-Range"] = "bytes " + start + "-" + (start + data.Length - 1) + "/" + f.Data.Length;
            }
            res.ContentType = f.ContentType;
            res.Headers["x-bz-file-id"] = f.Id;
            res.Headers["x-bz-file-name"] = Uri.EscapeDataString(f.Name);
            res.Headers["x-bz-content-sha1"] = f.Sha1 ?? "none";
            res.Headers["x-bz-upload-timestamp"] = f.Uploaded.ToString();
            foreach (var kv in f.Info) res.Headers["x-bz-info-" + kv.Key] = Uri.EscapeDataString(Convert.ToString(kv.Value));
            res.ContentLength64 = data.Length;
            if (req.HttpMethod != "HEAD") res.OutputStream.Write(data, 0, data.Length);
            res.Close();
        }
    }
}
