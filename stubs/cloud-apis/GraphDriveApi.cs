// Stand-in for the Microsoft Graph v1.0 drive and sites API (graph.microsoft.com/v1.0): the user's OneDrive and the
// SharePoint sites with their document libraries (drives), drive items addressed by id or path, children, upload of
// empty files and resumable upload sessions, downloads, copies (with a monitor URL), moves and updates, deletes,
// sharing links, search and the delta (changes) feed, kept in memory. It starts with one personal drive and a root site
// ("root") holding two document libraries and one subsite. Its access token is its own random value, written to
// DATAFOLDER/access-token.txt when it starts; every request but the upload-session and copy-monitor URLs must carry it
// as "Authorization: Bearer <token>". Written from what BlobStorage.OneDriveClient and BlobStorage.CoreClient send.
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
    public class GraphDriveApi : IApiService
    {
        const long Quota = 1024L * 1024 * 1024;

        class Item
        {
            public string Id, Name, ParentId, Description = "", ETag;
            public bool Folder;
            public byte[] Data = new byte[0];
            public DateTime Created, Modified, ClientCreated, ClientModified;
        }
        class Drive
        {
            public string Id, Name, Description = "", DriveType, OwnerId, OwnerName, RootId, SiteId;
            public Dictionary<string, Item> Items = new Dictionary<string, Item>();
            public List<KeyValuePair<long, Item>> Changes = new List<KeyValuePair<long, Item>>();
        }
        class Site { public string Id, Name, DisplayName, WebUrl, ParentId; }
        class Session { public Drive Drive; public string ParentId, Name, ReplaceId, Conflict; public MemoryStream Data = new MemoryStream(); public DateTime Expires; }

        // A request the stand-in answers with a Graph error.
        class ApiError : Exception
        {
            public int Status; public string Code;
            public ApiError(int status, string code, string message) : base(message) { Status = status; Code = code; }
        }

        readonly object sync = new object();
        readonly JavaScriptSerializer json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
        readonly Dictionary<string, Drive> drives = new Dictionary<string, Drive>();
        readonly Dictionary<string, Site> sites = new Dictionary<string, Site>();
        readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        readonly Dictionary<string, string> copies = new Dictionary<string, string>();
        string baseUrl, token, personalId;
        long seq, nextId;

        public void Start(string baseUrl, string dataFolder)
        {
            this.baseUrl = baseUrl;
            token = NewToken(32);
            File.WriteAllText(Path.Combine(dataFolder, "access-token.txt"), token);
            personalId = NewDrive("OneDrive", "personal", "user-1", "Stand-in Tester", null).Id;
            sites["root"] = new Site { Id = "example.sharepoint.test,site-root,web-root", Name = "root", DisplayName = "Communication site", WebUrl = "https://example.sharepoint.test" };
            sites["team"] = new Site { Id = "example.sharepoint.test,site-team,web-team", Name = "team", DisplayName = "Team", WebUrl = "https://example.sharepoint.test/sites/team", ParentId = sites["root"].Id };
            NewDrive("Documents", "documentLibrary", "group-1", "Site owners", sites["root"].Id);
            NewDrive("Archive", "documentLibrary", "group-1", "Site owners", sites["root"].Id);
            NewDrive("Documents", "documentLibrary", "group-2", "Team owners", sites["team"].Id);
        }

        Drive NewDrive(string name, string type, string ownerId, string ownerName, string siteId)
        {
            var d = new Drive { Id = "b!" + NewToken(20), Name = name, DriveType = type, OwnerId = ownerId, OwnerName = ownerName, SiteId = siteId };
            var root = new Item { Id = NewId(), Name = "root", Folder = true, Created = DateTime.UtcNow, Modified = DateTime.UtcNow };
            root.ETag = NewToken(8);
            d.RootId = root.Id;
            d.Items[root.Id] = root;
            drives[d.Id] = d;
            return d;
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
                string rawUrl = req.RawUrl;
                int qs = rawUrl.IndexOf('?');
                string path = Uri.UnescapeDataString(qs >= 0 ? rawUrl.Substring(0, qs) : rawUrl);
                var query = new Dictionary<string, string>();
                if (qs >= 0)
                    foreach (string pair in rawUrl.Substring(qs + 1).Split('&').Where(x => x.Length > 0))
                    {
                        int eq = pair.IndexOf('=');
                        query[Uri.UnescapeDataString(eq >= 0 ? pair.Substring(0, eq) : pair)] = eq >= 0 ? Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' ')) : "";
                    }
                lock (sync)
                {
                    if (path.StartsWith("/upload/")) body = Upload(req, path.Substring(8), input, headers, ref status);
                    else if (path.StartsWith("/monitor/")) body = Monitor(path.Substring(9));
                    else
                    {
                        if (req.Headers["Authorization"] != "Bearer " + token) throw new ApiError(401, "unauthenticated", "Unauthorized: the access token is missing or not valid.");
                        if (!path.StartsWith("/v1.0/")) throw new ApiError(400, "invalidRequest", "Invalid API version.");
                        body = Route(req, path.Substring(5), query, input, headers, ref status, ref raw);
                    }
                }
            }
            catch (ApiError e)
            {
                status = e.Status;
                body = new Dictionary<string, object> { { "error", new Dictionary<string, object> { { "code", e.Code }, { "message", e.Message } } } };
            }
            HttpListenerResponse resp = context.Response;
            resp.StatusCode = status;
            foreach (var h in headers) resp.AddHeader(h.Key, h.Value);
            byte[] data = raw ?? (body == null ? new byte[0] : Encoding.UTF8.GetBytes(json.Serialize(body)));
            resp.ContentType = raw != null ? "application/octet-stream" : "application/json";
            resp.ContentLength64 = data.Length;
            resp.OutputStream.Write(data, 0, data.Length);
            resp.Close();
        }

        object Route(HttpListenerRequest req, string path, Dictionary<string, string> query, byte[] input, Dictionary<string, string> headers, ref int status, ref byte[] raw)
        {
            string m = req.HttpMethod;
            string[] seg = path.Trim('/').Split('/');
            Drive drive = null;
            int used;
            if (seg[0] == "me" || seg[0] == "users")
            {
                used = seg[0] == "me" ? 1 : 2;
                if (seg.Length > used && seg[used] == "drives") return Page(drives.Values.Where(d => d.Id == personalId).Select(DriveJson), query, req);
                if (seg.Length > used + 1 && seg[used] == "drive" && seg[used + 1] == "sharedWithMe") return Page(new object[0], query, req);
                if (seg.Length <= used || seg[used] != "drive") throw new ApiError(400, "invalidRequest", "Unsupported segment.");
                drive = drives[personalId];
                used++;
            }
            else if (seg[0] == "drives")
            {
                if (seg.Length == 1) return Page(drives.Values.Select(DriveJson), query, req);
                if (!drives.TryGetValue(seg[1], out drive)) throw new ApiError(404, "itemNotFound", "The drive could not be found.");
                used = 2;
            }
            else if (seg[0] == "sites")
            {
                if (seg.Length == 1) return Page(sites.Values.Where(s => !query.ContainsKey("search") || query["search"] == "" || s.DisplayName.IndexOf(query["search"], StringComparison.OrdinalIgnoreCase) >= 0).Select(SiteJson), query, req);
                Site site = sites.Values.FirstOrDefault(s => s.Id == seg[1] || (seg[1] == "root" && s.Name == "root"));
                if (site == null) throw new ApiError(404, "itemNotFound", "The site could not be found.");
                if (seg.Length == 2) return SiteJson(site);
                if (seg[2] == "sites") return Page(sites.Values.Where(s => s.ParentId == site.Id).Select(SiteJson), query, req);
                if (seg[2] == "drives") return Page(drives.Values.Where(d => d.SiteId == site.Id).Select(DriveJson), query, req);
                if (seg[2] != "drive") throw new ApiError(400, "invalidRequest", "Unsupported segment.");
                drive = drives.Values.First(d => d.SiteId == site.Id);
                used = 3;
            }
            else throw new ApiError(400, "invalidRequest", "Unsupported segment " + seg[0] + ".");

            string rest = "/" + string.Join("/", seg.Skip(used));
            if (rest == "/") return DriveJson(drive);
            return ItemRoute(req, drive, rest, query, input, headers, ref status, ref raw);
        }

        // rest: /root or /items/{id} or /special/{name}, then an optional :/relative/path: part, then an optional /action.
        object ItemRoute(HttpListenerRequest req, Drive drive, string rest, Dictionary<string, string> query, byte[] input, Dictionary<string, string> headers, ref int status, ref byte[] raw)
        {
            string m = req.HttpMethod;
            Item baseItem;
            string tail;
            if (rest.StartsWith("/root")) { baseItem = drive.Items[drive.RootId]; tail = rest.Substring(5); }
            else if (rest.StartsWith("/special/")) { baseItem = drive.Items[drive.RootId]; tail = rest.Substring(9); int cut = tail.IndexOfAny(new[] { '/', ':' }); tail = cut >= 0 ? tail.Substring(cut) : ""; }
            else if (rest.StartsWith("/items/"))
            {
                string after = rest.Substring(7);
                int cut = after.IndexOfAny(new[] { '/', ':' });
                string id = cut >= 0 ? after.Substring(0, cut) : after;
                tail = cut >= 0 ? after.Substring(cut) : "";
                if (id == "root") id = drive.RootId;
                if (!drive.Items.TryGetValue(id, out baseItem)) throw new ApiError(404, "itemNotFound", "The resource could not be found.");
            }
            else throw new ApiError(400, "invalidRequest", "Unsupported segment.");

            string relative = null;
            if (tail.StartsWith(":"))
            {
                int end = tail.IndexOf(':', 1);
                relative = end > 0 ? tail.Substring(1, end - 1) : tail.Substring(1);
                tail = end > 0 ? tail.Substring(end + 1) : "";
            }
            string action = tail.Trim('/');

            // Requests that name an item which may not exist yet: an upload to a path.
            if (relative != null && (action == "createUploadSession" || (action == "content" && m == "PUT")))
            {
                string parentPath = relative.Contains("/") ? relative.Substring(0, relative.TrimEnd('/').LastIndexOf('/')) : "";
                string name = relative.TrimEnd('/').Substring(relative.TrimEnd('/').LastIndexOf('/') + 1);
                Item parent = Walk(drive, baseItem, parentPath);
                Item existing = drive.Items.Values.FirstOrDefault(x => x.ParentId == parent.Id && x.Name == name);
                string conflict = query.ContainsKey("@microsoft.graph.conflictBehavior") ? query["@microsoft.graph.conflictBehavior"] : "replace";
                if (action == "createUploadSession")
                {
                    var meta = Json(input);
                    var item = meta.ContainsKey("item") ? (Dictionary<string, object>)meta["item"] : new Dictionary<string, object>();
                    if (item.ContainsKey("@microsoft.graph.conflictBehavior")) conflict = (string)item["@microsoft.graph.conflictBehavior"];
                    string ifMatch = req.Headers["If-Match"];
                    if (existing != null && !string.IsNullOrEmpty(ifMatch) && ifMatch != existing.ETag) throw new ApiError(412, "preconditionFailed", "The resource has changed since the caller last read it.");
                    var s = new Session { Drive = drive, ParentId = parent.Id, Name = name, Conflict = conflict, Expires = DateTime.UtcNow.AddHours(1) };
                    string sid = NewToken(24);
                    sessions[sid] = s;
                    return new Dictionary<string, object> { { "uploadUrl", baseUrl + "upload/" + sid }, { "expirationDateTime", Time(s.Expires) }, { "nextExpectedRanges", new[] { "0-" } } };
                }
                Item saved = Save(drive, parent.Id, name, conflict, input, null);
                status = existing == null ? 201 : 200;
                return ItemJson(drive, saved);
            }

            Item target = relative != null ? Walk(drive, baseItem, relative) : baseItem;
            if (action.StartsWith("search("))
            {
                string q = action.Substring(7).TrimEnd(')');
                if (q.StartsWith("q='")) q = q.Substring(3, q.Length - 4);
                return Page(drive.Items.Values.Where(x => x.Id != drive.RootId && IsUnder(drive, x, target) && x.Name.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0)
                    .OrderBy(x => x.Name, StringComparer.Ordinal).Select(x => ItemJson(drive, x)), query, req);
            }
            switch (action)
            {
                case "":
                    if (m == "GET") return ItemJson(drive, target);
                    if (m == "DELETE")
                    {
                        if (target.Id == drive.RootId) throw new ApiError(403, "accessDenied", "The root cannot be deleted.");
                        Delete(drive, target);
                        status = 204; return null;
                    }
                    if (m == "PATCH") return ItemJson(drive, Patch(req, drive, target, Json(input)));
                    break;
                case "children":
                    if (!target.Folder) throw new ApiError(400, "invalidRequest", "The item is not a folder.");
                    if (m == "GET") return Page(drive.Items.Values.Where(x => x.ParentId == target.Id).OrderBy(x => x.Name, StringComparer.Ordinal).Select(x => ItemJson(drive, x)), query, req);
                    if (m == "POST")
                    {
                        var meta = Json(input);
                        string name = Str(meta, "name", null);
                        if (name == null) throw new ApiError(400, "invalidRequest", "The name is missing.");
                        string conflict = Str(meta, "@microsoft.graph.conflictBehavior", "fail");
                        Item folder = Save(drive, target.Id, name, conflict, null, meta);
                        status = 201;
                        return ItemJson(drive, folder);
                    }
                    break;
                case "content":
                    if (m == "GET")
                    {
                        if (target.Folder) throw new ApiError(400, "invalidRequest", "A folder has no content.");
                        raw = Range(req, target.Data, headers, ref status);
                        return null;
                    }
                    if (m == "PUT")
                    {
                        target.Data = input; Touch(drive, target);
                        return ItemJson(drive, target);
                    }
                    break;
                case "createUploadSession":
                    {
                        string ifMatch = req.Headers["If-Match"];
                        if (!string.IsNullOrEmpty(ifMatch) && ifMatch != target.ETag) throw new ApiError(412, "preconditionFailed", "The resource has changed since the caller last read it.");
                        var s = new Session { Drive = drive, ParentId = target.ParentId, Name = target.Name, ReplaceId = target.Id, Conflict = "replace", Expires = DateTime.UtcNow.AddHours(1) };
                        string sid = NewToken(24);
                        sessions[sid] = s;
                        return new Dictionary<string, object> { { "uploadUrl", baseUrl + "upload/" + sid }, { "expirationDateTime", Time(s.Expires) }, { "nextExpectedRanges", new[] { "0-" } } };
                    }
                case "copy":
                    {
                        var meta = Json(input);
                        Drive toDrive = drive;
                        Item parent = drive.Items[target.ParentId ?? drive.RootId];
                        if (meta.ContainsKey("parentReference"))
                        {
                            var pr = (Dictionary<string, object>)meta["parentReference"];
                            if (pr.ContainsKey("driveId") && !drives.TryGetValue((string)pr["driveId"], out toDrive)) throw new ApiError(404, "itemNotFound", "The target drive could not be found.");
                            if (pr.ContainsKey("id") && !toDrive.Items.TryGetValue((string)pr["id"], out parent)) throw new ApiError(404, "itemNotFound", "The target folder could not be found.");
                        }
                        Item copy = CopyTree(drive, target, toDrive, parent.Id, Str(meta, "name", target.Name), Str(meta, "@microsoft.graph.conflictBehavior", "fail"));
                        string mid = NewToken(16);
                        copies[mid] = copy.Id;
                        headers["Location"] = baseUrl + "monitor/" + mid;
                        status = 202;
                        return null;
                    }
                case "createLink":
                    {
                        var meta = Json(input);
                        string type = Str(meta, "type", "view"), scope = Str(meta, "scope", "anonymous");
                        return new Dictionary<string, object> { { "id", NewToken(10) }, { "roles", new[] { type == "view" ? "read" : "write" } },
                            { "link", new Dictionary<string, object> { { "type", type }, { "scope", scope }, { "webUrl", baseUrl + "s/" + target.Id + "/" + type + "/" + scope } } } };
                    }
                case "delta":
                    return Delta(drive, query);
            }
            throw new ApiError(400, "invalidRequest", "Unsupported request " + m + " " + action + ".");
        }

        object Delta(Drive drive, Dictionary<string, string> query)
        {
            string tokenValue = query.ContainsKey("token") ? query["token"] : "";
            IEnumerable<object> value;
            if (tokenValue == "latest") value = new object[0];
            else if (tokenValue == "") value = drive.Items.Values.Where(x => x.Id != drive.RootId).OrderBy(x => x.Name, StringComparer.Ordinal).Select(x => ItemJson(drive, x));
            else
            {
                long from;
                if (!long.TryParse(tokenValue, out from)) throw new ApiError(410, "resyncRequired", "The delta token is not valid; resynchronize.");
                value = drive.Changes.Where(c => c.Key > from).GroupBy(c => c.Value.Id).Select(g => g.Last().Value)
                    .Select(x => drive.Items.ContainsKey(x.Id) ? ItemJson(drive, x) : (object)new Dictionary<string, object> { { "id", x.Id }, { "name", x.Name }, { "deleted", new Dictionary<string, object> { { "state", "deleted" } } } });
            }
            return new Dictionary<string, object> { { "value", value.ToArray() }, { "@odata.deltaLink", baseUrl + "v1.0/drives/" + drive.Id + "/root/delta?token=" + seq } };
        }

        // Upload session URLs: PUT a range, GET the status, DELETE to cancel.
        object Upload(HttpListenerRequest req, string sid, byte[] input, Dictionary<string, string> headers, ref int status)
        {
            Session s;
            if (!sessions.TryGetValue(sid, out s) || s.Expires < DateTime.UtcNow) throw new ApiError(404, "itemNotFound", "The upload session was not found.");
            if (req.HttpMethod == "DELETE") { sessions.Remove(sid); status = 204; return null; }
            if (req.HttpMethod == "GET") return SessionStatus(s);
            string range = req.Headers["Content-Range"] ?? "";
            if (!range.StartsWith("bytes ")) throw new ApiError(400, "invalidRequest", "The Content-Range header is missing.");
            string spec = range.Substring(6);
            long first = long.Parse(spec.Substring(0, spec.IndexOf('-')));
            long total = long.Parse(spec.Substring(spec.IndexOf('/') + 1));
            if (first != s.Data.Length) throw new ApiError(416, "invalidRange", "The uploaded fragment does not start at " + s.Data.Length + ".");
            s.Data.Write(input, 0, input.Length);
            if (s.Data.Length < total) { status = 202; return SessionStatus(s); }
            sessions.Remove(sid);
            Item saved = s.ReplaceId != null ? s.Drive.Items[s.ReplaceId] : null;
            if (saved != null) { saved.Data = s.Data.ToArray(); Touch(s.Drive, saved); status = 200; }
            else { saved = Save(s.Drive, s.ParentId, s.Name, s.Conflict, s.Data.ToArray(), null); status = 201; }
            return ItemJson(s.Drive, saved);
        }

        object SessionStatus(Session s)
        {
            return new Dictionary<string, object> { { "expirationDateTime", Time(s.Expires) }, { "nextExpectedRanges", new[] { s.Data.Length + "-" } } };
        }

        object Monitor(string id)
        {
            string resource;
            if (!copies.TryGetValue(id, out resource)) throw new ApiError(404, "itemNotFound", "The monitor was not found.");
            return new Dictionary<string, object> { { "status", "completed" }, { "percentageComplete", 100.0 }, { "resourceId", resource } };
        }

        Item Save(Drive drive, string parentId, string name, string conflict, byte[] data, Dictionary<string, object> meta)
        {
            Item existing = drive.Items.Values.FirstOrDefault(x => x.ParentId == parentId && string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
            if (existing != null)
            {
                if (conflict == "fail") throw new ApiError(409, "nameAlreadyExists", "An item with the same name already exists under the parent.");
                if (conflict == "rename")
                {
                    string stem = Path.GetFileNameWithoutExtension(name), ext = Path.GetExtension(name);
                    for (int n = 1; drive.Items.Values.Any(x => x.ParentId == parentId && string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase)); n++) name = stem + " " + n + ext;
                }
                else if (data != null && !existing.Folder) { existing.Data = data; Touch(drive, existing); return existing; }
                else Delete(drive, existing);
            }
            var item = new Item { Id = NewId(), Name = name, ParentId = parentId, Folder = data == null, Data = data ?? new byte[0], Created = DateTime.UtcNow };
            item.ClientCreated = item.Created;
            if (meta != null && meta.ContainsKey("fileSystemInfo")) ApplyFileSystemInfo(item, (Dictionary<string, object>)meta["fileSystemInfo"]);
            drive.Items[item.Id] = item;
            Touch(drive, item);
            return item;
        }

        Item CopyTree(Drive from, Item source, Drive to, string parentId, string name, string conflict)
        {
            Item copy = Save(to, parentId, name, conflict, source.Folder ? null : (byte[])source.Data.Clone(), null);
            copy.Description = source.Description;
            if (source.Folder)
                foreach (Item child in from.Items.Values.Where(x => x.ParentId == source.Id).ToList()) CopyTree(from, child, to, copy.Id, child.Name, "fail");
            return copy;
        }

        Item Patch(HttpListenerRequest req, Drive drive, Item item, Dictionary<string, object> meta)
        {
            string ifMatch = req.Headers["If-Match"];
            if (!string.IsNullOrEmpty(ifMatch) && ifMatch != item.ETag) throw new ApiError(412, "preconditionFailed", "The resource has changed since the caller last read it.");
            if (item.Id == drive.RootId) throw new ApiError(403, "accessDenied", "The root cannot be changed.");
            string parentId = item.ParentId, name = Str(meta, "name", item.Name);
            if (meta.ContainsKey("parentReference"))
            {
                var pr = (Dictionary<string, object>)meta["parentReference"];
                if (pr.ContainsKey("id")) { Item parent; if (!drive.Items.TryGetValue((string)pr["id"], out parent) || !parent.Folder) throw new ApiError(400, "invalidRequest", "The parent is not a folder in this drive."); parentId = parent.Id; }
                else if (pr.ContainsKey("path")) { string p = (string)pr["path"]; int colon = p.IndexOf(':'); parentId = Walk(drive, drive.Items[drive.RootId], colon >= 0 ? p.Substring(colon + 1) : "").Id; }
                for (Item up = drive.Items[parentId]; up != null; up = up.ParentId == null ? null : drive.Items[up.ParentId])
                    if (up.Id == item.Id) throw new ApiError(400, "invalidRequest", "An item cannot be moved into itself.");
            }
            if (parentId != item.ParentId || name != item.Name)
            {
                Item clash = drive.Items.Values.FirstOrDefault(x => x.Id != item.Id && x.ParentId == parentId && string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
                if (clash != null)
                {
                    string conflict = Str(meta, "@microsoft.graph.conflictBehavior", "fail");
                    if (conflict == "replace") Delete(drive, clash);
                    else throw new ApiError(409, "nameAlreadyExists", "An item with the same name already exists under the parent.");
                }
            }
            item.ParentId = parentId;
            item.Name = name;
            if (meta.ContainsKey("description")) item.Description = (string)meta["description"] ?? "";
            if (meta.ContainsKey("fileSystemInfo")) ApplyFileSystemInfo(item, (Dictionary<string, object>)meta["fileSystemInfo"]);
            Touch(drive, item);
            return item;
        }

        static void ApplyFileSystemInfo(Item item, Dictionary<string, object> info)
        {
            if (info.ContainsKey("createdDateTime")) item.ClientCreated = DateTime.Parse((string)info["createdDateTime"]).ToUniversalTime();
            if (info.ContainsKey("lastModifiedDateTime")) item.ClientModified = DateTime.Parse((string)info["lastModifiedDateTime"]).ToUniversalTime();
        }

        void Delete(Drive drive, Item item)
        {
            foreach (Item child in drive.Items.Values.Where(x => x.ParentId == item.Id).ToList()) Delete(drive, child);
            drive.Items.Remove(item.Id);
            drive.Changes.Add(new KeyValuePair<long, Item>(++seq, item));
        }

        void Touch(Drive drive, Item item)
        {
            item.Modified = DateTime.UtcNow;
            if (item.ClientModified == default(DateTime) || item.ClientModified < item.Modified.AddSeconds(-1)) item.ClientModified = item.Modified;
            item.ETag = "\"{" + NewToken(8) + "},1\"";
            drive.Changes.Add(new KeyValuePair<long, Item>(++seq, item));
        }

        Item Walk(Drive drive, Item from, string relative)
        {
            Item at = from;
            foreach (string part in relative.Split('/').Where(x => x.Length > 0))
            {
                at = drive.Items.Values.FirstOrDefault(x => x.ParentId == at.Id && string.Equals(x.Name, part, StringComparison.OrdinalIgnoreCase));
                if (at == null) throw new ApiError(404, "itemNotFound", "The resource could not be found.");
            }
            return at;
        }

        static bool IsUnder(Drive drive, Item item, Item folder)
        {
            for (string p = item.ParentId; p != null; p = drive.Items[p].ParentId) if (p == folder.Id) return true;
            return false;
        }

        string PathOf(Drive drive, Item folder)
        {
            var names = new List<string>();
            for (Item at = folder; at != null && at.Id != drive.RootId; at = at.ParentId == null ? null : drive.Items[at.ParentId]) names.Insert(0, at.Name);
            return names.Count == 0 ? "" : "/" + string.Join("/", names);
        }

        object Page(IEnumerable<object> all, Dictionary<string, string> query, HttpListenerRequest req)
        {
            var list = all.ToList();
            int skip = query.ContainsKey("$skiptoken") ? int.Parse(query["$skiptoken"]) : 0;
            int top = query.ContainsKey("$top") ? int.Parse(query["$top"]) : 200;
            var result = new Dictionary<string, object> { { "value", list.Skip(skip).Take(top).ToArray() } };
            if (skip + top < list.Count)
            {
                string rawUrl = req.RawUrl;
                int qs = rawUrl.IndexOf('?');
                result["@odata.nextLink"] = baseUrl.TrimEnd('/') + (qs >= 0 ? rawUrl.Substring(0, qs) : rawUrl) + "?$top=" + top + "&$skiptoken=" + (skip + top);
            }
            return result;
        }

        object ItemJson(Drive drive, Item i)
        {
            var o = new Dictionary<string, object> { { "id", i.Id }, { "name", i.Name }, { "eTag", i.ETag }, { "description", i.Description },
                { "createdDateTime", Time(i.Created) }, { "lastModifiedDateTime", Time(i.Modified) },
                { "webUrl", baseUrl + "drives/" + drive.Id + "/items/" + i.Id },
                { "fileSystemInfo", new Dictionary<string, object> { { "createdDateTime", Time(i.ClientCreated == default(DateTime) ? i.Created : i.ClientCreated) }, { "lastModifiedDateTime", Time(i.ClientModified == default(DateTime) ? i.Modified : i.ClientModified) } } } };
            if (i.ParentId != null)
                o["parentReference"] = new Dictionary<string, object> { { "driveId", drive.Id }, { "driveType", drive.DriveType }, { "id", i.ParentId }, { "path", "/drive/root:" + PathOf(drive, drive.Items[i.ParentId]) } };
            if (i.Folder) { o["folder"] = new Dictionary<string, object> { { "childCount", drive.Items.Values.Count(x => x.ParentId == i.Id) } }; o["size"] = 0; }
            else
            {
                o["size"] = i.Data.Length;
                string sha1;
                using (var h = SHA1.Create()) sha1 = BitConverter.ToString(h.ComputeHash(i.Data)).Replace("-", "");
                o["file"] = new Dictionary<string, object> { { "mimeType", "application/octet-stream" }, { "hashes", new Dictionary<string, object> { { "sha1Hash", sha1 } } } };
            }
            return o;
        }

        object DriveJson(Drive d)
        {
            long used = d.Items.Values.Sum(x => (long)x.Data.Length);
            var owner = new Dictionary<string, object> { { "id", d.OwnerId }, { "displayName", d.OwnerName } };
            return new Dictionary<string, object> { { "id", d.Id }, { "name", d.Name }, { "description", d.Description }, { "driveType", d.DriveType },
                { "owner", new Dictionary<string, object> { { d.DriveType == "personal" ? "user" : "group", owner } } },
                { "quota", new Dictionary<string, object> { { "total", Quota }, { "used", used }, { "remaining", Quota - used }, { "deleted", 0 }, { "state", "normal" } } } };
        }

        static object SiteJson(Site s)
        {
            return new Dictionary<string, object> { { "id", s.Id }, { "name", s.Name }, { "displayName", s.DisplayName }, { "webUrl", s.WebUrl } };
        }

        byte[] Range(HttpListenerRequest req, byte[] data, Dictionary<string, string> headers, ref int status)
        {
            string range = req.Headers["Range"];
            if (string.IsNullOrEmpty(range) || !range.StartsWith("bytes=")) return data;
            string[] se = range.Substring(6).Split('-');
            long start = se[0].Length > 0 ? long.Parse(se[0]) : 0, end = se.Length > 1 && se[1].Length > 0 ? long.Parse(se[1]) : data.Length - 1;
            if (start >= data.Length && data.Length > 0) throw new ApiError(416, "invalidRange", "The requested range is not satisfiable.");
            end = Math.Min(end, data.Length - 1);
            status = 206;
            headers["Content-Range"] = "bytes " + start + "-" + end + "/" + data.Length;
            return data.Skip((int)start).Take((int)Math.Max(0, end - start + 1)).ToArray();
        }

        Dictionary<string, object> Json(byte[] input)
        {
            if (input.Length == 0) return new Dictionary<string, object>();
            try { return json.Deserialize<Dictionary<string, object>>(Encoding.UTF8.GetString(input)) ?? new Dictionary<string, object>(); }
            catch (ArgumentException) { throw new ApiError(400, "invalidRequest", "The request body is not valid JSON."); }
            catch (InvalidOperationException) { throw new ApiError(400, "invalidRequest", "The request body is not valid JSON."); }
        }

        static string Str(Dictionary<string, object> d, string key, string fallback) { object v; return d.TryGetValue(key, out v) && v is string && ((string)v).Length > 0 ? (string)v : fallback; }
        static string Time(DateTime t) { return t.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'"); }
        string NewId() { return "01" + (++nextId).ToString("X6") + NewToken(10).ToUpperInvariant(); }

        static string NewToken(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            var bytes = new byte[length];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(bytes);
            return new string(bytes.Select(b => chars[b % chars.Length]).ToArray());
        }
    }
}
