// Stand-in for Entra ID sign-in (login host): instance discovery, OpenID configuration and the OAuth 2.0
// device code flow (devicecode + token endpoints). A device code is approved at its second poll
// (the first answers authorization_pending), or refused when the stand-in runs with --deny.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace EntraGraph
{
    public class EntraSignIn
    {
        private readonly string baseUrl;
        private readonly bool deny;
        public readonly string TenantId = Guid.NewGuid().ToString();
        private readonly string userId = Guid.NewGuid().ToString();
        private readonly Dictionary<string, int> pollsByDeviceCode = new Dictionary<string, int>();
        private readonly HashSet<string> tokens = new HashSet<string>();
        private readonly object sync = new object();

        public EntraSignIn(string baseUrl, bool deny)
        {
            this.baseUrl = baseUrl;
            this.deny = deny;
        }

        public bool IsValidToken(string token)
        {
            lock (sync) return token != null && tokens.Contains(token);
        }

        public bool Handle(HttpListenerContext context, string path)
        {
            string[] parts = path.Trim('/').Split('/');
            if (parts.Length < 2) return false;
            string tenant = parts[0];
            string rest = string.Join("/", parts.Skip(1));
            string authority = baseUrl + "/" + tenant;
            if (rest == "discovery/instance")
            {
                string host = new Uri(baseUrl).Authority;
                Program.Reply(context, 200, new Dictionary<string, object>
                {
                    { "tenant_discovery_endpoint", authority + "/v2.0/.well-known/openid-configuration" },
                    { "api-version", "1.1" },
                    { "metadata", new[] { new Dictionary<string, object> { { "preferred_network", host }, { "preferred_cache", host }, { "aliases", new[] { host } } } } },
                });
                return true;
            }
            if (rest == "v2.0/.well-known/openid-configuration")
            {
                Program.Reply(context, 200, new Dictionary<string, object>
                {
                    { "authorization_endpoint", authority + "/oauth2/v2.0/authorize" },
                    { "token_endpoint", authority + "/oauth2/v2.0/token" },
                    { "device_authorization_endpoint", authority + "/oauth2/v2.0/devicecode" },
                    { "issuer", baseUrl + "/" + TenantId + "/v2.0" },
                });
                return true;
            }
            if (rest == "oauth2/v2.0/devicecode" && context.Request.HttpMethod == "POST")
            {
                var form = HttpUtility.ParseQueryString(Program.Body(context));
                string deviceCode = Guid.NewGuid().ToString("N");
                string userCode = deviceCode.Substring(0, 8).ToUpper();
                lock (sync) pollsByDeviceCode[deviceCode] = 0;
                string verificationUri = baseUrl + "/devicelogin";
                Program.Reply(context, 200, new Dictionary<string, object>
                {
                    { "user_code", userCode },
                    { "device_code", deviceCode },
                    { "verification_uri", verificationUri },
                    { "expires_in", 900 },
                    { "interval", 1 },
                    { "message", "To sign in, open " + verificationUri + " and enter the code " + userCode + "." },
                });
                return true;
            }
            if (rest == "oauth2/v2.0/token" && context.Request.HttpMethod == "POST")
            {
                var form = HttpUtility.ParseQueryString(Program.Body(context));
                Token(context, form);
                return true;
            }
            return false;
        }

        private void Token(HttpListenerContext context, NameValueCollection form)
        {
            string deviceCode = form["device_code"];
            int polls;
            lock (sync)
            {
                if ((form["grant_type"] != "device_code" && form["grant_type"] != "urn:ietf:params:oauth:grant-type:device_code") || deviceCode == null || !pollsByDeviceCode.TryGetValue(deviceCode, out polls))
                {
                    Program.Reply(context, 400, OAuthError("invalid_grant", "Unknown device code or grant type."));
                    return;
                }
                pollsByDeviceCode[deviceCode] = ++polls;
            }
            if (polls < 2)
            {
                Program.Reply(context, 400, OAuthError("authorization_pending", "The user has not yet completed the sign-in."));
                return;
            }
            lock (sync) pollsByDeviceCode.Remove(deviceCode);
            if (deny)
            {
                Program.Reply(context, 400, OAuthError("authorization_declined", "The user declined the sign-in."));
                return;
            }
            string accessToken = Convert.ToBase64String(Guid.NewGuid().ToByteArray()) + Convert.ToBase64String(Guid.NewGuid().ToByteArray());
            lock (sync) tokens.Add(accessToken);
            long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            var idToken = new Dictionary<string, object>
            {
                { "aud", form["client_id"] }, { "iss", baseUrl + "/" + TenantId + "/v2.0" }, { "iat", now }, { "nbf", now }, { "exp", now + 3600 },
                { "oid", userId }, { "sub", userId }, { "tid", TenantId }, { "name", "Stand-in Admin" },
                { "preferred_username", "admin@standin.onmicrosoft.com" }, { "ver", "2.0" },
            };
            Program.Reply(context, 200, new Dictionary<string, object>
            {
                { "token_type", "Bearer" },
                { "scope", form["scope"] ?? "openid profile offline_access" },
                { "expires_in", 3600 },
                { "ext_expires_in", 3600 },
                { "access_token", accessToken },
                { "refresh_token", Guid.NewGuid().ToString("N") },
                { "id_token", Base64Url("{\"alg\":\"none\",\"typ\":\"JWT\"}") + "." + Base64Url(Program.Json.Serialize(idToken)) + "." },
                { "client_info", Base64Url(Program.Json.Serialize(new Dictionary<string, object> { { "uid", userId }, { "utid", TenantId } })) },
            });
        }

        private static Dictionary<string, object> OAuthError(string error, string description)
        {
            return new Dictionary<string, object> { { "error", error }, { "error_description", description }, { "error_codes", new int[0] } };
        }

        private static string Base64Url(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
