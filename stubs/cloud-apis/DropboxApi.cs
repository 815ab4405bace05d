// Stand-in for the Dropbox API v2 (api.dropboxapi.com, content.dropboxapi.com and notify.dropboxapi.com, /2/...):
// files and folders with their revisions, copies, moves, deletes and restores, search, shared links, the account and
// its space usage, list cursors and the longpoll for changes, kept in memory. The engine sends to the fixed Dropbox
// hosts, so it reaches this stand-in through its Proxy setting: the stand-in also listens on 127.0.0.1 as a forward
// HTTP proxy (its port in DATAFOLDER/proxy-port.txt) that hands every request to this API as /<host>/2/<route>
// (e.g. /api.dropboxapi.com/2/files/list_folder); https ones (CONNECT) it ends with TLS under a certificate of its
// own (DATAFOLDER/proxy-cert.pem, made with openssl), which the client accepts in SSLServerAuthentication.
// Its access token is its own random value, written to DATAFOLDER/access-token.txt when it starts; every request but
// the longpoll must carry it as "Authorization: Bearer <token>". Written from what BlobStorage.FileSystemCore sends.
using System;
using System.Collections.Generic;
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
using System.Web.Script.Serialization;

namespace CloudApis
{
    public class DropboxApi : IApiService
    {
        const long Quota = 2L * 1024 * 1024 * 1024;

        class Revision { public string Rev; public byte[] Data; public DateTime Modified; public DateTime ClientModified; }
        class Entry
        {
            public string Id, Display;
            public bool Folder, Deleted;
            public List<Revision> Revisions = new List<Revision>();
            public Revision Current { get { return Revisions[Revisions.Count - 1]; } }
        }
        class Link { public string Url, PathLower, Visibility, Expires, Password; }
        class Change { public long Seq; public string PathLower; }
        class Session { public MemoryStream Data = new MemoryStream(); }

        // A request the stand-in answers with a Dropbox error: the HTTP status, the error's .tag path and summary.
        class ApiError : Exception
        {
            public int Status; public string Tag, Sub;
            public ApiError(int status, string tag, string sub) : base(tag + "/" + sub) { Status = status; Tag = tag; Sub = sub; }
        }

        readonly object sync = new object();
        readonly JavaScriptSerializer json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
        readonly Dictionary<string, Entry> entries = new Dictionary<string, Entry>();   // by lower-case path
        readonly Dictionary<string, Link> links = new Dictionary<string, Link>();
        readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        readonly List<Change> changes = new List<Change>();
        string baseUrl, token, accountId;
        X509Certificate2 proxyCertificate;
        long seq, nextId, nextRev;

        public void Start(string baseUrl, string dataFolder)
        {
            this.baseUrl = baseUrl;
            token = NewToken(32);
            accountId = "dbid:" + NewToken(20);
            File.WriteAllText(Path.Combine(dataFolder, "access-token.txt"), token);
            entries[""] = new Entry { Id = "id:root", Display = "", Folder = true };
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

        // A proxied request: in absolute form (plain HTTP), or a CONNECT tunnel (https, the fixed Dropbox hosts) that
        // this proxy ends itself with TLS under its own certificate. Either way the request goes on to this API as
        // /<host><path>, and the rest is piped both ways (the engine sends Connection: close).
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
                        string host = request[1].Split(':')[0];
                        byte[] established = Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n");
                        from.Write(established, 0, established.Length);
                        var tls = new SslStream(from, false);
                        tls.AuthenticateAsServer(proxyCertificate, false, SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls, false);
                        from = tls;
                        lines = ReadHead(from);
                        request = lines[0].Split(' ');
                        if (request.Length != 3) return;
                        request[1] = "/" + host + request[1];
                    }
                    else if (request.Length == 3 && Uri.TryCreate(request[1], UriKind.Absolute, out absolute))
                    {
                        request[1] = "/" + absolute.Host + absolute.PathAndQuery;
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
            Run("req -x509 -newkey rsa:2048 -nodes -days 30 -subj /CN=api.dropboxapi.com -keyout \"" + key + "\" -out \"" + cert + "\"");
            Run("pkcs12 -export -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1 -passout pass:dropbox -inkey \"" + key + "\" -in \"" + cert + "\" -out \"" + pfx + "\"");
            return new X509Certificate2(pfx, "dropbox", X509KeyStorageFlags.Exportable);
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

        public void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string raw = request.Url.AbsolutePath;
            int slash = raw.IndexOf("/2/", StringComparison.Ordinal);
            string host = slash > 0 ? raw.Substring(1, slash - 1) : "";
            string route = slash > 0 ? raw.Substring(slash + 3) : "";
            byte[] body;
            using (var ms = new MemoryStream()) { request.InputStream.CopyTo(ms); body = ms.ToArray(); }
            try
            {
                if (host != "notify.dropboxapi.com" && request.Headers["Authorization"] != "Bearer " + token)
                    throw new ApiError(401, "invalid_access_token", "");
                string arg = request.QueryString["arg"] ?? request.Headers["Dropbox-API-Arg"];
                if (host == "content.dropboxapi.com")
                {
                    Content(context, route, Parse(arg), body);
                    return;
                }
                Dictionary<string, object> args = Parse(body.Length > 0 ? Encoding.UTF8.GetString(body) : null);
                object result;
                if (host == "notify.dropboxapi.com" && route == "files/list_folder/longpoll") result = Longpoll(args);
                else if (host == "api.dropboxapi.com") { lock (sync) result = Api(route, args); }
                else throw new ApiError(404, "not_found", "");
                Reply(context, 200, json.Serialize(result));
            }
            catch (ApiError e)
            {
                var error = new Dictionary<string, object> { { ".tag", e.Tag } };
                if (e.Sub.Length > 0) error[e.Tag] = new Dictionary<string, object> { { ".tag", e.Sub } };
                string summary = e.Tag + "/" + (e.Sub.Length > 0 ? e.Sub + "/" : "") + "..";
                Reply(context, e.Status, json.Serialize(new Dictionary<string, object> { { "error_summary", summary }, { "error", error } }));
            }
        }

        object Api(string route, Dictionary<string, object> a)
        {
            switch (route)
            {
                case "users/get_current_account":
                    return new Dictionary<string, object> {
                        { "account_id", accountId }, { "email", "standin@localhost" }, { "country", "US" },
                        { "name", new Dictionary<string, object> { { "given_name", "Stand" }, { "surname", "In" }, { "display_name", "Stand In" } } },
                        { "account_type", new Dictionary<string, object> { { ".tag", "basic" } } },
                        { "root_info", new Dictionary<string, object> { { ".tag", "user" }, { "root_namespace_id", "1" }, { "home_namespace_id", "1" } } } };
                case "users/get_space_usage":
                    long used = entries.Values.Where(e => !e.Folder && !e.Deleted).Sum(e => (long)e.Current.Data.Length);
                    return new Dictionary<string, object> { { "used", used },
                        { "allocation", new Dictionary<string, object> { { ".tag", "individual" }, { "allocated", Quota } } } };
                case "files/create_folder_v2":
                {
                    string path = Str(a, "path");
                    if (Find(path) != null) throw new ApiError(409, "path", "conflict");
                    Entry parent = Parent(path);
                    return new Dictionary<string, object> { { "metadata", Meta(Put(path, true, null, DateTime.UtcNow)) } };
                }
                case "files/get_metadata":
                {
                    Entry e = Find(Str(a, "path"));
                    if (e == null || (e.Deleted && !Bool(a, "include_deleted"))) throw new ApiError(409, "path", "not_found");
                    return Meta(e);
                }
                case "files/delete_v2":
                case "files/permanently_delete":
                {
                    Entry e = Existing(Str(a, "path"));
                    string rev = Str(a, "parent_rev");
                    if (rev.Length > 0 && (e.Folder || e.Current.Rev != rev)) throw new ApiError(409, "path_lookup", "not_found");
                    var removed = entries.Where(p => p.Key == Lower(e.Display) || p.Key.StartsWith(Lower(e.Display) + "/")).ToList();
                    foreach (var p in removed)
                    {
                        if (route == "files/permanently_delete" || p.Value.Folder) entries.Remove(p.Key);
                        else p.Value.Deleted = true;
                        Changed(p.Key);
                    }
                    return route == "files/delete_v2" ? new Dictionary<string, object> { { "metadata", Meta(e) } } : null;
                }
                case "files/copy_v2":
                case "files/move_v2":
                {
                    Entry from = Existing(Str(a, "from_path"));
                    string to = Str(a, "to_path");
                    if (Find(to) != null) throw new ApiError(409, "to", "conflict");
                    Parent(to);
                    string fromLower = Lower(from.Display);
                    var moved = entries.Where(p => p.Key == fromLower || p.Key.StartsWith(fromLower + "/")).Where(p => !p.Value.Deleted).ToList();
                    Entry result = null;
                    foreach (var p in moved.OrderBy(p => p.Key.Length))
                    {
                        string target = to + p.Value.Display.Substring(from.Display.Length);
                        Entry copy;
                        if (route == "files/move_v2")
                        {
                            entries.Remove(p.Key);
                            Changed(p.Key);
                            copy = p.Value;
                            copy.Display = target;
                            entries[Lower(target)] = copy;
                            Changed(Lower(target));
                        }
                        else
                        {
                            copy = Put(target, p.Value.Folder, p.Value.Folder ? null : p.Value.Current.Data, p.Value.Folder ? DateTime.UtcNow : p.Value.Current.ClientModified);
                        }
                        if (result == null) result = copy;
                    }
                    return new Dictionary<string, object> { { "metadata", Meta(result) } };
                }
                case "files/restore":
                {
                    string path = Str(a, "path"), rev = Str(a, "rev");
                    Entry e = Find(path);
                    Revision old = e == null ? null : e.Revisions.FirstOrDefault(r => r.Rev == rev);
                    if (old == null) throw new ApiError(409, "invalid_revision", "");
                    e.Deleted = false;
                    return Meta(Put(path, false, old.Data, old.ClientModified));
                }
                case "files/list_revisions":
                {
                    string path = Str(a, "path");
                    Entry e = Find(path);
                    if (e == null) throw new ApiError(409, "path", "not_found");
                    if (e.Folder) throw new ApiError(409, "path", "not_file");
                    int limit = Int(a, "limit", 10);
                    var list = e.Revisions.AsEnumerable().Reverse().Take(limit).Select(r => (object)FileMeta(e, r)).ToList();
                    return new Dictionary<string, object> { { "is_deleted", e.Deleted }, { "entries", list } };
                }
                case "files/list_folder":
                {
                    string path = Str(a, "path");
                    Entry folder = Find(path);
                    if (folder == null || folder.Deleted) throw new ApiError(409, "path", "not_found");
                    if (!folder.Folder) throw new ApiError(409, "path", "not_folder");
                    bool recursive = Bool(a, "recursive");
                    return Page(path, recursive, seq, 0, Int(a, "limit", 0));
                }
                case "files/list_folder/get_latest_cursor":
                {
                    string path = Str(a, "path");
                    Entry folder = Find(path);
                    if (folder == null || !folder.Folder) throw new ApiError(409, "path", "not_found");
                    return new Dictionary<string, object> { { "cursor", Cursor(path, Bool(a, "recursive"), seq) } };
                }
                case "files/list_folder/continue":
                {
                    string path; bool recursive; long since;
                    string cursor = Str(a, "cursor");
                    if (cursor.StartsWith("P"))
                    {
                        string[] page = Encoding.UTF8.GetString(Convert.FromBase64String(cursor.Substring(1))).Split(new[] { '|' }, 4);
                        return Page(page[3], page[0] == "1", long.Parse(page[1]), int.Parse(page[2].Split(':')[0]), int.Parse(page[2].Split(':')[1]));
                    }
                    ReadCursor(cursor, out path, out recursive, out since);
                    var list = new List<object>();
                    foreach (string changed in changes.Where(c => c.Seq > since && Within(c.PathLower, Lower(path), recursive)).Select(c => c.PathLower).Distinct())
                    {
                        Entry e;
                        if (entries.TryGetValue(changed, out e) && !e.Deleted) list.Add(Meta(e));
                        else list.Add(new Dictionary<string, object> { { ".tag", "deleted" }, { "name", changed.Substring(changed.LastIndexOf('/') + 1) }, { "path_lower", changed } });
                    }
                    return new Dictionary<string, object> { { "entries", list }, { "cursor", Cursor(path, recursive, seq) }, { "has_more", false } };
                }
                case "files/search_v2":
                {
                    string query = Str(a, "query").ToLowerInvariant();
                    var options = a.ContainsKey("options") ? (Dictionary<string, object>)a["options"] : new Dictionary<string, object>();
                    string scope = Lower(Str(options, "path"));
                    bool deleted = Str(options, "file_status") == "deleted";
                    int max = Int(options, "max_results", 100);
                    var found = entries.Where(p => p.Key.Length > 0 && Within(p.Key, scope, true) && p.Value.Deleted == deleted
                            && p.Value.Display.Substring(p.Value.Display.LastIndexOf('/') + 1).ToLowerInvariant().Contains(query))
                        .OrderBy(p => p.Key).Take(max)
                        .Select(p => (object)new Dictionary<string, object> { { "metadata", new Dictionary<string, object> { { ".tag", "metadata" }, { "metadata", Meta(p.Value) } } } }).ToList();
                    return new Dictionary<string, object> { { "matches", found }, { "has_more", false } };
                }
                case "sharing/create_shared_link_with_settings":
                {
                    Entry e = Existing(Str(a, "path"));
                    if (links.Values.Any(l => l.PathLower == Lower(e.Display))) throw new ApiError(409, "shared_link_already_exists", "");
                    var settings = a.ContainsKey("settings") ? (Dictionary<string, object>)a["settings"] : new Dictionary<string, object>();
                    var link = new Link { PathLower = Lower(e.Display), Visibility = Str(settings, "requested_visibility"), Expires = Str(settings, "expires"), Password = Str(settings, "link_password") };
                    if (link.Visibility.Length == 0) link.Visibility = "public";
                    if (link.Visibility == "password" && link.Password.Length == 0) throw new ApiError(409, "settings_error", "invalid_settings");
                    link.Url = baseUrl + "s/" + NewToken(15) + "/" + Uri.EscapeDataString(Name(e));
                    links[link.Url] = link;
                    return LinkMeta(link);
                }
                case "sharing/list_shared_links":
                {
                    string path = a.ContainsKey("path") ? Lower(Str(a, "path")) : null;
                    var list = links.Values.Where(l => path == null || l.PathLower == path).Select(l => (object)LinkMeta(l)).ToList();
                    return new Dictionary<string, object> { { "links", list }, { "has_more", false } };
                }
                case "sharing/revoke_shared_link":
                {
                    if (!links.Remove(Str(a, "url"))) throw new ApiError(409, "shared_link_not_found", "");
                    return null;
                }
            }
            throw new ApiError(400, "unknown_route", "");
        }

        void Content(HttpListenerContext context, string route, Dictionary<string, object> a, byte[] body)
        {
            lock (sync)
            {
                switch (route)
                {
                    case "files/upload":
                        Reply(context, 200, json.Serialize(Meta(Upload(a, body))));
                        return;
                    case "files/upload_session/start":
                    {
                        string id = NewToken(24);
                        sessions[id] = new Session();
                        sessions[id].Data.Write(body, 0, body.Length);
                        Reply(context, 200, json.Serialize(new Dictionary<string, object> { { "session_id", id } }));
                        return;
                    }
                    case "files/upload_session/append_v2":
                    case "files/upload_session/finish":
                    {
                        var cursor = (Dictionary<string, object>)a["cursor"];
                        Session session;
                        if (!sessions.TryGetValue(Str(cursor, "session_id"), out session)) throw new ApiError(409, "lookup_failed", "not_found");
                        if (Convert.ToInt64(cursor["offset"]) != session.Data.Length) throw new ApiError(409, "lookup_failed", "incorrect_offset");
                        session.Data.Write(body, 0, body.Length);
                        if (route == "files/upload_session/append_v2")
                        {
                            Reply(context, 200, "null");
                            return;
                        }
                        sessions.Remove(Str(cursor, "session_id"));
                        Reply(context, 200, json.Serialize(Meta(Upload((Dictionary<string, object>)a["commit"], session.Data.ToArray()))));
                        return;
                    }
                    case "files/download":
                    {
                        Entry e = Existing(Str(a, "path"));
                        if (e.Folder) throw new ApiError(409, "path", "not_file");
                        byte[] data = e.Current.Data;
                        int status = 200;
                        string range = context.Request.Headers["Range"];
                        if (range != null && range.StartsWith("bytes=") && range.EndsWith("-"))
                        {
                            long from = long.Parse(range.Substring(6, range.Length - 7));
                            data = data.Skip((int)Math.Min(from, data.Length)).ToArray();
                            status = 206;
                        }
                        context.Response.Headers["Dropbox-API-Result"] = json.Serialize(Meta(e));
                        context.Response.ContentType = "application/octet-stream";
                        context.Response.StatusCode = status;
                        context.Response.ContentLength64 = data.Length;
                        context.Response.OutputStream.Write(data, 0, data.Length);
                        context.Response.Close();
                        return;
                    }
                }
            }
            throw new ApiError(400, "unknown_route", "");
        }

        object Longpoll(Dictionary<string, object> a)
        {
            string path; bool recursive; long since;
            ReadCursor(Str(a, "cursor"), out path, out recursive, out since);
            DateTime until = DateTime.UtcNow.AddSeconds(Int(a, "timeout", 30));
            while (true)
            {
                lock (sync)
                {
                    if (changes.Any(c => c.Seq > since && Within(c.PathLower, Lower(path), recursive)))
                        return new Dictionary<string, object> { { "changes", true } };
                }
                if (DateTime.UtcNow >= until) return new Dictionary<string, object> { { "changes", false } };
                Thread.Sleep(200);
            }
        }

        // A new revision of the file at the commit's path (mode add / overwrite / update).
        Entry Upload(Dictionary<string, object> commit, byte[] data)
        {
            string path = Str(commit, "path");
            object mode = commit.ContainsKey("mode") ? commit["mode"] : "add";
            string modeTag = mode is string ? (string)mode : Str((Dictionary<string, object>)mode, ".tag");
            Entry e = Find(path);
            if (e != null && !e.Deleted)
            {
                if (e.Folder) throw new ApiError(409, "path", "conflict");
                if (modeTag == "add")
                {
                    if (!Bool(commit, "autorename")) throw new ApiError(409, "path", "conflict");
                    string stem = Path.GetFileNameWithoutExtension(path), ext = Path.GetExtension(path);
                    string dir = path.Substring(0, path.LastIndexOf('/'));
                    for (int i = 1; Find(path) != null; i++) path = dir + "/" + stem + " (" + i + ")" + ext;
                }
                else if (modeTag == "update" && e.Current.Rev != Str((Dictionary<string, object>)mode, "update"))
                    throw new ApiError(409, "path", "conflict");
            }
            Parent(path);
            string client = Str(commit, "client_modified");
            return Put(path, false, data, client.Length > 0 ? DateTime.Parse(client, null, System.Globalization.DateTimeStyles.AdjustToUniversal) : DateTime.UtcNow);
        }

        // Adds a folder, or a file revision, at path (its parent folder must exist).
        Entry Put(string path, bool folder, byte[] data, DateTime clientModified)
        {
            Entry e = Find(path);
            if (e == null)
            {
                Parent(path);
                e = new Entry { Id = "id:" + (++nextId).ToString("x12"), Display = path, Folder = folder };
                entries[Lower(path)] = e;
            }
            e.Deleted = false;
            if (!folder) e.Revisions.Add(new Revision { Rev = (++nextRev).ToString("x9") + "0", Data = data, Modified = DateTime.UtcNow, ClientModified = clientModified });
            Changed(Lower(path));
            return e;
        }

        Entry Parent(string path)
        {
            int cut = path.LastIndexOf('/');
            Entry parent = Find(cut <= 0 ? "" : path.Substring(0, cut));
            if (parent == null || parent.Deleted || !parent.Folder) throw new ApiError(409, "path", "not_found");
            return parent;
        }

        Entry Find(string path)
        {
            Entry e;
            return entries.TryGetValue(Lower(path), out e) ? e : null;
        }

        Entry Existing(string path)
        {
            Entry e = path.StartsWith("id:") ? entries.Values.FirstOrDefault(x => x.Id == path) : Find(path);
            if (e == null || e.Deleted) throw new ApiError(409, "path_lookup", "not_found");
            return e;
        }

        IEnumerable<Entry> Under(string folder, bool recursive)
        {
            return entries.Where(p => p.Key.Length > 0 && p.Key != folder && Within(p.Key, folder, recursive) && !p.Value.Deleted)
                .OrderBy(p => p.Key).Select(p => p.Value);
        }

        static bool Within(string path, string folder, bool recursive)
        {
            if (!path.StartsWith(folder + "/") && folder.Length > 0) return path == folder && recursive;
            return recursive || path.IndexOf('/', folder.Length + 1) < 0;
        }

        void Changed(string pathLower)
        {
            changes.Add(new Change { Seq = ++seq, PathLower = pathLower });
        }

        string Cursor(string path, bool recursive, long at)
        {
            return "C" + Convert.ToBase64String(Encoding.UTF8.GetBytes((recursive ? "1" : "0") + at + "|" + path));
        }

        // A page of a folder's listing from offset (limit 0: all of it); while more remain its cursor goes on with
        // the listing, and the last page's cursor lists the changes since the listing began (at).
        Dictionary<string, object> Page(string path, bool recursive, long at, int offset, int limit)
        {
            var all = Under(Lower(path), recursive).ToList();
            int take = limit > 0 ? limit : all.Count;
            bool more = offset + take < all.Count;
            string cursor = more ? "P" + Convert.ToBase64String(Encoding.UTF8.GetBytes((recursive ? "1" : "0") + "|" + at + "|" + (offset + take) + ":" + limit + "|" + path))
                : Cursor(path, recursive, at);
            return new Dictionary<string, object> { { "entries", all.Skip(offset).Take(take).Select(e => (object)Meta(e)).ToList() },
                { "cursor", cursor }, { "has_more", more } };
        }

        static void ReadCursor(string cursor, out string path, out bool recursive, out long since)
        {
            string text;
            try { text = Encoding.UTF8.GetString(Convert.FromBase64String(cursor.Substring(1))); }
            catch (Exception) { throw new ApiError(409, "reset", ""); }
            int bar = text.IndexOf('|');
            recursive = text[0] == '1';
            since = long.Parse(text.Substring(1, bar - 1));
            path = text.Substring(bar + 1);
        }

        Dictionary<string, object> Meta(Entry e)
        {
            if (e.Folder)
                return new Dictionary<string, object> { { ".tag", "folder" }, { "name", Name(e) }, { "path_lower", Lower(e.Display) }, { "path_display", e.Display }, { "id", e.Id } };
            return FileMeta(e, e.Current);
        }

        Dictionary<string, object> FileMeta(Entry e, Revision r)
        {
            return new Dictionary<string, object> { { ".tag", "file" }, { "name", Name(e) }, { "path_lower", Lower(e.Display) }, { "path_display", e.Display },
                { "id", e.Id }, { "client_modified", r.ClientModified.ToString("yyyy-MM-ddTHH:mm:ssZ") }, { "server_modified", r.Modified.ToString("yyyy-MM-ddTHH:mm:ssZ") },
                { "rev", r.Rev }, { "size", r.Data.LongLength }, { "is_downloadable", true }, { "content_hash", ContentHash(r.Data) } };
        }

        Dictionary<string, object> LinkMeta(Link l)
        {
            Entry e = Find(l.PathLower);
            var result = new Dictionary<string, object> { { ".tag", e != null && e.Folder ? "folder" : "file" }, { "url", l.Url },
                { "name", e != null ? Name(e) : l.PathLower.Substring(l.PathLower.LastIndexOf('/') + 1) }, { "path_lower", l.PathLower },
                { "link_permissions", new Dictionary<string, object> { { "can_revoke", true }, { "resolved_visibility", new Dictionary<string, object> { { ".tag", l.Visibility } } } } } };
            if (e != null) result["id"] = e.Id;
            if (l.Expires.Length > 0) result["expires"] = l.Expires;
            return result;
        }

        // Dropbox's content hash: SHA-256 over the SHA-256 of each 4 MiB block.
        static string ContentHash(byte[] data)
        {
            using (var sha = SHA256.Create())
            using (var all = new MemoryStream())
            {
                for (int at = 0; at < data.Length; at += 4 * 1024 * 1024)
                {
                    byte[] block = sha.ComputeHash(data, at, Math.Min(4 * 1024 * 1024, data.Length - at));
                    all.Write(block, 0, block.Length);
                }
                return BitConverter.ToString(sha.ComputeHash(all.ToArray())).Replace("-", "").ToLowerInvariant();
            }
        }

        static string Name(Entry e)
        {
            return e.Display.Substring(e.Display.LastIndexOf('/') + 1);
        }

        static string Lower(string path)
        {
            return (path ?? "").ToLowerInvariant().TrimEnd('/');
        }

        Dictionary<string, object> Parse(string text)
        {
            if (string.IsNullOrEmpty(text) || text == "null") return new Dictionary<string, object>();
            try { return json.Deserialize<Dictionary<string, object>>(text); }
            catch (Exception) { throw new ApiError(400, "bad_request", ""); }
        }

        static string Str(Dictionary<string, object> a, string name)
        {
            object value;
            return a.TryGetValue(name, out value) && value != null ? value.ToString() : "";
        }

        static bool Bool(Dictionary<string, object> a, string name)
        {
            object value;
            return a.TryGetValue(name, out value) && value is bool && (bool)value;
        }

        static int Int(Dictionary<string, object> a, string name, int fallback)
        {
            object value;
            return a.TryGetValue(name, out value) && value != null ? Convert.ToInt32(value) : fallback;
        }

        static string NewToken(int length)
        {
            const string chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            byte[] random = new byte[length];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(random);
            return new string(random.Select(b => chars[b % chars.Length]).ToArray());
        }

        static void Reply(HttpListenerContext context, int status, string body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
