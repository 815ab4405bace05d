// Stand-in for an OAuth 2.0 authorization server (RFC 6749), the server the Oauth component's engine
// (OAuthAuthorizer) gets its tokens from. Registered clients are read from DATAFOLDER/clients.txt, one
// "client_id client_secret redirect_prefix" a line (redirect_prefix optional). Endpoints:
//   GET  /authorize  response_type=code: the "user" consents at once; 302 to redirect_uri?code=..&state=..
//   GET  /common/adminconsent  Microsoft 365 admin consent: the "admin" consents at once; 302 to
//                    redirect_uri?tenant=..&admin_consent=True&state=..
//   POST /token      grant_type=authorization_code (code, redirect_uri, PKCE code_verifier when a challenge
//                    was given), client_credentials, password, refresh_token; client by HTTP Basic or body
//   GET  /userinfo   checks a Bearer token issued here; 401 when unknown or expired
// Codes and tokens are random, issued and checked here, kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;

namespace CloudApis
{
    public class OAuthApi : IApiService
    {
        private const int Lifetime = 3600;
        private readonly object sync = new object();
        private readonly Dictionary<string, string[]> clients = new Dictionary<string, string[]>();
        private readonly Dictionary<string, Grant> codes = new Dictionary<string, Grant>();
        private readonly Dictionary<string, Grant> accessTokens = new Dictionary<string, Grant>();
        private readonly Dictionary<string, Grant> refreshTokens = new Dictionary<string, Grant>();

        private sealed class Grant
        {
            public string ClientId, Scope, RedirectUri, Challenge, ChallengeMethod, Subject;
            public DateTime Expires;
        }

        public void Start(string baseUrl, string dataFolder)
        {
            string file = Path.Combine(dataFolder, "clients.txt");
            if (!File.Exists(file)) return;
            foreach (string line in File.ReadAllLines(file))
            {
                string[] f = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length >= 2) clients[f[0]] = f;
            }
        }

        public void Handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath.TrimEnd('/');
            lock (sync)
            {
                if ((path == "/authorize" || path == "/common/adminconsent") && context.Request.HttpMethod == "GET") Authorize(context);
                else if (path == "/token" && context.Request.HttpMethod == "POST") Token(context);
                else if (path == "/userinfo") UserInfo(context);
                else WriteJson(context.Response, 404, Error("not_found", "no such endpoint"));
            }
        }

        private void Authorize(HttpListenerContext context)
        {
            var q = context.Request.QueryString;
            string clientId = q["client_id"] ?? "", redirect = q["redirect_uri"] ?? "";
            string[] client;
            if (!clients.TryGetValue(clientId, out client) || redirect.Length == 0
                || (client.Length > 2 && !redirect.StartsWith(client[2], StringComparison.Ordinal)))
            {
                // no safe place to send the user back to: answer the browser directly
                WriteJson(context.Response, 400, Error("invalid_request", "unknown client_id or redirect_uri"));
                return;
            }
            string back;
            if (context.Request.Url.AbsolutePath.EndsWith("/adminconsent", StringComparison.Ordinal))
                back = Append(redirect, "tenant=tenant-" + Uri.EscapeDataString(clientId) + "&admin_consent=True");
            else if (q["response_type"] != "code")
                back = Append(redirect, "error=unsupported_response_type");
            else
            {
                string code = NewSecret();
                codes[code] = new Grant {
                    ClientId = clientId, Scope = q["scope"] ?? "", RedirectUri = redirect, Subject = "user-" + clientId,
                    Challenge = q["code_challenge"], ChallengeMethod = q["code_challenge_method"] ?? "plain",
                    Expires = DateTime.UtcNow.AddMinutes(5) };
                back = Append(redirect, "code=" + Uri.EscapeDataString(code));
            }
            if (!string.IsNullOrEmpty(q["state"])) back += "&state=" + Uri.EscapeDataString(q["state"]);
            context.Response.StatusCode = 302;
            context.Response.RedirectLocation = back;
            context.Response.ContentLength64 = 0;
            context.Response.Close();
        }

        private void Token(HttpListenerContext context)
        {
            string text;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) text = reader.ReadToEnd();
            var form = HttpUtility.ParseQueryString(text);

            // client authentication: HTTP Basic, else client_id/client_secret in the body
            string clientId = form["client_id"], secret = form["client_secret"];
            string auth = context.Request.Headers["Authorization"];
            if (auth != null && auth.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                string pair = Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6).Trim()));
                int colon = pair.IndexOf(':');
                if (colon >= 0)
                {
                    clientId = Uri.UnescapeDataString(pair.Substring(0, colon));
                    secret = Uri.UnescapeDataString(pair.Substring(colon + 1));
                }
            }
            string[] client;
            if (clientId == null || !clients.TryGetValue(clientId, out client) || client[1] != secret)
            {
                context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"token\"");
                WriteJson(context.Response, 401, Error("invalid_client", "client authentication failed"));
                return;
            }

            Grant grant;
            switch (form["grant_type"])
            {
                case "authorization_code":
                    {
                        string code = form["code"] ?? "";
                        if (!codes.TryGetValue(code, out grant) || grant.ClientId != clientId || grant.Expires < DateTime.UtcNow)
                        {
                            WriteJson(context.Response, 400, Error("invalid_grant", "unknown or expired code"));
                            return;
                        }
                        codes.Remove(code);
                        if ((form["redirect_uri"] ?? "") != grant.RedirectUri)
                        {
                            WriteJson(context.Response, 400, Error("invalid_grant", "redirect_uri does not match"));
                            return;
                        }
                        if (grant.Challenge != null && !VerifierMatches(form["code_verifier"], grant))
                        {
                            WriteJson(context.Response, 400, Error("invalid_grant", "code_verifier does not match"));
                            return;
                        }
                        break;
                    }
                case "client_credentials":
                    grant = new Grant { ClientId = clientId, Scope = form["scope"] ?? "", Subject = clientId };
                    break;
                case "password":
                    if (string.IsNullOrEmpty(form["username"]) || form["password"] != form["username"] + "-password")
                    {
                        WriteJson(context.Response, 400, Error("invalid_grant", "wrong username or password"));
                        return;
                    }
                    grant = new Grant { ClientId = clientId, Scope = form["scope"] ?? "", Subject = form["username"] };
                    break;
                case "refresh_token":
                    {
                        string token = form["refresh_token"] ?? "";
                        if (!refreshTokens.TryGetValue(token, out grant) || grant.ClientId != clientId)
                        {
                            WriteJson(context.Response, 400, Error("invalid_grant", "unknown refresh_token"));
                            return;
                        }
                        refreshTokens.Remove(token);
                        foreach (string old in accessTokens.Where(a => a.Value == grant).Select(a => a.Key).ToList()) accessTokens.Remove(old);
                        break;
                    }
                default:
                    WriteJson(context.Response, 400, Error("unsupported_grant_type", "grant_type " + form["grant_type"]));
                    return;
            }

            grant.Expires = DateTime.UtcNow.AddSeconds(Lifetime);
            string access = NewSecret();
            accessTokens[access] = grant;
            var answer = new Dictionary<string, object> {
                { "access_token", access }, { "token_type", "Bearer" }, { "expires_in", Lifetime }, { "scope", grant.Scope } };
            if (form["grant_type"] != "client_credentials")
            {
                string refresh = NewSecret();
                refreshTokens[refresh] = grant;
                answer["refresh_token"] = refresh;
            }
            context.Response.AddHeader("Cache-Control", "no-store");
            WriteJson(context.Response, 200, answer);
        }

        private void UserInfo(HttpListenerContext context)
        {
            string auth = context.Request.Headers["Authorization"] ?? "";
            Grant grant;
            if (!auth.StartsWith("Bearer ", StringComparison.Ordinal)
                || !accessTokens.TryGetValue(auth.Substring(7).Trim(), out grant) || grant.Expires < DateTime.UtcNow)
            {
                context.Response.AddHeader("WWW-Authenticate", "Bearer error=\"invalid_token\"");
                WriteJson(context.Response, 401, Error("invalid_token", "unknown or expired access token"));
                return;
            }
            WriteJson(context.Response, 200, new Dictionary<string, object> {
                { "sub", grant.Subject }, { "client_id", grant.ClientId }, { "scope", grant.Scope } });
        }

        private static bool VerifierMatches(string verifier, Grant grant)
        {
            if (string.IsNullOrEmpty(verifier)) return false;
            if (grant.ChallengeMethod != "S256") return verifier == grant.Challenge;
            using (var sha = SHA256.Create())
            {
                string hashed = Convert.ToBase64String(sha.ComputeHash(Encoding.ASCII.GetBytes(verifier)))
                    .TrimEnd('=').Replace('+', '-').Replace('/', '_');
                return hashed == grant.Challenge;
            }
        }

        private static string Append(string url, string query) { return url + (url.Contains("?") ? "&" : "?") + query; }

        private static string NewSecret()
        {
            byte[] bytes = new byte[24];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(bytes);
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private static Dictionary<string, object> Error(string code, string description)
        {
            return new Dictionary<string, object> { { "error", code }, { "error_description", description } };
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
