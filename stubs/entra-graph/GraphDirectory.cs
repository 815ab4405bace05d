// Stand-in for Microsoft Graph v1.0 (directory of one tenant, kept in memory): applications (create,
// list, $search by displayName, get, patch), organization, servicePrincipals ($filter by appId, create)
// and their appRoleAssignments (list, create). Requests need a token issued by EntraSignIn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace EntraGraph
{
    public class GraphDirectory
    {
        private readonly EntraSignIn signIn;
        private readonly Dictionary<string, Dictionary<string, object>> applications = new Dictionary<string, Dictionary<string, object>>();
        private readonly Dictionary<string, Dictionary<string, object>> servicePrincipals = new Dictionary<string, Dictionary<string, object>>();
        private readonly List<Dictionary<string, object>> appRoleAssignments = new List<Dictionary<string, object>>();
        private readonly object sync = new object();

        public GraphDirectory(EntraSignIn signIn)
        {
            this.signIn = signIn;
            // the first-party service principals every tenant has
            AddServicePrincipal("00000003-0000-0000-c000-000000000000", "Microsoft Graph");
            AddServicePrincipal("00000002-0000-0ff1-ce00-000000000000", "Office 365 Exchange Online");
            AddServicePrincipal("00000003-0000-0ff1-ce00-000000000000", "Office 365 SharePoint Online");
        }

        public static Dictionary<string, object> Error(string code, string message)
        {
            return new Dictionary<string, object> { { "error", new Dictionary<string, object> { { "code", code }, { "message", message } } } };
        }

        public bool Handle(HttpListenerContext context, string path)
        {
            string auth = context.Request.Headers["Authorization"];
            if (auth == null || !auth.StartsWith("Bearer ") || !signIn.IsValidToken(auth.Substring(7)))
            {
                Program.Reply(context, 401, Error("InvalidAuthenticationToken", "Access token is empty or not valid."));
                return true;
            }
            string method = context.Request.HttpMethod;
            string[] parts = path.Trim('/').Split('/');
            lock (sync)
            {
                if (parts[0] == "organization" && parts.Length == 1 && method == "GET")
                {
                    Program.Reply(context, 200, List(new[] { new Dictionary<string, object> { { "id", signIn.TenantId }, { "displayName", "Stand-in tenant" } } }));
                    return true;
                }
                if (parts[0] == "applications") return Applications(context, method, parts);
                if (parts[0] == "servicePrincipals") return ServicePrincipals(context, method, parts);
            }
            return false;
        }

        private bool Applications(HttpListenerContext context, string method, string[] parts)
        {
            if (parts.Length == 1 && method == "POST")
            {
                var application = Program.Json.DeserializeObject(Program.Body(context)) as Dictionary<string, object>;
                if (application == null || !(application.ContainsKey("displayName") && application["displayName"] is string))
                {
                    Program.Reply(context, 400, Error("Request_BadRequest", "displayName is required."));
                    return true;
                }
                application["id"] = Guid.NewGuid().ToString();
                application["appId"] = Guid.NewGuid().ToString();
                application["createdDateTime"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
                if (!SetKeyCredentials(context, application, null)) return true;
                applications[(string)application["id"]] = application;
                Program.Reply(context, 201, Public(application));
                return true;
            }
            if (parts.Length == 1 && method == "GET")
            {
                IEnumerable<Dictionary<string, object>> found = applications.Values;
                string search = context.Request.QueryString["$search"];
                if (search != null)
                {
                    if (context.Request.Headers["ConsistencyLevel"] != "eventual")
                    {
                        Program.Reply(context, 400, Error("Request_UnsupportedQuery", "Search is only supported with the header ConsistencyLevel: eventual."));
                        return true;
                    }
                    var match = Regex.Match(search, "^\"(\\w+):(.*)\"$");
                    if (!match.Success || match.Groups[1].Value != "displayName")
                    {
                        Program.Reply(context, 400, Error("Request_UnsupportedQuery", "Unsupported $search: " + search));
                        return true;
                    }
                    string[] wanted = Words(match.Groups[2].Value);
                    found = found.Where(a => wanted.All(w => Words((string)a["displayName"]).Any(d => d.StartsWith(w))));
                }
                Program.Reply(context, 200, List(found.Select(Public)));
                return true;
            }
            Dictionary<string, object> existing;
            if (parts.Length != 2 || !applications.TryGetValue(parts[1], out existing))
            {
                Program.Reply(context, 404, Error("Request_ResourceNotFound", "Resource '" + (parts.Length > 1 ? parts[1] : "") + "' does not exist."));
                return true;
            }
            if (method == "GET")
            {
                Program.Reply(context, 200, Public(existing));
                return true;
            }
            if (method == "PATCH")
            {
                var changes = Program.Json.DeserializeObject(Program.Body(context)) as Dictionary<string, object>;
                if (changes == null || new[] { "id", "appId" }.Any(p => changes.ContainsKey(p) && !Equals(changes[p], existing[p])))
                {
                    Program.Reply(context, 400, Error("Request_BadRequest", "Invalid body, or a change of a read-only property (id, appId)."));
                    return true;
                }
                var updated = new Dictionary<string, object>(existing);
                foreach (var change in changes) updated[change.Key] = change.Value;
                if (!SetKeyCredentials(context, updated, existing)) return true;
                applications[parts[1]] = updated;
                Program.Reply(context, 204, null);
                return true;
            }
            return false;
        }

        // New key credentials need their key; one sent back without it keeps the stored one of the same keyId.
        private bool SetKeyCredentials(HttpListenerContext context, Dictionary<string, object> application, Dictionary<string, object> existing)
        {
            if (!application.ContainsKey("keyCredentials") || application["keyCredentials"] == null) return true;
            var stored = existing != null && existing.ContainsKey("keyCredentials") && existing["keyCredentials"] != null
                ? ((object[])existing["keyCredentials"]).Cast<Dictionary<string, object>>().ToList()
                : new List<Dictionary<string, object>>();
            var result = new List<Dictionary<string, object>>();
            foreach (Dictionary<string, object> key in (object[])application["keyCredentials"])
            {
                var credential = new Dictionary<string, object>(key);
                object keyId;
                var old = credential.TryGetValue("keyId", out keyId) && keyId != null ? stored.FirstOrDefault(s => (string)s["keyId"] == (string)keyId) : null;
                if (!credential.ContainsKey("key") || credential["key"] == null)
                {
                    if (old == null)
                    {
                        Program.Reply(context, 400, Error("Request_BadRequest", "keyCredentials: a new credential needs its key."));
                        return false;
                    }
                    credential["key"] = old["key"];
                }
                if (old == null) credential["keyId"] = Guid.NewGuid().ToString();
                result.Add(credential);
            }
            application["keyCredentials"] = result.ToArray();
            return true;
        }

        private bool ServicePrincipals(HttpListenerContext context, string method, string[] parts)
        {
            if (parts.Length == 1 && method == "GET")
            {
                IEnumerable<Dictionary<string, object>> found = servicePrincipals.Values;
                string filter = context.Request.QueryString["$filter"];
                if (filter != null)
                {
                    var match = Regex.Match(filter, "^appId eq '([^']*)'$");
                    if (!match.Success)
                    {
                        Program.Reply(context, 400, Error("Request_UnsupportedQuery", "Unsupported $filter: " + filter));
                        return true;
                    }
                    found = found.Where(s => (string)s["appId"] == match.Groups[1].Value);
                }
                Program.Reply(context, 200, List(found));
                return true;
            }
            if (parts.Length == 1 && method == "POST")
            {
                var body = Program.Json.DeserializeObject(Program.Body(context)) as Dictionary<string, object>;
                string appId = body != null && body.ContainsKey("appId") ? body["appId"] as string : null;
                var application = applications.Values.FirstOrDefault(a => (string)a["appId"] == appId);
                if (application == null)
                {
                    Program.Reply(context, 400, Error("Request_BadRequest", "The appId '" + appId + "' of the service principal does not reference a valid application."));
                    return true;
                }
                if (servicePrincipals.Values.Any(s => (string)s["appId"] == appId))
                {
                    Program.Reply(context, 409, Error("Request_MultipleObjectsWithSameKeyValue", "A service principal with the appId '" + appId + "' already exists."));
                    return true;
                }
                Program.Reply(context, 201, AddServicePrincipal(appId, (string)application["displayName"]));
                return true;
            }
            if (parts.Length == 3 && parts[2] == "appRoleAssignments")
            {
                Dictionary<string, object> principal;
                if (!servicePrincipals.TryGetValue(parts[1], out principal))
                {
                    Program.Reply(context, 404, Error("Request_ResourceNotFound", "Resource '" + parts[1] + "' does not exist."));
                    return true;
                }
                if (method == "GET")
                {
                    Program.Reply(context, 200, List(appRoleAssignments.Where(a => (string)a["principalId"] == parts[1])));
                    return true;
                }
                if (method == "POST")
                {
                    var body = Program.Json.DeserializeObject(Program.Body(context)) as Dictionary<string, object>;
                    string resourceId = body != null && body.ContainsKey("resourceId") ? body["resourceId"] as string : null;
                    string appRoleId = body != null && body.ContainsKey("appRoleId") ? body["appRoleId"] as string : null;
                    if ((body["principalId"] as string) != parts[1] || resourceId == null || !servicePrincipals.ContainsKey(resourceId) || appRoleId == null)
                    {
                        Program.Reply(context, 400, Error("Request_BadRequest", "principalId, resourceId and appRoleId must name existing objects."));
                        return true;
                    }
                    if (appRoleAssignments.Any(a => (string)a["principalId"] == parts[1] && (string)a["resourceId"] == resourceId && (string)a["appRoleId"] == appRoleId))
                    {
                        Program.Reply(context, 400, Error("Request_BadRequest", "Permission being assigned already exists on the object."));
                        return true;
                    }
                    var assignment = new Dictionary<string, object>
                    {
                        { "id", Guid.NewGuid().ToString("N") }, { "principalId", parts[1] }, { "principalDisplayName", principal["displayName"] },
                        { "resourceId", resourceId }, { "resourceDisplayName", servicePrincipals[resourceId]["displayName"] }, { "appRoleId", appRoleId },
                        { "createdDateTime", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ") },
                    };
                    appRoleAssignments.Add(assignment);
                    Program.Reply(context, 201, assignment);
                    return true;
                }
            }
            return false;
        }

        private Dictionary<string, object> AddServicePrincipal(string appId, string displayName)
        {
            var servicePrincipal = new Dictionary<string, object> { { "id", Guid.NewGuid().ToString() }, { "appId", appId }, { "displayName", displayName } };
            servicePrincipals[(string)servicePrincipal["id"]] = servicePrincipal;
            return servicePrincipal;
        }

        // As Graph does, a read never returns the key of a key credential.
        private static Dictionary<string, object> Public(Dictionary<string, object> application)
        {
            var copy = new Dictionary<string, object>(application);
            if (copy.ContainsKey("keyCredentials") && copy["keyCredentials"] != null)
            {
                copy["keyCredentials"] = ((object[])copy["keyCredentials"]).Cast<Dictionary<string, object>>()
                    .Select(k => { var c = new Dictionary<string, object>(k); c["key"] = null; return c; }).ToArray();
            }
            return copy;
        }

        private static Dictionary<string, object> List(IEnumerable<Dictionary<string, object>> items)
        {
            return new Dictionary<string, object> { { "value", items.ToArray() } };
        }

        private static string[] Words(string text)
        {
            return Regex.Split(text.ToLowerInvariant(), "[^\\p{L}\\p{N}]+").Where(w => w != "").ToArray();
        }
    }
}
