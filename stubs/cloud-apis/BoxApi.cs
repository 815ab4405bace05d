// Stand-in for the Box Content API 2.0 (api.box.com/2.0 and upload.box.com/api/2.0): folders and files with their
// versions, multipart and session (chunked) uploads, downloads, copies, moves, the trash and restoring from it,
// search, shared links, expiring embed links, metadata instances (JSON patch updates), locks and the user's account, kept in memory.
// The engine sends to the fixed Box hosts, so it reaches this stand-in through its Proxy setting: the stand-in also
// listens on 127.0.0.1 as a forward HTTP proxy (its port in DATAFOLDER/proxy-port.txt) that hands every request to
// this API as /<host><path> (e.g. /api.box.com/2.0/folders/0/items); https ones (CONNECT) it ends with TLS under a
// certificate of its own (DATAFOLDER/proxy-cert.pem, made with openssl), which the client accepts in
// SSLServerAuthentication. Its access token is its own random value, written to DATAFOLDER/access-token.txt when it
// starts; every request must carry it as "Authorization: Bearer <token>". Written from what BlobStorage.BoxApiClient2
// (BlobStorage/BoxApiClient2.cs) sends.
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
    public class BoxApi : IApiService
    {
        const long Quota = 10L * 1024 * 1024 * 1024;
        const int PartSize = 1024 * 1024;

        class Version { public string Id, Sha1; public byte[] Data; public DateTime Created; }
        class Item
        {
            public string Id, Type, Name, ParentId, Description = "", TrashedAt;
            public List<string> Tags = new List<string>();
            public DateTime Created, Modified;
            public string ContentCreated, ContentModified;
            public int Etag;
            public List<Version> Versions = new List<Version>();
            public Dictionary<string, object> Link, Lock;
            public Dictionary<string, Dictionary<string, object>> Metadata = new Dictionary<string, Dictionary<string, object>>();
        }
        class Session { public string Id, FileName, FolderId, FileId; public long Size; public DateTime Expires; public SortedDictionary<long, byte[]> Parts = new SortedDictionary<long, byte[]>(); public Dictionary<long, string> PartIds = new Dictionary<long, string>(); }

        // A request the stand-in answers with a Box error object.
        class ApiError : Exception
        {
            public int Status; public string Code;
            public ApiError(int status, string code, string message) : base(message) { Status = status; Code = code; }
        }

        readonly object sync = new object();
        readonly JavaScriptSerializer json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
        readonly Dictionary<string, Item> items = new Dictionary<string, Item>();
        readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        string baseUrl, token, userId;
        long nextId = 1000;
        X509Certificate2 proxyCertificate;

        public void Start(string baseUrl, string dataFolder)
        {
            this.baseUrl = baseUrl;
            token = NewToken(32);
            userId = NextId();
            File.WriteAllText(Path.Combine(dataFolder, "access-token.txt"), token);
            items["0"] = new Item { Id = "0", Type = "folder", Name = "All Files", Created = DateTime.UtcNow, Modified = DateTime.UtcNow };
            proxyCertificate = MakeCertificate(dataFolder);
            var proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            File.WriteAllText(Path.Combine(dataFolder, "proxy-port.txt"), ((IPEndPoint)proxy.LocalEndpoint).Port + "\n");
            new Thread(() => ServeProxy(proxy)) { IsBackground = true }.Start();
        }

        public void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string[] path = request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            byte[] body;
            using (var ms = new MemoryStream()) { request.InputStream.CopyTo(ms); body = ms.ToArray(); }
            try
            {
                if (request.Headers["Authorization"] != "Bearer " + token) throw new ApiError(401, "unauthorized", "Unauthorized");
                lock (sync)
                {
                    if (path.Length > 2 && path[0] == "api.box.com" && path[1] == "2.0")
                        Api(context, request.HttpMethod, path.Skip(2).ToArray(), body);
                    else if (path.Length > 3 && path[0] == "upload.box.com" && path[1] == "api" && path[2] == "2.0")
                        Upload(context, request.HttpMethod, path.Skip(3).ToArray(), body);
                    else throw new ApiError(404, "not_found", "Not Found");
                }
            }
            catch (ApiError e)
            {
                Reply(context, e.Status, new Dictionary<string, object> { { "type", "error" }, { "status", e.Status }, { "code", e.Code }, { "message", e.Message } });
            }
        }

        void Api(HttpListenerContext context, string method, string[] p, byte[] body)
        {
            var query = context.Request.QueryString;
            if (p[0] == "users" && p.Length == 2 && p[1] == "me" && method == "GET")
            {
                long used = items.Values.Where(i => i.Type == "file" && i.TrashedAt == null).Sum(i => (long)i.Versions.Last().Data.Length);
                Reply(context, 200, new Dictionary<string, object> { { "type", "user" }, { "id", userId }, { "name", "Stand In" },
                    { "login", "standin@localhost" }, { "created_at", Stamp(DateTime.UtcNow) }, { "modified_at", Stamp(DateTime.UtcNow) },
                    { "space_amount", Quota }, { "space_used", used }, { "max_upload_size", Quota }, { "status", "active" }, { "role", "user" },
                    { "address", "" }, { "phone", "" }, { "my_tags", new object[0] } });
                return;
            }
            if (p[0] == "search" && method == "GET")
            {
                string text = (query["query"] ?? "").ToLowerInvariant();
                string[] ancestors = (query["ancestor_folder_ids"] ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                var found = items.Values.Where(i => i.Id != "0" && i.TrashedAt == null && i.Name.ToLowerInvariant().Contains(text)
                    && (ancestors.Length == 0 || ancestors.Any(a => Within(i, a)))).OrderBy(i => i.Name).ToList();
                Reply(context, 200, OffsetPage(found, query));
                return;
            }
            if (p[0] == "folders" && p.Length == 1 && method == "POST")
            {
                var a = Parse(body);
                Item parent = Live(Id(Dict(a, "parent"), "id"), "folder");
                string name = Str(a, "name");
                if (Children(parent.Id).Any(c => c.Name == name)) throw new ApiError(409, "item_name_in_use", "Item with the same name already exists");
                Reply(context, 201, Json(Add("folder", name, parent.Id)));
                return;
            }
            if ((p[0] != "files" && p[0] != "folders") || p.Length < 2) throw new ApiError(404, "not_found", "Not Found");
            string type = p[0] == "files" ? "file" : "folder";
            if (p[1] == "trash" && p.Length == 3 && p[2] == "items" && method == "GET")
            {
                Reply(context, 200, OffsetPage(items.Values.Where(i => i.TrashedAt != null && (i.ParentId == null || items[i.ParentId].TrashedAt == null)).OrderBy(i => i.Name).ToList(), query));
                return;
            }
            string id = p[1];
            string sub = p.Length > 2 ? p[2] : "";
            if (sub == "trash")
            {
                Item trashed = Find(id, type);
                if (trashed.TrashedAt == null) throw new ApiError(404, "not_trashed", "Item is not trashed");
                if (method == "GET") { Reply(context, 200, Json(trashed)); return; }
                if (method == "DELETE") { Remove(trashed); Reply(context, 204, null); return; }
            }
            if (sub == "")
            {
                if (method == "POST")
                {
                    Item trashed = Find(id, type);
                    if (trashed.TrashedAt == null) throw new ApiError(403, "forbidden", "Item is not trashed");
                    var a = Parse(body);
                    if (a.ContainsKey("parent")) trashed.ParentId = Live(Id(Dict(a, "parent"), "id"), "folder").Id;
                    else if (items[trashed.ParentId].TrashedAt != null) trashed.ParentId = "0";
                    if (Str(a, "name").Length > 0) trashed.Name = Str(a, "name");
                    foreach (Item i in Tree(trashed)) i.TrashedAt = null;
                    Touch(trashed);
                    Reply(context, 201, Json(trashed));
                    return;
                }
                Item item = Live(id, type);
                if (method == "GET" && type == "file" && (query["fields"] ?? "").Split(',').Contains("expiring_embed_link"))
                {
                    Reply(context, 200, new Dictionary<string, object> { { "type", "file" }, { "id", item.Id }, { "etag", item.Etag.ToString() },
                        { "expiring_embed_link", new Dictionary<string, object> { { "url", "https://app.box.com/preview/expiring_embed/" + NewToken(24) + "?file=" + item.Id } } } });
                    return;
                }
                if (method == "GET") { Reply(context, 200, Json(item)); return; }
                CheckEtag(context, item);
                if (method == "DELETE")
                {
                    if (type == "folder" && Children(id).Any() && context.Request.QueryString["recursive"] != "true")
                        throw new ApiError(400, "folder_not_empty", "Folder is not empty");
                    string at = Stamp(DateTime.UtcNow);
                    foreach (Item i in Tree(item)) i.TrashedAt = at;
                    Reply(context, 204, null);
                    return;
                }
                if (method == "PUT")
                {
                    Update(item, Parse(body));
                    Reply(context, 200, Json(item));
                    return;
                }
            }
            Item live = Live(id, type);
            if (sub == "items" && method == "GET" && type == "folder")
            {
                var children = Children(id).OrderBy(i => i.Type == "folder" ? 0 : 1).ThenBy(i => i.Name).ToList();
                int limit = int.Parse(query["limit"] ?? "100"), from = int.Parse(query["marker"] ?? query["offset"] ?? "0");
                if (query["usemarker"] == "true")
                {
                    var page = children.Skip(from).Take(limit).Select(i => (object)Json(i)).ToList();
                    Reply(context, 200, new Dictionary<string, object> { { "entries", page }, { "limit", limit },
                        { "next_marker", from + limit < children.Count ? (object)(from + limit).ToString() : null } });
                }
                else Reply(context, 200, OffsetPage(children, query));
                return;
            }
            if (sub == "copy" && method == "POST")
            {
                var a = Parse(body);
                Item parent = Live(Id(Dict(a, "parent"), "id"), "folder");
                string name = Str(a, "name").Length > 0 ? Str(a, "name") : live.Name;
                if (Children(parent.Id).Any(c => c.Name == name)) throw new ApiError(409, "item_name_in_use", "Item with the same name already exists");
                Reply(context, 201, Json(CopyTree(live, parent.Id, name, Str(a, "version"))));
                return;
            }
            if (sub == "content" && method == "GET" && type == "file")
            {
                string version = query["version"];
                Version v = string.IsNullOrEmpty(version) ? live.Versions.Last() : live.Versions.FirstOrDefault(x => x.Id == version);
                if (v == null) throw new ApiError(404, "not_found", "Version not found");
                byte[] data = v.Data;
                int status = 200;
                string range = context.Request.Headers["Range"];
                if (range != null && range.StartsWith("bytes=") && range.EndsWith("-"))
                {
                    data = data.Skip((int)Math.Min(long.Parse(range.Substring(6, range.Length - 7)), data.Length)).ToArray();
                    status = 206;
                }
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/octet-stream";
                context.Response.ContentLength64 = data.Length;
                context.Response.OutputStream.Write(data, 0, data.Length);
                context.Response.Close();
                return;
            }
            if (sub == "versions" && type == "file")
            {
                if (p.Length == 3 && method == "GET")
                {
                    var older = live.Versions.Take(live.Versions.Count - 1).Reverse().Select(v => (object)VersionJson(live, v)).ToList();
                    int limit = int.Parse(query["limit"] ?? "1000"), offset = int.Parse(query["offset"] ?? "0");
                    Reply(context, 200, new Dictionary<string, object> { { "entries", older.Skip(offset).Take(limit).ToList() }, { "total_count", older.Count }, { "offset", offset }, { "limit", limit } });
                    return;
                }
                if (p.Length == 4 && p[3] == "current" && method == "POST")
                {
                    Version old = live.Versions.FirstOrDefault(v => v.Id == Str(Parse(body), "id"));
                    if (old == null) throw new ApiError(404, "not_found", "Version not found");
                    Version promoted = AddVersion(live, old.Data);
                    Reply(context, 201, VersionJson(live, promoted));
                    return;
                }
            }
            if (sub == "metadata")
            {
                if (p.Length == 3 && method == "GET")
                {
                    var list = live.Metadata.Select(m => (object)Instance(live, m.Key)).ToList();
                    Reply(context, 200, new Dictionary<string, object> { { "entries", list }, { "limit", 100 } });
                    return;
                }
                if (p.Length == 5)
                {
                    string key = p[3] + "/" + p[4];
                    Dictionary<string, object> instance;
                    bool exists = live.Metadata.TryGetValue(key, out instance);
                    if (method == "POST")
                    {
                        if (exists) throw new ApiError(409, "tuple_already_exists", "A metadata instance already exists");
                        live.Metadata[key] = Parse(body);
                        Reply(context, 201, Instance(live, key));
                        return;
                    }
                    if (!exists) throw new ApiError(404, "instance_not_found", "Instance not found");
                    if (method == "GET") { Reply(context, 200, Instance(live, key)); return; }
                    if (method == "DELETE") { live.Metadata.Remove(key); Reply(context, 204, null); return; }
                    if (method == "PUT")
                    {
                        Patch(instance, json.Deserialize<object[]>(Encoding.UTF8.GetString(body)));
                        Reply(context, 200, Instance(live, key));
                        return;
                    }
                }
            }
            throw new ApiError(405, "method_not_allowed", "Method Not Allowed");
        }

        void Upload(HttpListenerContext context, string method, string[] p, byte[] body)
        {
            // files/content, files/{id}/content: multipart uploads
            if (p[0] == "files" && method == "POST" && (p.Length == 2 && p[1] == "content" || p.Length == 3 && p[2] == "content"))
            {
                Dictionary<string, object> attributes = null;
                byte[] data = null;
                foreach (var part in Multipart(context.Request.ContentType, body))
                {
                    if (part.Key == "attributes") attributes = Parse(part.Value);
                    else if (part.Key == "file") data = part.Value;
                }
                if (data == null) throw new ApiError(400, "bad_request", "No file part");
                attributes = attributes ?? new Dictionary<string, object>();
                Item file;
                if (p.Length == 3)
                {
                    file = Live(p[1], "file");
                    CheckEtag(context, file);
                    AddVersion(file, data);
                }
                else
                {
                    Item parent = Live(Id(Dict(attributes, "parent"), "id"), "folder");
                    string name = Str(attributes, "name");
                    if (Children(parent.Id).Any(c => c.Name == name)) throw new ApiError(409, "item_name_in_use", "Item with the same name already exists");
                    file = Add("file", name, parent.Id);
                    AddVersion(file, data);
                    if (Str(attributes, "content_created_at").Length > 0) file.ContentCreated = Str(attributes, "content_created_at");
                }
                if (Str(attributes, "content_modified_at").Length > 0) file.ContentModified = Str(attributes, "content_modified_at");
                Reply(context, 201, new Dictionary<string, object> { { "total_count", 1 }, { "entries", new object[] { Json(file) } } });
                return;
            }
            // files/upload_sessions, files/{id}/upload_sessions: a new session
            if (p[0] == "files" && method == "POST" && (p.Length == 2 && p[1] == "upload_sessions" || p.Length == 3 && p[2] == "upload_sessions"))
            {
                var a = Parse(body);
                var session = new Session { Id = NewToken(24), Size = Convert.ToInt64(a.ContainsKey("file_size") ? a["file_size"] : 0L), Expires = DateTime.UtcNow.AddDays(7) };
                if (p.Length == 3) session.FileId = Live(p[1], "file").Id;
                else
                {
                    session.FolderId = Live(Str(a, "folder_id"), "folder").Id;
                    session.FileName = Str(a, "file_name");
                    if (Children(session.FolderId).Any(c => c.Name == session.FileName)) throw new ApiError(409, "item_name_in_use", "Item with the same name already exists");
                }
                sessions[session.Id] = session;
                Reply(context, 201, SessionJson(session));
                return;
            }
            if (p[0] == "files" && p.Length >= 3 && p[1] == "upload_sessions")
            {
                Session session;
                if (!sessions.TryGetValue(p[2], out session)) throw new ApiError(404, "not_found", "Upload session not found");
                string sub = p.Length > 3 ? p[3] : "";
                if (sub == "" && method == "PUT")
                {
                    string[] range = (context.Request.Headers["Content-Range"] ?? "").Replace("bytes ", "").Split('-', '/');
                    long start = long.Parse(range[0]), end = long.Parse(range[1]);
                    if (end - start + 1 != body.Length || end >= session.Size) throw new ApiError(416, "range_not_satisfiable", "Invalid Content-Range");
                    string sha = Sha1(body);
                    if (context.Request.Headers["Digest"] != "sha=" + sha) throw new ApiError(412, "sha1_mismatch", "Digest does not match the part");
                    session.Parts[start] = body;
                    session.PartIds[start] = NewToken(8).ToUpperInvariant();
                    Reply(context, 200, new Dictionary<string, object> { { "part", PartJson(session, start) } });
                    return;
                }
                if (sub == "" && method == "GET") { Reply(context, 200, SessionJson(session)); return; }
                if (sub == "" && method == "DELETE") { sessions.Remove(session.Id); Reply(context, 204, null); return; }
                if (sub == "parts" && method == "GET")
                {
                    int offset = int.Parse(context.Request.QueryString["offset"] ?? "0"), limit = int.Parse(context.Request.QueryString["limit"] ?? "100");
                    var parts = session.Parts.Keys.Select(k => (object)PartJson(session, k)).ToList();
                    Reply(context, 200, new Dictionary<string, object> { { "entries", parts.Skip(offset).Take(limit).ToList() }, { "offset", offset }, { "limit", limit }, { "total_count", parts.Count } });
                    return;
                }
                if (sub == "commit" && method == "POST")
                {
                    byte[] data = session.Parts.Values.SelectMany(b => b).ToArray();
                    if (data.Length != session.Size) throw new ApiError(400, "upload_incomplete", "Not all parts were uploaded");
                    if (context.Request.Headers["Digest"] != "sha=" + Sha1(data)) throw new ApiError(412, "sha1_mismatch", "Digest does not match the file");
                    var a = Parse(body);
                    Item file;
                    if (session.FileId != null) { file = Live(session.FileId, "file"); CheckEtag(context, file); }
                    else file = Add("file", session.FileName, session.FolderId);
                    AddVersion(file, data);
                    if (a.ContainsKey("attributes") && Str(Dict(a, "attributes"), "content_modified_at").Length > 0)
                        file.ContentModified = Str(Dict(a, "attributes"), "content_modified_at");
                    sessions.Remove(session.Id);
                    Reply(context, 201, new Dictionary<string, object> { { "total_count", 1 }, { "entries", new object[] { Json(file) } } });
                    return;
                }
            }
            throw new ApiError(405, "method_not_allowed", "Method Not Allowed");
        }

        // PUT on an item: its parent (move), name, description, tags, shared link and lock.
        void Update(Item item, Dictionary<string, object> a)
        {
            if (a.ContainsKey("parent"))
            {
                Item parent = Live(Id(Dict(a, "parent"), "id"), "folder");
                if (item.Type == "folder" && Within(parent, item.Id)) throw new ApiError(400, "bad_request", "Cannot move a folder into itself");
                item.ParentId = parent.Id;
            }
            string name = Str(a, "name").Length > 0 ? Str(a, "name") : item.Name;
            if (name != item.Name || a.ContainsKey("parent"))
            {
                if (Children(item.ParentId).Any(c => c != item && c.Name == name)) throw new ApiError(409, "item_name_in_use", "Item with the same name already exists");
                item.Name = name;
            }
            if (a.ContainsKey("description")) item.Description = Str(a, "description");
            if (a.ContainsKey("tags")) item.Tags = ((System.Collections.IEnumerable)a["tags"]).Cast<object>().Select(t => t.ToString()).ToList();
            if (a.ContainsKey("shared_link"))
            {
                var link = a["shared_link"] as Dictionary<string, object>;
                if (link == null) item.Link = null;
                else
                {
                    string access = Str(link, "access").Length > 0 ? Str(link, "access") : "open";
                    var permissions = link.ContainsKey("permissions") ? (Dictionary<string, object>)link["permissions"] : new Dictionary<string, object>();
                    string url = item.Link != null ? (string)item.Link["url"] : baseUrl + "s/" + NewToken(32);
                    item.Link = new Dictionary<string, object> { { "url", url }, { "download_url", item.Type == "file" ? url + "/download" : null },
                        { "access", access }, { "effective_access", access }, { "unshared_at", Str(link, "unshared_at").Length > 0 ? Str(link, "unshared_at") : null },
                        { "is_password_enabled", Str(link, "password").Length > 0 },
                        { "permissions", new Dictionary<string, object> { { "can_download", !permissions.ContainsKey("can_download") || (bool)permissions["can_download"] }, { "can_preview", true } } } };
                }
            }
            if (a.ContainsKey("lock"))
            {
                var l = a["lock"] as Dictionary<string, object>;
                item.Lock = l == null ? null : new Dictionary<string, object> { { "type", "lock" }, { "id", NextId() }, { "created_at", Stamp(DateTime.UtcNow) },
                    { "expires_at", Str(l, "expires_at").Length > 0 ? Str(l, "expires_at") : null }, { "is_download_prevented", l.ContainsKey("is_download_prevented") && (bool)l["is_download_prevented"] } };
            }
            Touch(item);
        }

        // Applies JSON patch operations to a metadata instance; a failed "test" leaves it unchanged.
        static void Patch(Dictionary<string, object> instance, object[] operations)
        {
            var result = new Dictionary<string, object>(instance);
            foreach (Dictionary<string, object> op in operations)
            {
                string path = Key(Str(op, "path"));
                switch (Str(op, "op"))
                {
                    case "add": result[path] = op["value"]; break;
                    case "replace":
                        if (!result.ContainsKey(path)) throw new ApiError(400, "bad_request", "No value at " + path);
                        result[path] = op["value"];
                        break;
                    case "remove": result.Remove(path); break;
                    case "test":
                        if (!result.ContainsKey(path) || !Equals(result[path].ToString(), op["value"].ToString())) throw new ApiError(409, "conflict", "Test failed for " + path);
                        break;
                    case "copy":
                    case "move":
                        string from = Key(Str(op, "from"));
                        if (!result.ContainsKey(from)) throw new ApiError(400, "bad_request", "No value at " + from);
                        result[path] = result[from];
                        if (Str(op, "op") == "move") result.Remove(from);
                        break;
                    default: throw new ApiError(400, "bad_request", "Unknown operation");
                }
            }
            instance.Clear();
            foreach (var pair in result) instance[pair.Key] = pair.Value;
        }

        static string Key(string pointer)
        {
            return pointer.TrimStart('/').Replace("~1", "/").Replace("~0", "~");
        }

        Dictionary<string, object> Instance(Item item, string key)
        {
            string[] st = key.Split('/');
            var result = new Dictionary<string, object>(item.Metadata[key]);
            result["$parent"] = item.Type + "_" + item.Id;
            result["$scope"] = st[0];
            result["$template"] = st[1];
            result["$type"] = st[1] + "-" + Math.Abs(key.GetHashCode()).ToString("x");
            result["$version"] = 0;
            return result;
        }

        Item Add(string type, string name, string parentId)
        {
            if (string.IsNullOrEmpty(name) || name.Contains("/") || name.Contains("\\")) throw new ApiError(400, "bad_request", "Invalid name");
            var item = new Item { Id = NextId(), Type = type, Name = name, ParentId = parentId, Created = DateTime.UtcNow, Modified = DateTime.UtcNow };
            items[item.Id] = item;
            return item;
        }

        Version AddVersion(Item file, byte[] data)
        {
            var v = new Version { Id = NextId(), Data = data, Sha1 = Sha1Hex(data), Created = DateTime.UtcNow };
            file.Versions.Add(v);
            Touch(file);
            return v;
        }

        Item CopyTree(Item source, string parentId, string name, string version)
        {
            Item copy = Add(source.Type, name, parentId);
            copy.Description = source.Description;
            copy.Tags = new List<string>(source.Tags);
            if (source.Type == "file")
            {
                Version v = string.IsNullOrEmpty(version) ? source.Versions.Last() : source.Versions.FirstOrDefault(x => x.Id == version);
                if (v == null) throw new ApiError(404, "not_found", "Version not found");
                AddVersion(copy, v.Data);
            }
            foreach (Item child in Children(source.Id).ToList()) CopyTree(child, copy.Id, child.Name, null);
            return copy;
        }

        void Remove(Item item)
        {
            foreach (Item i in Tree(item).ToList()) items.Remove(i.Id);
        }

        void Touch(Item item)
        {
            item.Etag++;
            item.Modified = DateTime.UtcNow;
        }

        void CheckEtag(HttpListenerContext context, Item item)
        {
            string match = context.Request.Headers["If-Match"];
            if (!string.IsNullOrEmpty(match) && match != item.Etag.ToString()) throw new ApiError(412, "precondition_failed", "The resource has been modified");
        }

        Item Find(string id, string type)
        {
            Item item;
            if (!items.TryGetValue(id, out item) || item.Type != type) throw new ApiError(404, "not_found", "Not Found");
            return item;
        }

        // An item not in the trash; a trashed one answers 404 "trashed".
        Item Live(string id, string type)
        {
            Item item = Find(string.IsNullOrEmpty(id) ? "0" : id, type);
            if (item.TrashedAt != null) throw new ApiError(404, "trashed", "Item is trashed");
            return item;
        }

        IEnumerable<Item> Children(string folderId)
        {
            return items.Values.Where(i => i.ParentId == folderId && i.TrashedAt == null);
        }

        IEnumerable<Item> Tree(Item item)
        {
            yield return item;
            foreach (Item child in items.Values.Where(i => i.ParentId == item.Id).ToList())
                foreach (Item i in Tree(child)) yield return i;
        }

        bool Within(Item item, string folderId)
        {
            for (Item i = item; i != null; i = i.ParentId == null ? null : items[i.ParentId])
                if (i.Id == folderId) return true;
            return false;
        }

        Dictionary<string, object> OffsetPage(List<Item> list, System.Collections.Specialized.NameValueCollection query)
        {
            int limit = int.Parse(query["limit"] ?? "100"), offset = int.Parse(query["offset"] ?? "0");
            return new Dictionary<string, object> { { "entries", list.Skip(offset).Take(limit).Select(i => (object)Json(i)).ToList() },
                { "total_count", list.Count }, { "offset", offset }, { "limit", limit } };
        }

        Dictionary<string, object> Json(Item item)
        {
            var result = new Dictionary<string, object> { { "type", item.Type }, { "id", item.Id }, { "etag", item.Etag.ToString() }, { "name", item.Name },
                { "description", item.Description }, { "created_at", Stamp(item.Created) }, { "modified_at", Stamp(item.Modified) },
                { "content_created_at", item.ContentCreated ?? Stamp(item.Created) }, { "content_modified_at", item.ContentModified ?? Stamp(item.Modified) },
                { "created_by", new Dictionary<string, object> { { "type", "user" }, { "id", userId }, { "login", "standin@localhost" } } },
                { "modified_by", new Dictionary<string, object> { { "type", "user" }, { "id", userId }, { "login", "standin@localhost" } } },
                { "owned_by", new Dictionary<string, object> { { "type", "user" }, { "id", userId }, { "login", "standin@localhost" } } },
                { "parent", item.ParentId == null ? null : new Dictionary<string, object> { { "type", "folder" }, { "id", item.ParentId }, { "name", items.ContainsKey(item.ParentId) ? items[item.ParentId].Name : "" } } },
                { "item_status", item.TrashedAt == null ? "active" : "trashed" }, { "trashed_at", item.TrashedAt }, { "purged_at", null },
                { "shared_link", item.Link }, { "tags", item.Tags.ToArray() }, { "lock", item.Lock } };
            if (item.Type == "file")
            {
                Version v = item.Versions.Last();
                result["size"] = v.Data.LongLength;
                result["sha1"] = v.Sha1;
                result["file_version"] = new Dictionary<string, object> { { "type", "file_version" }, { "id", v.Id }, { "sha1", v.Sha1 } };
            }
            else
            {
                result["size"] = Tree(item).Where(i => i.Type == "file" && i.TrashedAt == null).Sum(i => (long)i.Versions.Last().Data.Length);
                result["sync_state"] = "not_synced";
            }
            return result;
        }

        Dictionary<string, object> VersionJson(Item file, Version v)
        {
            return new Dictionary<string, object> { { "type", "file_version" }, { "id", v.Id }, { "sha1", v.Sha1 }, { "name", file.Name },
                { "size", v.Data.LongLength }, { "created_at", Stamp(v.Created) }, { "modified_at", Stamp(v.Created) },
                { "modified_by", new Dictionary<string, object> { { "type", "user" }, { "id", userId }, { "login", "standin@localhost" } } } };
        }

        Dictionary<string, object> SessionJson(Session s)
        {
            string url = "https://upload.box.com/api/2.0/files/upload_sessions/" + s.Id;
            return new Dictionary<string, object> { { "type", "upload_session" }, { "id", s.Id }, { "session_expires_at", Stamp(s.Expires) },
                { "part_size", PartSize }, { "total_parts", (int)((s.Size + PartSize - 1) / PartSize) }, { "num_parts_processed", s.Parts.Count },
                { "session_endpoints", new Dictionary<string, object> { { "upload_part", url }, { "commit", url + "/commit" }, { "abort", url },
                    { "list_parts", url + "/parts" }, { "status", url }, { "log_event", url + "/log" } } } };
        }

        Dictionary<string, object> PartJson(Session s, long offset)
        {
            return new Dictionary<string, object> { { "part_id", s.PartIds[offset] }, { "offset", offset }, { "size", s.Parts[offset].Length }, { "sha1", Sha1Hex(s.Parts[offset]) } };
        }

        // The parts of a multipart/form-data body by their names.
        static IEnumerable<KeyValuePair<string, byte[]>> Multipart(string contentType, byte[] body)
        {
            int at = (contentType ?? "").IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            if (at < 0) throw new ApiError(400, "bad_request", "Not a multipart body");
            string boundary = contentType.Substring(at + 9).Trim().Trim('"');
            byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            var result = new List<KeyValuePair<string, byte[]>>();
            int start = IndexOf(body, delimiter, 0);
            while (start >= 0)
            {
                int headStart = start + delimiter.Length;
                if (headStart + 2 <= body.Length && body[headStart] == '-' && body[headStart + 1] == '-') break;
                headStart += 2;
                int headEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), headStart);
                int next = IndexOf(body, delimiter, headEnd);
                if (headEnd < 0 || next < 0) break;
                string head = Encoding.UTF8.GetString(body, headStart, headEnd - headStart);
                int dataStart = headEnd + 4, dataEnd = next - 2;
                int n = head.IndexOf("name=\"", StringComparison.OrdinalIgnoreCase);
                string name = n < 0 ? "" : head.Substring(n + 6, head.IndexOf('"', n + 6) - n - 6);
                result.Add(new KeyValuePair<string, byte[]>(name, body.Skip(dataStart).Take(Math.Max(0, dataEnd - dataStart)).ToArray()));
                start = next;
            }
            return result;
        }

        static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = Math.Max(0, from); i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j]) j++;
                if (j == pattern.Length) return i;
            }
            return -1;
        }

        void ServeProxy(TcpListener proxy)
        {
            while (true)
            {
                TcpClient client = proxy.AcceptTcpClient();
                new Thread(() => Forward(client)) { IsBackground = true }.Start();
            }
        }

        // A proxied request: in absolute form (plain HTTP), or a CONNECT tunnel (https, the fixed Box hosts) that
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
            Run("req -x509 -newkey rsa:2048 -nodes -days 30 -subj /CN=api.box.com -keyout \"" + key + "\" -out \"" + cert + "\"");
            Run("pkcs12 -export -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1 -passout pass:box -inkey \"" + key + "\" -in \"" + cert + "\" -out \"" + pfx + "\"");
            return new X509Certificate2(pfx, "box", X509KeyStorageFlags.Exportable);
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

        string NextId()
        {
            return (++nextId).ToString();
        }

        static string Stamp(DateTime time)
        {
            return time.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'");
        }

        static string Sha1(byte[] data)
        {
            using (var sha = SHA1.Create()) return Convert.ToBase64String(sha.ComputeHash(data));
        }

        static string Sha1Hex(byte[] data)
        {
            using (var sha = SHA1.Create()) return BitConverter.ToString(sha.ComputeHash(data)).Replace("-", "").ToLowerInvariant();
        }

        Dictionary<string, object> Parse(byte[] body)
        {
            if (body == null || body.Length == 0) return new Dictionary<string, object>();
            try { return json.Deserialize<Dictionary<string, object>>(Encoding.UTF8.GetString(body)) ?? new Dictionary<string, object>(); }
            catch (Exception) { throw new ApiError(400, "bad_request", "Invalid JSON"); }
        }

        static Dictionary<string, object> Dict(Dictionary<string, object> a, string name)
        {
            object value;
            return a.TryGetValue(name, out value) && value is Dictionary<string, object> ? (Dictionary<string, object>)value : new Dictionary<string, object>();
        }

        static string Id(Dictionary<string, object> a, string name)
        {
            string id = Str(a, name);
            return id.Length > 0 ? id : "0";
        }

        static string Str(Dictionary<string, object> a, string name)
        {
            object value;
            return a.TryGetValue(name, out value) && value != null ? value.ToString() : "";
        }

        static string NewToken(int length)
        {
            const string chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            byte[] random = new byte[length];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(random);
            return new string(random.Select(b => chars[b % chars.Length]).ToArray());
        }

        void Reply(HttpListenerContext context, int status, object body)
        {
            context.Response.StatusCode = status;
            if (body != null)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(json.Serialize(body));
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            context.Response.Close();
        }
    }
}
