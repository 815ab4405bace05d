// Stand-in for a Hadoop WebHDFS namenode/datanode (REST API /webhdfs/v1/PATH?op=...), the server the
// Hadoopdfs component's engine (WebHdfsClient) talks to. Files live under DATAFOLDER/root; owner, group,
// permission and replication are kept in memory. CREATE and APPEND answer a redirect to the "data node"
// (here the same server with data=true), as a namenode does; OPEN redirects likewise. When DATAFOLDER/users.txt
// exists (a "user:password" a line), every request must carry one of them as HTTP Basic authorization (else 401),
// as a gateway in front of WebHDFS with Basic authentication asks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace CloudApis
{
    public class WebHdfsApi : IApiService
    {
        private const string Prefix = "/webhdfs/v1";
        private string baseUrl;
        private string root;
        private readonly object sync = new object();
        private readonly Dictionary<string, Dictionary<string, object>> meta = new Dictionary<string, Dictionary<string, object>>();
        private string[] users;

        public void Start(string baseUrl, string dataFolder)
        {
            this.baseUrl = baseUrl.TrimEnd('/');
            root = Path.Combine(dataFolder, "root");
            Directory.CreateDirectory(root);
            string usersFile = Path.Combine(dataFolder, "users.txt");
            if (File.Exists(usersFile)) users = File.ReadAllLines(usersFile).Where(l => l.Length > 0).Select(l => "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(l))).ToArray();
        }

        private sealed class HdfsError : Exception
        {
            public readonly int Status;
            public readonly string Name;
            public HdfsError(int status, string name, string message) : base(message) { Status = status; Name = name; }
        }

        public void Handle(HttpListenerContext context)
        {
            HttpListenerRequest req = context.Request;
            string rawPath = req.Url.AbsolutePath;
            try
            {
                if (users != null && !users.Contains(req.Headers["Authorization"])) throw new HdfsError(401, "AuthenticationException", "Authentication required");
                if (!rawPath.StartsWith(Prefix)) throw new HdfsError(404, "IllegalArgumentException", "Invalid path " + rawPath);
                string path = Uri.UnescapeDataString(rawPath.Substring(Prefix.Length));
                if (path.Length == 0) path = "/";
                if (path.Length > 1) path = path.TrimEnd('/');
                string op = (req.QueryString["op"] ?? "").ToUpperInvariant();
                lock (sync) Dispatch(context, req, op, path);
            }
            catch (HdfsError e)
            {
                WriteJson(context.Response, e.Status, new Dictionary<string, object> {
                    { "RemoteException", new Dictionary<string, object> {
                        { "exception", e.Name }, { "javaClassName", "java.io." + e.Name }, { "message", e.Message } } } });
            }
        }

        private void Dispatch(HttpListenerContext context, HttpListenerRequest req, string op, string path)
        {
            string method = req.HttpMethod;
            string local = Local(path);
            bool data = req.QueryString["data"] == "true";
            switch (op)
            {
                case "GETFILESTATUS":
                    Need(method, "GET");
                    WriteJson(context.Response, 200, new Dictionary<string, object> { { "FileStatus", Status(path, "") } });
                    return;
                case "LISTSTATUS":
                    {
                        Need(method, "GET");
                        Exists(path);
                        var list = new List<object>();
                        if (Directory.Exists(local))
                            foreach (string entry in Directory.GetFileSystemEntries(local).OrderBy(e => e, StringComparer.Ordinal))
                                list.Add(Status(Join(path, Path.GetFileName(entry)), Path.GetFileName(entry)));
                        else list.Add(Status(path, ""));
                        WriteJson(context.Response, 200, new Dictionary<string, object> {
                            { "FileStatuses", new Dictionary<string, object> { { "FileStatus", list } } } });
                        return;
                    }
                case "GETCONTENTSUMMARY":
                    {
                        Need(method, "GET");
                        Exists(path);
                        long dirs = 0, files = 0, length = 0;
                        if (Directory.Exists(local))
                        {
                            dirs = 1 + Directory.GetDirectories(local, "*", SearchOption.AllDirectories).Length;
                            foreach (string f in Directory.GetFiles(local, "*", SearchOption.AllDirectories)) { files++; length += new FileInfo(f).Length; }
                        }
                        else { files = 1; length = new FileInfo(local).Length; }
                        WriteJson(context.Response, 200, new Dictionary<string, object> { { "ContentSummary", new Dictionary<string, object> {
                            { "directoryCount", dirs }, { "fileCount", files }, { "length", length }, { "quota", -1 },
                            { "spaceConsumed", length * Replication(path) }, { "spaceQuota", -1 } } } });
                        return;
                    }
                case "MKDIRS":
                    Need(method, "PUT");
                    if (File.Exists(local)) throw new HdfsError(403, "FileAlreadyExistsException", "Path is not a directory: " + path);
                    Directory.CreateDirectory(local);
                    SetMeta(path, "permission", req.QueryString["permission"]);
                    WriteBoolean(context.Response, true);
                    return;
                case "CREATE":
                    Need(method, "PUT");
                    if (!data)
                    {
                        if (Directory.Exists(local)) throw new HdfsError(403, "FileAlreadyExistsException", path + " already exists as a directory");
                        if (File.Exists(local) && req.QueryString["overwrite"] != "true") throw new HdfsError(403, "FileAlreadyExistsException", path + " for client 127.0.0.1 already exists");
                        Redirect(context, req, path, op);
                        return;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(local));
                    using (FileStream fs = File.Create(local)) req.InputStream.CopyTo(fs);
                    SetMeta(path, "permission", req.QueryString["permission"]);
                    context.Response.StatusCode = 201;
                    context.Response.Headers["Location"] = "hdfs://127.0.0.1" + path;
                    context.Response.Close();
                    return;
                case "APPEND":
                    Need(method, "POST");
                    if (!File.Exists(local)) throw new HdfsError(404, "FileNotFoundException", "File does not exist: " + path);
                    if (!data) { Redirect(context, req, path, op); return; }
                    using (FileStream fs = new FileStream(local, FileMode.Append)) req.InputStream.CopyTo(fs);
                    context.Response.StatusCode = 200;
                    context.Response.Close();
                    return;
                case "OPEN":
                    {
                        Need(method, "GET");
                        if (!File.Exists(local)) throw new HdfsError(404, "FileNotFoundException", "File does not exist: " + path);
                        if (!data) { Redirect(context, req, path, op); return; }
                        byte[] all = File.ReadAllBytes(local);
                        long offset = Math.Min(LongParam(req, "offset", 0), all.Length);
                        long length = Math.Min(LongParam(req, "length", all.Length - offset), all.Length - offset);
                        context.Response.StatusCode = 200;
                        context.Response.ContentType = "application/octet-stream";
                        context.Response.ContentLength64 = length;
                        context.Response.OutputStream.Write(all, (int)offset, (int)length);
                        context.Response.Close();
                        return;
                    }
                case "RENAME":
                    {
                        Need(method, "PUT");
                        string dest = req.QueryString["destination"] ?? "";
                        string localDest = Local(dest);
                        bool ok = dest.StartsWith("/") && (File.Exists(local) || Directory.Exists(local)) && !File.Exists(localDest) && !Directory.Exists(localDest)
                            && Directory.Exists(Path.GetDirectoryName(localDest));
                        if (ok)
                        {
                            if (File.Exists(local)) File.Move(local, localDest); else Directory.Move(local, localDest);
                            MoveMeta(path, dest.TrimEnd('/'));
                        }
                        WriteBoolean(context.Response, ok);
                        return;
                    }
                case "DELETE":
                    {
                        Need(method, "DELETE");
                        bool ok = false;
                        if (File.Exists(local)) { File.Delete(local); ok = true; }
                        else if (Directory.Exists(local))
                        {
                            if (Directory.GetFileSystemEntries(local).Length > 0 && req.QueryString["recursive"] != "true")
                                throw new HdfsError(403, "PathIsNotEmptyDirectoryException", path + " is non empty': Directory is not empty");
                            Directory.Delete(local, true);
                            ok = true;
                        }
                        if (ok) foreach (string key in meta.Keys.Where(k => k == path || k.StartsWith(path + "/")).ToList()) meta.Remove(key);
                        WriteBoolean(context.Response, ok);
                        return;
                    }
                case "TRUNCATE":
                    {
                        Need(method, "POST");
                        if (!File.Exists(local)) throw new HdfsError(404, "FileNotFoundException", "File does not exist: " + path);
                        long newLength = LongParam(req, "newlength", -1);
                        using (FileStream fs = new FileStream(local, FileMode.Open))
                        {
                            if (newLength < 0 || newLength > fs.Length) throw new HdfsError(400, "HadoopIllegalArgumentException", "Cannot truncate to a larger file size or a negative size.");
                            fs.SetLength(newLength);
                        }
                        WriteBoolean(context.Response, true);
                        return;
                    }
                case "CONCAT":
                    {
                        Need(method, "POST");
                        if (!File.Exists(local)) throw new HdfsError(404, "FileNotFoundException", "File does not exist: " + path);
                        string[] sources = (req.QueryString["sources"] ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string s in sources) if (!File.Exists(Local(s))) throw new HdfsError(404, "FileNotFoundException", "File does not exist: " + s);
                        using (FileStream target = new FileStream(local, FileMode.Append))
                            foreach (string s in sources)
                            {
                                using (FileStream src = File.OpenRead(Local(s))) src.CopyTo(target);
                            }
                        foreach (string s in sources) { File.Delete(Local(s)); meta.Remove(s); }
                        context.Response.StatusCode = 200;
                        context.Response.Close();
                        return;
                    }
                case "SETOWNER":
                    Need(method, "PUT");
                    Exists(path);
                    SetMeta(path, "owner", req.QueryString["owner"]);
                    SetMeta(path, "group", req.QueryString["group"]);
                    context.Response.StatusCode = 200;
                    context.Response.Close();
                    return;
                case "SETPERMISSION":
                    {
                        Need(method, "PUT");
                        Exists(path);
                        string permission = req.QueryString["permission"] ?? "755";
                        if (permission.Length < 1 || permission.Length > 4 || permission.Any(c => c < '0' || c > '7'))
                            throw new HdfsError(400, "IllegalArgumentException", "Invalid value: \"" + permission + "\" does not belong to the domain ^[0-1]?[0-7]{3}$");
                        SetMeta(path, "permission", permission);
                        context.Response.StatusCode = 200;
                        context.Response.Close();
                        return;
                    }
                case "SETREPLICATION":
                    Need(method, "PUT");
                    if (!File.Exists(local)) { WriteBoolean(context.Response, false); return; }
                    SetMeta(path, "replication", req.QueryString["replication"]);
                    WriteBoolean(context.Response, true);
                    return;
                case "SETTIMES":
                    Need(method, "PUT");
                    Exists(path);
                    if (req.QueryString["modificationtime"] != null)
                        File.SetLastWriteTimeUtc(local, FromMillis(LongParam(req, "modificationtime", 0)));
                    if (req.QueryString["accesstime"] != null)
                        File.SetLastAccessTimeUtc(local, FromMillis(LongParam(req, "accesstime", 0)));
                    context.Response.StatusCode = 200;
                    context.Response.Close();
                    return;
                default:
                    throw new HdfsError(400, "IllegalArgumentException", "Invalid value for webhdfs parameter \"op\": No enum constant " + op);
            }
        }

        // The namenode's answer to CREATE/APPEND/OPEN: the data node URL, in JSON when noredirect=true, else a 307.
        private void Redirect(HttpListenerContext context, HttpListenerRequest req, string path, string op)
        {
            var query = new List<string>();
            foreach (string key in req.QueryString.AllKeys)
                if (key != null && key != "noredirect" && key != "op")
                    query.Add(key + "=" + Uri.EscapeDataString(req.QueryString[key]));
            query.Insert(0, "op=" + op);
            query.Add("data=true");
            string location = baseUrl + Prefix + EscapePath(path) + "?" + string.Join("&", query);
            if (req.QueryString["noredirect"] == "true")
            {
                WriteJson(context.Response, 200, new Dictionary<string, object> { { "Location", location } });
                return;
            }
            context.Response.StatusCode = 307;
            context.Response.RedirectLocation = location;
            context.Response.ContentLength64 = 0;
            context.Response.Close();
        }

        private Dictionary<string, object> Status(string path, string suffix)
        {
            string local = Local(path);
            bool dir = Directory.Exists(local);
            if (!dir && !File.Exists(local)) throw new HdfsError(404, "FileNotFoundException", "File does not exist: " + path);
            FileSystemInfo info = dir ? (FileSystemInfo)new DirectoryInfo(local) : new FileInfo(local);
            return new Dictionary<string, object> {
                { "accessTime", dir ? 0 : Millis(info.LastAccessTimeUtc) },
                { "blockSize", dir ? 0 : 134217728 },
                { "childrenNum", dir ? Directory.GetFileSystemEntries(local).Length : 0 },
                { "group", Meta(path, "group", "supergroup") },
                { "length", dir ? 0 : ((FileInfo)info).Length },
                { "modificationTime", Millis(info.LastWriteTimeUtc) },
                { "owner", Meta(path, "owner", "hdfs") },
                { "pathSuffix", suffix },
                { "permission", Meta(path, "permission", dir ? "755" : "644") },
                { "replication", dir ? 0 : Replication(path) },
                { "type", dir ? "DIRECTORY" : "FILE" } };
        }

        private int Replication(string path) { return int.Parse(Meta(path, "replication", "3")); }

        private string Meta(string path, string key, string fallback)
        {
            Dictionary<string, object> m;
            object v;
            return meta.TryGetValue(path, out m) && m.TryGetValue(key, out v) ? (string)v : fallback;
        }

        private void SetMeta(string path, string key, string value)
        {
            if (string.IsNullOrEmpty(value)) return;
            if (!meta.ContainsKey(path)) meta[path] = new Dictionary<string, object>();
            meta[path][key] = value;
        }

        private void MoveMeta(string from, string to)
        {
            foreach (string key in meta.Keys.Where(k => k == from || k.StartsWith(from + "/")).ToList())
            {
                meta[to + key.Substring(from.Length)] = meta[key];
                meta.Remove(key);
            }
        }

        private void Exists(string path)
        {
            string local = Local(path);
            if (!File.Exists(local) && !Directory.Exists(local)) throw new HdfsError(404, "FileNotFoundException", "File does not exist: " + path);
        }

        private static void Need(string method, string expected)
        {
            if (method != expected) throw new HdfsError(400, "IllegalArgumentException", "Invalid value for webhdfs parameter \"op\": method " + method + " not allowed");
        }

        private string Local(string path)
        {
            string clean = string.Join(Path.DirectorySeparatorChar.ToString(),
                path.Split('/').Where(p => p.Length > 0 && p != "." && p != ".."));
            return clean.Length == 0 ? root : Path.Combine(root, clean);
        }

        private static string Join(string parent, string name) { return (parent == "/" ? "" : parent) + "/" + name; }

        private static string EscapePath(string path) { return string.Join("/", path.Split('/').Select(Uri.EscapeDataString)); }

        private static long LongParam(HttpListenerRequest req, string name, long fallback)
        {
            long v;
            return long.TryParse(req.QueryString[name], out v) ? v : fallback;
        }

        private static long Millis(DateTime utc) { return (long)(utc - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds; }

        private static DateTime FromMillis(long ms) { return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(ms); }

        private static void WriteBoolean(HttpListenerResponse response, bool value)
        {
            WriteJson(response, 200, new Dictionary<string, object> { { "boolean", value } });
        }

        private static void WriteJson(HttpListenerResponse response, int status, object body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(body));
            response.StatusCode = status;
            response.ContentType = "application/json";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
    }
}
