// Stand-in for Wasabi's S3 extensions that moto_server does not serve: bucket and object compliance settings
// (GET/PUT ?compliance), rename (MOVE with Destination, Overwrite (default false) and X-Wasabi-Prefix headers; a bucket's
// MOVE, which takes no query, renames the bucket to Destination) and compose
// (PUT ?compose with a ComposeRequest body), over a small path-style bucket store (PUT/GET of buckets and
// objects). Data is kept in memory; requests are not checked for signatures.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace CloudApis
{
    public sealed class WasabiApi : IApiService
    {
        private sealed class Bucket
        {
            public readonly SortedDictionary<string, byte[]> Objects = new SortedDictionary<string, byte[]>(StringComparer.Ordinal);
            public readonly Dictionary<string, Dictionary<string, string>> ObjectCompliance = new Dictionary<string, Dictionary<string, string>>();
            public Dictionary<string, string> Compliance = new Dictionary<string, string> { { "Status", "disabled" }, { "IsLocked", "false" } };
        }

        private readonly Dictionary<string, Bucket> buckets = new Dictionary<string, Bucket>();

        public void Start(string baseUrl, string dataFolder)
        {
        }

        public void Handle(HttpListenerContext context)
        {
            HttpListenerRequest req = context.Request;
            string path = Uri.UnescapeDataString(req.Url.AbsolutePath.TrimStart('/'));
            int slash = path.IndexOf('/');
            string bucketName = slash < 0 ? path : path.Substring(0, slash);
            string key = slash < 0 ? "" : path.Substring(slash + 1);
            byte[] body;
            using (MemoryStream ms = new MemoryStream())
            {
                req.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }
            bool compliance = req.QueryString.AllKeys.Contains("compliance") || (req.Url.Query ?? "").Contains("compliance");
            bool compose = (req.Url.Query ?? "").Contains("compose");
            lock (buckets)
            {
                Bucket bucket;
                buckets.TryGetValue(bucketName, out bucket);
                if (req.HttpMethod == "PUT" && key.Length == 0 && !compliance)
                {
                    if (bucket == null) buckets[bucketName] = new Bucket();
                    Reply(context, 200, "");
                    return;
                }
                if (bucket == null)
                {
                    Error(context, 404, "NoSuchBucket", "The specified bucket does not exist");
                    return;
                }
                if (req.HttpMethod == "MOVE" && key.Length == 0) RenameBucket(context, bucketName, bucket, req.Url.Query ?? "", req.Headers["Destination"] ?? "");
                else if (compliance && req.HttpMethod == "GET") GetCompliance(context, bucket, key);
                else if (compliance && req.HttpMethod == "PUT") PutCompliance(context, bucket, key, body);
                else if (compose && req.HttpMethod == "PUT") Compose(context, bucket, key, body);
                else if (req.HttpMethod == "PUT")
                {
                    bucket.Objects[key] = body;
                    Reply(context, 200, "");
                }
                else if (req.HttpMethod == "GET")
                {
                    byte[] data;
                    if (!bucket.Objects.TryGetValue(key, out data)) Error(context, 404, "NoSuchKey", "The specified key does not exist.");
                    else Reply(context, 200, data, "application/octet-stream");
                }
                else if (req.HttpMethod == "MOVE") Move(context, bucketName, bucket, key, req.Headers);
                else Error(context, 405, "MethodNotAllowed", "The specified method is not allowed against this resource.");
            }
        }

        private void GetCompliance(HttpListenerContext context, Bucket bucket, string key)
        {
            StringBuilder xml = new StringBuilder();
            if (key.Length == 0)
            {
                xml.Append("<BucketComplianceConfiguration>");
                foreach (string name in new[] { "Status", "LockTime", "IsLocked", "RetentionDays", "ConditionalHold", "DeleteAfterRetention" })
                {
                    string value;
                    if (bucket.Compliance.TryGetValue(name, out value)) xml.Append('<').Append(name).Append('>').Append(Escape(value)).Append("</").Append(name).Append('>');
                }
                xml.Append("</BucketComplianceConfiguration>");
            }
            else
            {
                byte[] data;
                if (!bucket.Objects.TryGetValue(key, out data))
                {
                    Error(context, 404, "NoSuchKey", "The specified key does not exist.");
                    return;
                }
                Dictionary<string, string> settings;
                if (!bucket.ObjectCompliance.TryGetValue(key, out settings)) settings = new Dictionary<string, string>();
                xml.Append("<ObjectComplianceConfiguration>");
                foreach (string name in new[] { "RetentionTime", "ConditionalHold", "LegalHold" })
                {
                    string value;
                    if (settings.TryGetValue(name, out value)) xml.Append('<').Append(name).Append('>').Append(Escape(value)).Append("</").Append(name).Append('>');
                }
                using (SHA256 sha = SHA256.Create())
                {
                    xml.Append("<SHA256>").Append(BitConverter.ToString(sha.ComputeHash(data)).Replace("-", "").ToLowerInvariant()).Append("</SHA256>");
                }
                xml.Append("</ObjectComplianceConfiguration>");
            }
            Reply(context, 200, xml.ToString());
        }

        private void PutCompliance(HttpListenerContext context, Bucket bucket, string key, byte[] body)
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(Encoding.UTF8.GetString(body));
            }
            catch (XmlException)
            {
                Error(context, 400, "MalformedXML", "The XML you provided was not well-formed.");
                return;
            }
            Dictionary<string, string> settings = new Dictionary<string, string>();
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element) settings[node.LocalName] = node.InnerText;
            }
            if (key.Length == 0)
            {
                if (doc.DocumentElement.LocalName != "BucketComplianceConfiguration")
                {
                    Error(context, 400, "MalformedXML", "A BucketComplianceConfiguration is expected.");
                    return;
                }
                if (bucket.Compliance["IsLocked"] == "true" && settings.ContainsKey("Status") && settings["Status"] == "disabled")
                {
                    Error(context, 409, "BucketLocked", "The compliance settings of a locked bucket cannot be disabled.");
                    return;
                }
                string lockTime;
                bool locked = settings.TryGetValue("LockTime", out lockTime) && lockTime.Length > 0 && lockTime != "off";
                settings["IsLocked"] = locked || bucket.Compliance["IsLocked"] == "true" ? "true" : "false";
                bucket.Compliance = settings;
            }
            else
            {
                if (!bucket.Objects.ContainsKey(key))
                {
                    Error(context, 404, "NoSuchKey", "The specified key does not exist.");
                    return;
                }
                bucket.ObjectCompliance[key] = settings;
            }
            Reply(context, 200, "");
        }

        // The objects named in the ComposeRequest, in order, become the object key.
        private void Compose(HttpListenerContext context, Bucket bucket, string key, byte[] body)
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(Encoding.UTF8.GetString(body));
            }
            catch (XmlException)
            {
                Error(context, 400, "MalformedXML", "The XML you provided was not well-formed.");
                return;
            }
            MemoryStream composed = new MemoryStream();
            foreach (XmlNode name in doc.GetElementsByTagName("Name"))
            {
                byte[] data;
                if (!bucket.Objects.TryGetValue(name.InnerText, out data))
                {
                    Error(context, 404, "NoSuchKey", "The specified key does not exist: " + name.InnerText);
                    return;
                }
                composed.Write(data, 0, data.Length);
            }
            bucket.Objects[key] = composed.ToArray();
            Reply(context, 200, "");
        }

        // Renames the bucket to Destination.
        private void RenameBucket(HttpListenerContext context, string bucketName, Bucket bucket, string query, string destination)
        {
            if (query.Length > 0) Error(context, 400, "InvalidRequest", "A bucket rename takes no query: " + query);
            else if (destination.Length == 0) Error(context, 400, "InvalidArgument", "Destination must be given.");
            else if (buckets.ContainsKey(destination)) Error(context, 409, "BucketAlreadyExists", "The requested bucket name is not available: " + destination);
            else
            {
                buckets.Remove(bucketName);
                buckets[destination] = bucket;
                Reply(context, 200, "");
            }
        }

        // Renames the object (or, with X-Wasabi-Prefix, every object under the prefix) to Destination.
        private void Move(HttpListenerContext context, string bucketName, Bucket bucket, string key, System.Collections.Specialized.NameValueCollection headers)
        {
            string destination = headers["Destination"] ?? "";
            if (destination.StartsWith("/" + bucketName + "/")) destination = destination.Substring(bucketName.Length + 2);
            if (destination.Length == 0)
            {
                Error(context, 400, "InvalidArgument", "Destination must be given.");
                return;
            }
            bool overwrite = string.Equals(headers["Overwrite"], "true", StringComparison.OrdinalIgnoreCase);
            bool prefix = string.Equals(headers["X-Wasabi-Prefix"], "true", StringComparison.OrdinalIgnoreCase);
            List<string> sources = prefix ? bucket.Objects.Keys.Where(k => k.StartsWith(key, StringComparison.Ordinal)).ToList() : bucket.Objects.ContainsKey(key) ? new List<string> { key } : new List<string>();
            if (sources.Count == 0)
            {
                Error(context, 404, "NoSuchKey", "The specified key does not exist.");
                return;
            }
            foreach (string source in sources)
            {
                string target = destination + source.Substring(key.Length);
                if (!overwrite && bucket.Objects.ContainsKey(target))
                {
                    Error(context, 409, "ObjectExists", "The destination object exists and Overwrite is false: " + target);
                    return;
                }
            }
            foreach (string source in sources)
            {
                byte[] data = bucket.Objects[source];
                bucket.Objects.Remove(source);
                bucket.Objects[destination + source.Substring(key.Length)] = data;
            }
            Reply(context, 200, "");
        }

        private static string Escape(string text)
        {
            return System.Security.SecurityElement.Escape(text);
        }

        private static void Error(HttpListenerContext context, int status, string code, string message)
        {
            Reply(context, status, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Error><Code>" + code + "</Code><Message>" + Escape(message) + "</Message></Error>");
        }

        private static void Reply(HttpListenerContext context, int status, string xml)
        {
            Reply(context, status, Encoding.UTF8.GetBytes(xml), "application/xml");
        }

        private static void Reply(HttpListenerContext context, int status, byte[] data, string contentType)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }
    }
}
