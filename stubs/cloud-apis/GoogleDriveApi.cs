// Stand-in for the Google Drive API v3 (www.googleapis.com/drive/v3 and /upload/drive/v3): files and folders with
// their contents and revisions, copies, moves (parents), updates, trash and restore, deletes, permissions, shared drives,
// the account (about), the change log, resumable upload sessions and the export of Google documents (their content as
// it is, in any format asked), kept in memory. Its access token is its own random value, written to
// DATAFOLDER/access-token.txt when it starts; every request but the upload-session PUTs must carry it as
// "Authorization: Bearer <token>". Written from what BlobStorage.DriveClient sends.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;

namespace CloudApis
{
    public class GoogleDriveApi : IApiService
    {
        const string FolderType = "application/vnd.google-apps.folder";
        const long Quota = 15L * 1024 * 1024 * 1024;

        class Revision { public string Id, MimeType, OriginalFilename; public DateTime Modified; public byte[] Data; }
        class Permission { public string Id, Role, Type, Email, Domain; public bool AllowFileDiscovery; }
        class Item
        {
            public string Id, Name, MimeType = "application/octet-stream", Description = "", DriveId, OriginalFilename;
            public List<string> Parents = new List<string>();
            public bool Starred, Trashed, CopyRequiresWriterPermission;
            public DateTime Created, Modified;
            public byte[] Data = new byte[0];
            public List<Revision> Revisions = new List<Revision>();
            public List<Permission> Permissions = new List<Permission>();
            public bool Folder { get { return MimeType == FolderType; } }
        }
        class SharedDrive { public string Id, Name; public DateTime Created; public bool Hidden; public Dictionary<string, bool> Restrictions = new Dictionary<string, bool>(); public List<Permission> Permissions = new List<Permission>(); }
        class Change { public long Seq; public string FileId, DriveId; public bool Removed; public DateTime Time; public bool IsDrive; }
        class Session { public Dictionary<string, object> Metadata; public string FileId; public MemoryStream Data = new MemoryStream(); }

        // A request the stand-in answers with a Drive error.
        class ApiError : Exception
        {
            public int Status; public string Reason;
            public ApiError(int status, string reason, string message) : base(message) { Status = status; Reason = reason; }
        }

        readonly object sync = new object();
        readonly JavaScriptSerializer json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
        readonly Dictionary<string, Item> items = new Dictionary<string, Item>();
        readonly Dictionary<string, SharedDrive> drives = new Dictionary<string, SharedDrive>();
        readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        readonly List<Change> changes = new List<Change>();
        string baseUrl, token, rootId;
        long seq, nextId;

        public void Start(string baseUrl, string dataFolder)
        {
            this.baseUrl = baseUrl;
            token = NewToken(32);
            File.WriteAllText(Path.Combine(dataFolder, "access-token.txt"), token);
            rootId = NewId();
            items[rootId] = new Item { Id = rootId, Name = "My Drive", MimeType = FolderType, Created = DateTime.UtcNow, Modified = DateTime.UtcNow };
        }

        public void Handle(HttpListenerContext context)
        {
            HttpListenerRequest req = context.Request;
            int status = 200;
            object body;
            var headers = new Dictionary<string, string>();
            byte[] raw = null;
            try
            {
                byte[] input;
                using (var ms = new MemoryStream()) { req.InputStream.CopyTo(ms); input = ms.ToArray(); }
                string path = req.Url.AbsolutePath;
                bool sessionPut = req.HttpMethod == "PUT" && path.StartsWith("/upload/") && req.QueryString["upload_id"] != null;
                if (!sessionPut && req.Headers["Authorization"] != "Bearer " + token)
                    throw new ApiError(401, "authError", "Invalid Credentials");
                lock (sync) body = Route(req, path, input, headers, ref status, ref raw);
            }
            catch (ApiError e)
            {
                status = e.Status;
                body = new Dictionary<string, object> { { "error", new Dictionary<string, object> {
                    { "errors", new object[] { new Dictionary<string, object> { { "domain", "global" }, { "reason", e.Reason }, { "message", e.Message } } } },
                    { "code", e.Status }, { "message", e.Message } } } };
            }
            HttpListenerResponse resp = context.Response;
            resp.StatusCode = status;
            if (status == 308) resp.StatusDescription = "Resume Incomplete";
            foreach (var h in headers) resp.AddHeader(h.Key, h.Value);
            byte[] data = raw ?? (body == null ? new byte[0] : Encoding.UTF8.GetBytes(json.Serialize(body)));
            resp.ContentType = raw != null ? "application/octet-stream" : "application/json; charset=UTF-8";
            resp.ContentLength64 = data.Length;
            if (req.HttpMethod != "HEAD") resp.OutputStream.Write(data, 0, data.Length);
            resp.Close();
        }

        object Route(HttpListenerRequest req, string path, byte[] input, Dictionary<string, string> headers, ref int status, ref byte[] raw)
        {
            string m = req.HttpMethod;
            var q = req.QueryString;
            string[] p = path.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            if (p.Length >= 4 && p[0] == "upload" && p[1] == "drive" && p[2] == "v3" && p[3] == "files")
                return Upload(req, m, p.Length > 4 ? p[4] : null, input, headers, ref status);
            if (p.Length < 3 || p[0] != "drive" || p[1] != "v3") throw new ApiError(404, "notFound", "Not Found");
            p = p.Skip(2).ToArray();
            switch (p[0])
            {
                case "about":
                    return About();
                case "changes":
                    if (p.Length == 2 && p[1] == "startPageToken") return new Dictionary<string, object> { { "startPageToken", (seq + 1).ToString() } };
                    return ListChanges(q["pageToken"], q["pageSize"]);
                case "drives":
                    return Drives(m, p, q, input, ref status);
                case "files":
                    break;
                default:
                    throw new ApiError(404, "notFound", "Not Found");
            }
            if (p.Length == 1)
            {
                if (m == "GET") return ListFiles(q);
                if (m == "POST") return ItemJson(Create(Json(input), null, null));
                throw new ApiError(405, "methodNotAllowed", "Method not allowed");
            }
            if (p[1] == "trash" && p.Length == 2 && m == "DELETE")
            {
                foreach (var i in items.Values.Where(x => x.Trashed).ToList()) Remove(i);
                status = 204; return null;
            }
            if (p.Length >= 3 && p[2] == "permissions")
                return Permissions(m, p[1], p.Length > 3 ? p[3] : null, input, ref status);
            Item item = Find(p[1]);
            if (p.Length >= 3 && p[2] == "revisions")
            {
                if (p.Length == 3) return new Dictionary<string, object> { { "kind", "drive#revisionList" }, { "revisions", item.Revisions.Select(RevisionJson).ToArray() } };
                Revision rev = item.Revisions.FirstOrDefault(r => r.Id == p[3]);
                if (rev == null) throw new ApiError(404, "notFound", "Revision not found: " + p[3] + ".");
                if (m == "DELETE") { item.Revisions.Remove(rev); status = 204; return null; }
                if (q["alt"] == "media") { raw = Range(req, rev.Data, headers, ref status); return null; }
                return RevisionJson(rev);
            }
            if (p.Length == 3 && p[2] == "export" && (m == "GET" || m == "HEAD"))
            {
                if (!item.MimeType.StartsWith("application/vnd.google-apps.") || item.Folder) throw new ApiError(403, "fileNotExportable", "Export only supports Docs Editors files.");
                if (string.IsNullOrEmpty(q["mimeType"])) throw new ApiError(400, "required", "Required parameter: mimeType");
                raw = item.Data;
                return null;
            }
            if (p.Length == 3 && p[2] == "copy" && m == "POST")
            {
                var meta = Json(input);
                var copy = Create(meta, item.Data, item);
                return ItemJson(copy);
            }
            if (p.Length == 2)
            {
                switch (m)
                {
                    case "GET":
                        if (q["alt"] == "media")
                        {
                            if (item.Folder) throw new ApiError(403, "fileNotDownloadable", "Only files with binary content can be downloaded.");
                            raw = Range(req, item.Data, headers, ref status);
                            return null;
                        }
                        return ItemJson(item);
                    case "PATCH":
                        Update(item, Json(input), q["addParents"], q["removeParents"]);
                        return ItemJson(item);
                    case "DELETE":
                        Remove(item);
                        status = 204; return null;
                }
            }
            throw new ApiError(404, "notFound", "Not Found");
        }

        // Resumable uploads: POST/PATCH opens a session (its URL in Location), PUTs send the content in ranges.
        object Upload(HttpListenerRequest req, string m, string fileId, byte[] input, Dictionary<string, string> headers, ref int status)
        {
            if (m == "PUT")
            {
                Session s;
                if (!sessions.TryGetValue(req.QueryString["upload_id"], out s)) throw new ApiError(404, "notFound", "Upload session not found.");
                string range = req.Headers["Content-Range"] ?? "";
                long total = -1;
                if (range.StartsWith("bytes "))
                {
                    string spec = range.Substring(6);
                    int slash = spec.IndexOf('/');
                    string t = slash >= 0 ? spec.Substring(slash + 1) : "*";
                    if (t != "*") total = long.Parse(t);
                    string span = slash >= 0 ? spec.Substring(0, slash) : spec;
                    if (span != "*")
                    {
                        long first = long.Parse(span.Split('-')[0]);
                        if (first != s.Data.Length) throw new ApiError(400, "badRequest", "Invalid request. The range does not start at the received length " + s.Data.Length + ".");
                        s.Data.Write(input, 0, input.Length);
                    }
                }
                else
                {
                    s.Data.Write(input, 0, input.Length);
                    total = s.Data.Length;
                }
                if (total >= 0 && s.Data.Length >= total)
                {
                    sessions.Remove(req.QueryString["upload_id"]);
                    Item done;
                    if (s.FileId != null) { done = Find(s.FileId); Update(done, s.Metadata, null, null); SetContent(done, s.Data.ToArray()); }
                    else done = Create(s.Metadata, s.Data.ToArray(), null);
                    status = 200;
                    return ItemJson(done);
                }
                status = 308;
                if (s.Data.Length > 0) headers["Range"] = "bytes=0-" + (s.Data.Length - 1);
                return null;
            }
            if (req.QueryString["uploadType"] != "resumable") throw new ApiError(400, "badRequest", "Only uploadType=resumable is served.");
            if (fileId != null) Find(fileId);
            var meta = Json(input);
            if (!meta.ContainsKey("mimeType") && !string.IsNullOrEmpty(req.Headers["X-Upload-Content-Type"])) meta["mimeType"] = req.Headers["X-Upload-Content-Type"];
            string id = NewToken(16);
            sessions[id] = new Session { Metadata = meta, FileId = fileId };
            headers["Location"] = baseUrl + "upload/drive/v3/files?uploadType=resumable&upload_id=" + id;
            return null;
        }

        object Permissions(string m, string fileId, string permissionId, byte[] input, ref int status)
        {
            List<Permission> list = PermissionList(fileId);
            if (permissionId == null)
            {
                if (m == "GET") return new Dictionary<string, object> { { "kind", "drive#permissionList" }, { "permissions", list.Select(PermissionJson).ToArray() } };
                var body = Json(input);
                var perm = new Permission
                {
                    Id = NewId(), Role = Str(body, "role", "reader"), Type = Str(body, "type", "user"),
                    Email = Str(body, "emailAddress", null), Domain = Str(body, "domain", null),
                    AllowFileDiscovery = body.ContainsKey("allowFileDiscovery") && (bool)body["allowFileDiscovery"]
                };
                if ((perm.Type == "user" || perm.Type == "group") && string.IsNullOrEmpty(perm.Email))
                    throw new ApiError(400, "invalidSharingRequest", "The permission emailAddress field is required for this type.");
                list.Add(perm);
                Touched(fileId);
                return PermissionJson(perm);
            }
            Permission found = list.FirstOrDefault(x => x.Id == permissionId);
            if (found == null) throw new ApiError(404, "notFound", "Permission not found: " + permissionId + ".");
            if (m == "DELETE") { list.Remove(found); status = 204; return null; }
            if (m == "PATCH") { var body = Json(input); if (body.ContainsKey("role")) found.Role = (string)body["role"]; }
            return PermissionJson(found);
        }

        List<Permission> PermissionList(string id)
        {
            SharedDrive d;
            if (drives.TryGetValue(id, out d)) return d.Permissions;
            return Find(id).Permissions;
        }

        object Drives(string m, string[] p, System.Collections.Specialized.NameValueCollection q, byte[] input, ref int status)
        {
            if (p.Length == 1)
            {
                if (m == "GET") return new Dictionary<string, object> { { "kind", "drive#driveList" }, { "drives", drives.Values.Select(DriveJson).ToArray() } };
                if (string.IsNullOrEmpty(q["requestId"])) throw new ApiError(400, "badRequest", "Missing required parameter requestId.");
                var body = Json(input);
                var d = new SharedDrive { Id = "0A" + NewToken(10), Name = Str(body, "name", "Untitled"), Created = DateTime.UtcNow };
                d.Permissions.Add(new Permission { Id = "owner", Role = "organizer", Type = "user", Email = "tester@example.test" });
                drives[d.Id] = d;
                changes.Add(new Change { Seq = ++seq, DriveId = d.Id, Time = DateTime.UtcNow, IsDrive = true });
                return DriveJson(d);
            }
            SharedDrive drive;
            if (!drives.TryGetValue(p[1], out drive)) throw new ApiError(404, "notFound", "Shared drive not found: " + p[1]);
            if (p.Length == 3 && m == "POST") { drive.Hidden = p[2] == "hide"; return DriveJson(drive); }
            switch (m)
            {
                case "DELETE":
                    drives.Remove(drive.Id); status = 204; return null;
                case "PATCH":
                    var body = Json(input);
                    if (body.ContainsKey("name")) drive.Name = (string)body["name"];
                    if (body.ContainsKey("restrictions"))
                        foreach (var r in (Dictionary<string, object>)body["restrictions"]) drive.Restrictions[r.Key] = (bool)r.Value;
                    return DriveJson(drive);
                default:
                    return DriveJson(drive);
            }
        }

        object ListFiles(System.Collections.Specialized.NameValueCollection q)
        {
            string query = q["q"];
            IEnumerable<Item> all = items.Values.Where(i => i.Id != rootId).OrderBy(i => i.Name, StringComparer.Ordinal);
            if (q["corpora"] == "drive") all = all.Where(i => i.DriveId == q["driveId"]);
            if (!string.IsNullOrEmpty(query)) all = all.Where(i => Matches(i, query));
            var list = all.ToList();
            int start = string.IsNullOrEmpty(q["pageToken"]) ? 0 : int.Parse(q["pageToken"]);
            int size = string.IsNullOrEmpty(q["pageSize"]) ? 100 : int.Parse(q["pageSize"]);
            var result = new Dictionary<string, object> { { "kind", "drive#fileList" }, { "incompleteSearch", false },
                { "files", list.Skip(start).Take(size).Select(ItemJson).ToArray() } };
            if (start + size < list.Count) result["nextPageToken"] = (start + size).ToString();
            return result;
        }

        // The q language, as far as the engine writes it: 'ID' in parents, mimeType/name (!)= 'X', trashed = B,
        // joined with and/or and parentheses.
        bool Matches(Item i, string query)
        {
            query = query.Trim();
            List<string> parts = SplitTop(query, " or ");
            if (parts.Count > 1) return parts.Any(x => Matches(i, x));
            parts = SplitTop(query, " and ");
            if (parts.Count > 1) return parts.All(x => Matches(i, x));
            if (query.StartsWith("(") && query.EndsWith(")")) return Matches(i, query.Substring(1, query.Length - 2));
            if (query.EndsWith(" in parents")) return i.Parents.Contains(Resolve(Unquote(query.Substring(0, query.Length - 11))));
            string[] ops = { "!=", "=", "contains" };
            foreach (string op in ops)
            {
                int at = query.IndexOf(" " + op + " ");
                if (at < 0) continue;
                string field = query.Substring(0, at).Trim(), value = Unquote(query.Substring(at + op.Length + 2));
                string actual = field == "mimeType" ? i.MimeType : field == "name" ? i.Name : field == "trashed" ? (i.Trashed ? "true" : "false") : field == "starred" ? (i.Starred ? "true" : "false") : null;
                if (actual == null) throw new ApiError(400, "invalid", "Invalid Value");
                return op == "=" ? actual == value : op == "!=" ? actual != value : actual.Contains(value);
            }
            throw new ApiError(400, "invalid", "Invalid Value");
        }

        static List<string> SplitTop(string s, string sep)
        {
            var parts = new List<string>();
            int depth = 0, last = 0; bool quoted = false;
            for (int k = 0; k < s.Length; k++)
            {
                char c = s[k];
                if (c == '\'') quoted = !quoted;
                else if (!quoted && c == '(') depth++;
                else if (!quoted && c == ')') depth--;
                else if (!quoted && depth == 0 && string.CompareOrdinal(s, k, sep, 0, sep.Length) == 0)
                { parts.Add(s.Substring(last, k - last)); last = k + sep.Length; k += sep.Length - 1; }
            }
            parts.Add(s.Substring(last));
            return parts;
        }

        static string Unquote(string s) { s = s.Trim(); return s.Length >= 2 && s[0] == '\'' && s[s.Length - 1] == '\'' ? s.Substring(1, s.Length - 2).Replace("\\'", "'") : s; }

        object ListChanges(string pageToken, string pageSize)
        {
            long from;
            if (!long.TryParse(pageToken, out from)) throw new ApiError(400, "invalid", "Invalid Value");
            int size = string.IsNullOrEmpty(pageSize) ? 100 : int.Parse(pageSize);
            var list = changes.Where(c => c.Seq >= from).OrderBy(c => c.Seq).ToList();
            var page = list.Take(size).ToList();
            var result = new Dictionary<string, object> { { "kind", "drive#changeList" }, { "changes", page.Select(c => (object)new Dictionary<string, object> {
                { "kind", "drive#change" }, { "changeType", c.IsDrive ? "drive" : "file" }, { "removed", c.Removed }, { "time", Time(c.Time) },
                { c.IsDrive ? "driveId" : "fileId", c.IsDrive ? c.DriveId : c.FileId } }).ToArray() } };
            if (list.Count > size) result["nextPageToken"] = page[page.Count - 1].Seq + 1 + "";
            else result["newStartPageToken"] = (seq + 1).ToString();
            return result;
        }

        object About()
        {
            long usage = items.Values.Sum(i => (long)i.Data.Length), trash = items.Values.Where(i => i.Trashed).Sum(i => (long)i.Data.Length);
            return new Dictionary<string, object> { { "kind", "drive#about" }, { "canCreateDrives", true },
                { "user", new Dictionary<string, object> { { "displayName", "Stand-in Tester" }, { "emailAddress", "tester@example.test" }, { "permissionId", "owner" } } },
                { "storageQuota", new Dictionary<string, object> { { "limit", Quota.ToString() }, { "usage", usage.ToString() }, { "usageInDrive", usage.ToString() }, { "usageInDriveTrash", trash.ToString() } } } };
        }

        Item Create(Dictionary<string, object> meta, byte[] data, Item copyOf)
        {
            var i = new Item { Id = NewId(), Created = DateTime.UtcNow, Modified = DateTime.UtcNow };
            if (copyOf != null) { i.Name = "Copy of " + copyOf.Name; i.MimeType = copyOf.MimeType; i.Description = copyOf.Description; i.Parents.AddRange(copyOf.Parents); i.DriveId = copyOf.DriveId; }
            i.Name = Str(meta, "name", i.Name ?? "Untitled");
            i.MimeType = Str(meta, "mimeType", i.MimeType);
            i.Description = Str(meta, "description", i.Description);
            i.Starred = meta.ContainsKey("starred") && (bool)meta["starred"];
            if (meta.ContainsKey("modifiedTime")) i.Modified = DateTime.Parse((string)meta["modifiedTime"]).ToUniversalTime();
            if (meta.ContainsKey("createdTime")) i.Created = DateTime.Parse((string)meta["createdTime"]).ToUniversalTime();
            if (meta.ContainsKey("parents"))
            {
                i.Parents.Clear();
                foreach (object pid in (System.Collections.ArrayList)meta["parents"]) i.Parents.Add(Find((string)pid).Id);
            }
            if (i.Parents.Count == 0) i.Parents.Add(rootId);
            Item parent = items[i.Parents[0]];
            if (!parent.Folder) throw new ApiError(400, "invalidParent", "The parent is not a folder: " + parent.Id);
            if (parent.DriveId != null) i.DriveId = parent.DriveId;
            items[i.Id] = i;
            if (!i.Folder) { i.OriginalFilename = i.Name; SetContent(i, data ?? new byte[0]); }
            Touched(i.Id);
            return i;
        }

        void SetContent(Item i, byte[] data)
        {
            i.Data = data;
            i.Modified = DateTime.UtcNow;
            i.Revisions.Add(new Revision { Id = NewId(), MimeType = i.MimeType, OriginalFilename = i.Name, Modified = i.Modified, Data = data });
            Touched(i.Id);
        }

        void Update(Item i, Dictionary<string, object> meta, string addParents, string removeParents)
        {
            if (meta.ContainsKey("name")) i.Name = (string)meta["name"];
            if (meta.ContainsKey("mimeType") && !string.IsNullOrEmpty((string)meta["mimeType"])) i.MimeType = (string)meta["mimeType"];
            if (meta.ContainsKey("description")) i.Description = (string)meta["description"];
            if (meta.ContainsKey("starred")) i.Starred = (bool)meta["starred"];
            if (meta.ContainsKey("trashed")) i.Trashed = (bool)meta["trashed"];
            if (meta.ContainsKey("copyRequiresWriterPermission")) i.CopyRequiresWriterPermission = (bool)meta["copyRequiresWriterPermission"];
            if (meta.ContainsKey("modifiedTime")) i.Modified = DateTime.Parse((string)meta["modifiedTime"]).ToUniversalTime();
            else i.Modified = DateTime.UtcNow;
            if (!string.IsNullOrEmpty(removeParents))
                foreach (string pid in removeParents.Split(',')) i.Parents.Remove(Resolve(pid));
            if (!string.IsNullOrEmpty(addParents))
                foreach (string pid in addParents.Split(','))
                {
                    Item parent = Find(pid);
                    if (!parent.Folder) throw new ApiError(400, "invalidParent", "The parent is not a folder: " + pid);
                    if (!i.Parents.Contains(parent.Id)) i.Parents.Add(parent.Id);
                }
            Touched(i.Id);
        }

        void Remove(Item i)
        {
            foreach (var child in items.Values.Where(x => x.Parents.Contains(i.Id)).ToList())
            {
                child.Parents.Remove(i.Id);
                if (child.Parents.Count == 0) Remove(child);
            }
            items.Remove(i.Id);
            changes.Add(new Change { Seq = ++seq, FileId = i.Id, Removed = true, Time = DateTime.UtcNow });
        }

        void Touched(string id)
        {
            if (items.ContainsKey(id)) changes.Add(new Change { Seq = ++seq, FileId = id, Time = DateTime.UtcNow });
        }

        byte[] Range(HttpListenerRequest req, byte[] data, Dictionary<string, string> headers, ref int status)
        {
            string range = req.Headers["Range"];
            if (string.IsNullOrEmpty(range) || !range.StartsWith("bytes=")) return data;
            string[] se = range.Substring(6).Split('-');
            long start = se[0].Length > 0 ? long.Parse(se[0]) : 0, end = se.Length > 1 && se[1].Length > 0 ? long.Parse(se[1]) : data.Length - 1;
            if (start >= data.Length && data.Length > 0) throw new ApiError(416, "rangeNotSatisfiable", "Requested range not satisfiable");
            end = Math.Min(end, data.Length - 1);
            status = 206;
            headers["Content-Range"] = "bytes " + start + "-" + end + "/" + data.Length;
            return data.Skip((int)start).Take((int)Math.Max(0, end - start + 1)).ToArray();
        }

        string Resolve(string id) { return id == "root" ? rootId : id; }

        Item Find(string id)
        {
            Item i;
            if (!items.TryGetValue(Resolve(id), out i)) throw new ApiError(404, "notFound", "File not found: " + id + ".");
            return i;
        }

        object ItemJson(Item i)
        {
            var o = new Dictionary<string, object> { { "kind", "drive#file" }, { "id", i.Id }, { "name", i.Name }, { "mimeType", i.MimeType },
                { "description", i.Description }, { "starred", i.Starred }, { "trashed", i.Trashed }, { "viewedByMe", true },
                { "copyRequiresWriterPermission", i.CopyRequiresWriterPermission },
                { "parents", i.Parents.ToArray() }, { "createdTime", Time(i.Created) }, { "modifiedTime", Time(i.Modified) },
                { "webViewLink", baseUrl + "file/d/" + i.Id + "/view" }, { "iconLink", baseUrl + "icons/" + (i.Folder ? "folder" : "file") + ".png" },
                { "owners", new object[] { new Dictionary<string, object> { { "displayName", "Stand-in Tester" }, { "emailAddress", "tester@example.test" } } } } };
            if (i.DriveId != null) o["driveId"] = i.DriveId;
            if (!i.Folder)
            {
                o["size"] = i.Data.Length.ToString();
                o["md5Checksum"] = Md5(i.Data);
                o["originalFilename"] = i.OriginalFilename;
                int dot = i.Name.IndexOf('.');
                if (dot >= 0) o["fullFileExtension"] = i.Name.Substring(dot + 1);
            }
            return o;
        }

        object RevisionJson(Revision r)
        {
            return new Dictionary<string, object> { { "kind", "drive#revision" }, { "id", r.Id }, { "mimeType", r.MimeType }, { "modifiedTime", Time(r.Modified) },
                { "originalFilename", r.OriginalFilename }, { "md5Checksum", Md5(r.Data) }, { "size", r.Data.Length.ToString() } };
        }

        static object PermissionJson(Permission p)
        {
            var o = new Dictionary<string, object> { { "kind", "drive#permission" }, { "id", p.Id }, { "role", p.Role }, { "type", p.Type } };
            if (p.Email != null) o["emailAddress"] = p.Email;
            if (p.Domain != null) o["domain"] = p.Domain;
            if (p.Type == "domain" || p.Type == "anyone") o["allowFileDiscovery"] = p.AllowFileDiscovery;
            return o;
        }

        static object DriveJson(SharedDrive d)
        {
            var restrictions = new Dictionary<string, object>();
            foreach (string r in new[] { "adminManagedRestrictions", "copyRequiresWriterPermission", "domainUsersOnly", "driveMembersOnly" })
                restrictions[r] = d.Restrictions.ContainsKey(r) && d.Restrictions[r];
            return new Dictionary<string, object> { { "kind", "drive#drive" }, { "id", d.Id }, { "name", d.Name }, { "createdTime", Time(d.Created) }, { "hidden", d.Hidden },
                { "restrictions", restrictions },
                { "capabilities", new Dictionary<string, object> { { "canAddChildren", true }, { "canManageMembers", true }, { "canRenameDrive", true }, { "canDeleteDrive", true }, { "canShare", true } } } };
        }

        Dictionary<string, object> Json(byte[] input)
        {
            if (input.Length == 0) return new Dictionary<string, object>();
            try { return json.Deserialize<Dictionary<string, object>>(Encoding.UTF8.GetString(input)) ?? new Dictionary<string, object>(); }
            catch (ArgumentException) { throw new ApiError(400, "parseError", "Parse Error"); }
            catch (InvalidOperationException) { throw new ApiError(400, "parseError", "Parse Error"); }
        }

        static string Str(Dictionary<string, object> d, string key, string fallback) { object v; return d.TryGetValue(key, out v) && v is string && ((string)v).Length > 0 ? (string)v : fallback; }
        static string Time(DateTime t) { return t.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'"); }
        static string Md5(byte[] data) { using (var md5 = MD5.Create()) return BitConverter.ToString(md5.ComputeHash(data)).Replace("-", "").ToLowerInvariant(); }
        string NewId() { return "1" + (++nextId).ToString("x4") + NewToken(12); }

        static string NewToken(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            var bytes = new byte[length];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(bytes);
            return new string(bytes.Select(b => chars[b % chars.Length]).ToArray());
        }
    }
}
