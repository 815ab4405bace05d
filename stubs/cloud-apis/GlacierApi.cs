// Stand-in for the parts of Amazon S3 Glacier's REST API (x-amz-glacier-version 2012-06-01) that moto's
// Glacier lacks: multipart uploads (initiate, upload part, list parts, list uploads, complete, abort), with
// the vaults they go into (create, list), single archive uploads and the vaults' notification configuration
// (set, get, delete). It checks each request's AWS Signature Version 4 against the
// keys in DATAFOLDER/credentials.txt ("access_key secret_key" a line) and each part's and archive's SHA-256
// tree hash, as Glacier does. Vaults, uploads and archives are kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;

namespace CloudApis
{
    public class GlacierApi : IApiService
    {
        private const long MB = 1024 * 1024;
        private readonly object sync = new object();
        private readonly Dictionary<string, string> secrets = new Dictionary<string, string>();
        private readonly SortedDictionary<string, Vault> vaults = new SortedDictionary<string, Vault>(StringComparer.Ordinal);

        private sealed class Vault
        {
            public string Name, Created;
            public readonly Dictionary<string, byte[]> Archives = new Dictionary<string, byte[]>();
            public readonly Dictionary<string, Upload> Uploads = new Dictionary<string, Upload>();
            public Dictionary<string, object> Notification;
        }

        private sealed class Upload
        {
            public string Id, Description, Created;
            public long PartSize;
            public readonly SortedDictionary<long, byte[]> Parts = new SortedDictionary<long, byte[]>();
        }

        private sealed class GlacierError : Exception
        {
            public readonly int Status;
            public readonly string Code;
            public GlacierError(int status, string code, string message) : base(message) { Status = status; Code = code; }
        }

        public void Start(string baseUrl, string dataFolder)
        {
            string file = Path.Combine(dataFolder, "credentials.txt");
            if (!File.Exists(file)) return;
            foreach (string line in File.ReadAllLines(file))
            {
                string[] f = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length >= 2) secrets[f[0]] = f[1];
            }
        }

        public void Handle(HttpListenerContext context)
        {
            HttpListenerRequest req = context.Request;
            byte[] body;
            using (MemoryStream ms = new MemoryStream()) { req.InputStream.CopyTo(ms); body = ms.ToArray(); }
            try
            {
                CheckSignature(req, body);
                string path = req.RawUrl.Split('?')[0];
                string[] seg = path.Split('/').Skip(1).Select(Uri.UnescapeDataString).ToArray();
                // /-/vaults[/NAME[/multipart-uploads[/ID]]]
                if (seg.Length < 2 || seg[1] != "vaults") throw new GlacierError(404, "ResourceNotFoundException", "Unknown resource " + path);
                lock (sync) Route(context, req, seg, body);
            }
            catch (GlacierError e)
            {
                WriteJson(context.Response, e.Status, new Dictionary<string, object> { { "code", e.Code }, { "message", e.Message }, { "type", "Client" } });
            }
        }

        private void Route(HttpListenerContext context, HttpListenerRequest req, string[] seg, byte[] body)
        {
            string method = req.HttpMethod;
            HttpListenerResponse res = context.Response;
            if (seg.Length == 2 && method == "GET")
            {
                WriteJson(res, 200, new Dictionary<string, object> { { "Marker", null }, { "VaultList", vaults.Values.Select(VaultJson).ToList() } });
                return;
            }
            if (seg.Length == 3 && method == "PUT")
            {
                if (!Regex.IsMatch(seg[2], "^[A-Za-z0-9_.-]{1,255}$")) throw new GlacierError(400, "InvalidParameterValueException", "Invalid vault name: " + seg[2]);
                if (!vaults.ContainsKey(seg[2])) vaults[seg[2]] = new Vault { Name = seg[2], Created = Now() };
                res.StatusCode = 201;
                res.Headers["Location"] = "/-/vaults/" + seg[2];
                res.Close();
                return;
            }
            Vault vault = FindVault(seg.Length > 2 ? seg[2] : "");
            if (seg.Length == 4 && seg[3] == "archives" && method == "POST")
            {
                string hash = TreeHash(body);
                if (!string.Equals(req.Headers["x-amz-sha256-tree-hash"], hash, StringComparison.Ordinal))
                    throw new GlacierError(400, "InvalidParameterValueException", "Checksum mismatch: expected " + hash + ", got " + req.Headers["x-amz-sha256-tree-hash"]);
                string id = NewId() + NewId();
                vault.Archives[id] = body;
                res.StatusCode = 201;
                res.Headers["Location"] = "/-/vaults/" + vault.Name + "/archives/" + id;
                res.Headers["x-amz-archive-id"] = id;
                res.Headers["x-amz-sha256-tree-hash"] = hash;
                res.Close();
                return;
            }
            if (seg.Length == 4 && seg[3] == "notification-configuration")
            {
                if (method == "PUT") vault.Notification = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(Encoding.UTF8.GetString(body));
                else if (method == "DELETE") vault.Notification = null;
                else if (method == "GET")
                {
                    if (vault.Notification == null) throw new GlacierError(404, "ResourceNotFoundException", "No notification configuration is set for vault: " + vault.Name);
                    WriteJson(res, 200, vault.Notification);
                    return;
                }
                res.StatusCode = 204;
                res.Close();
                return;
            }
            if (seg.Length == 4 && seg[3] == "multipart-uploads" && method == "POST")
            {
                long partSize;
                if (!long.TryParse(req.Headers["x-amz-part-size"], out partSize) || partSize < MB || partSize > 4096 * MB || (partSize & (partSize - 1)) != 0)
                    throw new GlacierError(400, "InvalidParameterValueException", "Invalid part size: " + req.Headers["x-amz-part-size"]);
                Upload upload = new Upload { Id = NewId(), Description = req.Headers["x-amz-archive-description"] ?? "", Created = Now(), PartSize = partSize };
                vault.Uploads[upload.Id] = upload;
                res.StatusCode = 201;
                res.Headers["Location"] = "/-/vaults/" + vault.Name + "/multipart-uploads/" + upload.Id;
                res.Headers["x-amz-multipart-upload-id"] = upload.Id;
                res.Close();
                return;
            }
            if (seg.Length == 4 && seg[3] == "multipart-uploads" && method == "GET")
            {
                WriteJson(res, 200, new Dictionary<string, object> { { "Marker", null }, { "UploadsList", vault.Uploads.Values.OrderBy(u => u.Created).Select(u => new Dictionary<string, object> {
                    { "ArchiveDescription", u.Description }, { "CreationDate", u.Created }, { "MultipartUploadId", u.Id },
                    { "PartSizeInBytes", u.PartSize }, { "VaultARN", Arn(vault) } }).ToList() } });
                return;
            }
            if (seg.Length == 5 && seg[3] == "multipart-uploads")
            {
                Upload upload;
                if (!vault.Uploads.TryGetValue(seg[4], out upload)) throw new GlacierError(404, "ResourceNotFoundException", "Unknown upload id: " + seg[4]);
                switch (method)
                {
                    case "PUT":
                        UploadPart(req, res, upload, body);
                        return;
                    case "GET":
                        WriteJson(res, 200, new Dictionary<string, object> {
                            { "ArchiveDescription", upload.Description }, { "CreationDate", upload.Created }, { "Marker", null },
                            { "MultipartUploadId", upload.Id }, { "PartSizeInBytes", upload.PartSize }, { "VaultARN", Arn(vault) },
                            { "Parts", upload.Parts.Select(p => new Dictionary<string, object> {
                                { "RangeInBytes", p.Key + "-" + (p.Key + p.Value.Length - 1) }, { "SHA256TreeHash", TreeHash(p.Value) } }).ToList() } });
                        return;
                    case "POST":
                        Complete(req, res, vault, upload);
                        return;
                    case "DELETE":
                        vault.Uploads.Remove(upload.Id);
                        res.StatusCode = 204;
                        res.Close();
                        return;
                }
            }
            throw new GlacierError(400, "InvalidParameterValueException", method + " " + string.Join("/", seg) + " is not supported here");
        }

        private static void UploadPart(HttpListenerRequest req, HttpListenerResponse res, Upload upload, byte[] body)
        {
            Match range = Regex.Match(req.Headers["Content-Range"] ?? "", @"^bytes (\d+)-(\d+)/\*$");
            if (!range.Success) throw new GlacierError(400, "InvalidParameterValueException", "Invalid Content-Range: " + req.Headers["Content-Range"]);
            long first = long.Parse(range.Groups[1].Value), last = long.Parse(range.Groups[2].Value);
            if (first % upload.PartSize != 0 || last - first + 1 != body.Length || body.Length > upload.PartSize)
                throw new GlacierError(400, "InvalidParameterValueException", "Content-Range " + first + "-" + last + " does not fit the part size " + upload.PartSize + " and the " + body.Length + " bytes sent");
            string hash = TreeHash(body);
            if (!string.Equals(req.Headers["x-amz-sha256-tree-hash"], hash, StringComparison.Ordinal))
                throw new GlacierError(400, "InvalidParameterValueException", "Checksum mismatch: expected " + hash + ", got " + req.Headers["x-amz-sha256-tree-hash"]);
            upload.Parts[first] = body;
            res.StatusCode = 204;
            res.Headers["x-amz-sha256-tree-hash"] = hash;
            res.Close();
        }

        private static void Complete(HttpListenerRequest req, HttpListenerResponse res, Vault vault, Upload upload)
        {
            long expected = 0;
            List<byte> all = new List<byte>();
            foreach (KeyValuePair<long, byte[]> part in upload.Parts)
            {
                if (part.Key != expected) throw new GlacierError(400, "InvalidParameterValueException", "Part at " + expected + " is missing");
                if (part.Value.Length != upload.PartSize && part.Key + part.Value.Length != upload.Parts.Keys.Last() + upload.Parts.Values.Last().Length)
                    throw new GlacierError(400, "InvalidParameterValueException", "Only the last part may be smaller than the part size");
                all.AddRange(part.Value);
                expected += part.Value.Length;
            }
            if (req.Headers["x-amz-archive-size"] != all.Count.ToString())
                throw new GlacierError(400, "InvalidParameterValueException", "Archive size " + req.Headers["x-amz-archive-size"] + " differs from the " + all.Count + " bytes uploaded");
            string hash = TreeHash(all.ToArray());
            if (!string.Equals(req.Headers["x-amz-sha256-tree-hash"], hash, StringComparison.Ordinal))
                throw new GlacierError(400, "InvalidParameterValueException", "Checksum mismatch: expected " + hash + ", got " + req.Headers["x-amz-sha256-tree-hash"]);
            string id = NewId() + NewId();
            vault.Archives[id] = all.ToArray();
            vault.Uploads.Remove(upload.Id);
            res.StatusCode = 201;
            res.Headers["Location"] = "/-/vaults/" + vault.Name + "/archives/" + id;
            res.Headers["x-amz-archive-id"] = id;
            res.Headers["x-amz-sha256-tree-hash"] = hash;
            res.Close();
        }

        // AWS Signature Version 4: the signature of the canonical request with the caller's secret key
        private void CheckSignature(HttpListenerRequest req, byte[] body)
        {
            Match auth = Regex.Match(req.Headers["Authorization"] ?? "",
                @"^AWS4-HMAC-SHA256 Credential=([^/]+)/(\d{8})/([^/]+)/([^/]+)/aws4_request, ?SignedHeaders=([^,]+), ?Signature=([0-9a-f]{64})$");
            if (!auth.Success) throw new GlacierError(403, "MissingAuthenticationTokenException", "Missing or malformed Authorization header");
            string secret;
            if (!secrets.TryGetValue(auth.Groups[1].Value, out secret)) throw new GlacierError(403, "UnrecognizedClientException", "The security token included in the request is invalid.");
            string amzDate = req.Headers["x-amz-date"] ?? "";
            if (!amzDate.StartsWith(auth.Groups[2].Value)) throw new GlacierError(403, "InvalidSignatureException", "x-amz-date does not match the credential scope");
            string[] signed = auth.Groups[5].Value.Split(';');
            if (!signed.Contains("host") || !signed.Contains("x-amz-date")) throw new GlacierError(403, "InvalidSignatureException", "host and x-amz-date must be signed");
            StringBuilder canonical = new StringBuilder();
            canonical.Append(req.HttpMethod).Append('\n');
            string[] raw = req.RawUrl.Split(new[] { '?' }, 2);
            canonical.Append(raw[0]).Append('\n');
            List<string> query = new List<string>();
            if (raw.Length > 1)
                foreach (string pair in raw[1].Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] kv = pair.Split(new[] { '=' }, 2);
                    query.Add(Uri.EscapeDataString(Uri.UnescapeDataString(kv[0])) + "=" + (kv.Length > 1 ? Uri.EscapeDataString(Uri.UnescapeDataString(kv[1])) : ""));
                }
            query.Sort(StringComparer.Ordinal);
            canonical.Append(string.Join("&", query)).Append('\n');
            foreach (string name in signed)
            {
                string value = name == "host" ? req.Headers["Host"] : req.Headers[name];
                canonical.Append(name).Append(':').Append(Regex.Replace((value ?? "").Trim(), " +", " ")).Append('\n');
            }
            canonical.Append('\n').Append(auth.Groups[5].Value).Append('\n').Append(Hex(Sha256(body)));
            string scope = auth.Groups[2].Value + "/" + auth.Groups[3].Value + "/" + auth.Groups[4].Value + "/aws4_request";
            string toSign = "AWS4-HMAC-SHA256\n" + amzDate + "\n" + scope + "\n" + Hex(Sha256(Encoding.UTF8.GetBytes(canonical.ToString())));
            byte[] key = Hmac(Encoding.UTF8.GetBytes("AWS4" + secret), auth.Groups[2].Value);
            key = Hmac(key, auth.Groups[3].Value);
            key = Hmac(key, auth.Groups[4].Value);
            key = Hmac(key, "aws4_request");
            if (Hex(Hmac(key, toSign)) != auth.Groups[6].Value)
                throw new GlacierError(403, "InvalidSignatureException", "The request signature we calculated does not match the signature you provided.");
        }

        // SHA-256 tree hash: hashes of 1 MB chunks, combined pairwise until one is left
        private static string TreeHash(byte[] data)
        {
            List<byte[]> level = new List<byte[]>();
            for (long i = 0; i < data.Length || i == 0; i += MB)
            {
                int n = (int)Math.Min(MB, data.Length - i);
                byte[] chunk = new byte[n];
                Array.Copy(data, i, chunk, 0, n);
                level.Add(Sha256(chunk));
                if (data.Length == 0) break;
            }
            while (level.Count > 1)
            {
                List<byte[]> next = new List<byte[]>();
                for (int i = 0; i < level.Count; i += 2)
                    next.Add(i + 1 < level.Count ? Sha256(level[i].Concat(level[i + 1]).ToArray()) : level[i]);
                level = next;
            }
            return Hex(level[0]);
        }

        private Vault FindVault(string name)
        {
            Vault vault;
            if (!vaults.TryGetValue(name, out vault)) throw new GlacierError(404, "ResourceNotFoundException", "Vault not found for ARN: " + "arn:aws:glacier:us-east-1:123456789012:vaults/" + name);
            return vault;
        }

        private static Dictionary<string, object> VaultJson(Vault v)
        {
            return new Dictionary<string, object> {
                { "CreationDate", v.Created }, { "LastInventoryDate", null }, { "NumberOfArchives", v.Archives.Count },
                { "SizeInBytes", v.Archives.Values.Sum(a => (long)a.Length) }, { "VaultARN", Arn(v) }, { "VaultName", v.Name } };
        }

        private static string Arn(Vault v) { return "arn:aws:glacier:us-east-1:123456789012:vaults/" + v.Name; }

        private static string Now() { return DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'"); }

        private static string NewId()
        {
            byte[] b = new byte[24];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(b);
            return Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private static byte[] Sha256(byte[] data) { using (SHA256 sha = SHA256.Create()) return sha.ComputeHash(data); }

        private static byte[] Hmac(byte[] key, string data) { using (HMACSHA256 h = new HMACSHA256(key)) return h.ComputeHash(Encoding.UTF8.GetBytes(data)); }

        private static string Hex(byte[] data) { return string.Concat(data.Select(b => b.ToString("x2"))); }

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
