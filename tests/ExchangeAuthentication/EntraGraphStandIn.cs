using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;

namespace BackEnd.Tests.ExchangeAuthentication
{
    // Starts stubs/entra-graph on a free 127.0.0.1 port, trusts its certificate in a private Mono store
    // (XDG_CONFIG_HOME of the runs) and runs ExchangeAuthentication.exe against it; stops it on Dispose.
    public class EntraGraphStandIn : IDisposable
    {
        public static readonly string Root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(EntraGraphStandIn).Assembly.Location), "..", "..", ".."));
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "exchauth-" + Guid.NewGuid().ToString("N"));
        public readonly string BaseUrl;
        private readonly Process process;
        private readonly X509Certificate2 certificate;

        public EntraGraphStandIn() : this(false) { }

        public EntraGraphStandIn(bool deny)
        {
            Directory.CreateDirectory(Dir);
            string cert = Path.Combine(Dir, "standin.crt");
            process = Start("mono", Quote(Path.Combine(Root, "stubs/entra-graph/bin/Release/EntraGraph.exe")) + " --port 0 --cert " + Quote(cert) + " --until-stdin-closes" + (deny ? " --deny" : ""), true);
            try
            {
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null && !line.StartsWith("LISTENING ")) { }
                BaseUrl = line.Substring("LISTENING ".Length);
                new Thread(() => process.StandardOutput.ReadToEnd()) { IsBackground = true }.Start();
                Start("cert-sync", "--user " + Quote(cert), false).WaitForExit();
                certificate = new X509Certificate2(cert);
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        public int Run(params string[] args)
        {
            var all = new[] { "-Authority", BaseUrl + "/common/", "-GraphUrl", BaseUrl + "/v1.0", "-Inifilename", Path.Combine(Dir, "status.ini"), "-Logfilename", Path.Combine(Dir, "log.txt") }.Concat(args);
            var run = Start("mono", Quote(Path.Combine(Path.GetDirectoryName(typeof(EntraGraphStandIn).Assembly.Location), "ExchangeAuthentication.exe")) + " " + string.Join(" ", all.Select(Quote)), false);
            if (!run.WaitForExit(120000)) { run.Kill(); throw new TimeoutException("ExchangeAuthentication.exe"); }
            return run.ExitCode;
        }

        public string Log { get { return File.ReadAllText(Path.Combine(Dir, "log.txt")); } }

        public string Ini(string section, string key)
        {
            string text = File.ReadAllText(Path.Combine(Dir, "status.ini"));
            var match = Regex.Match(text, @"\[" + section + @"\][^\[]*?^" + key + @"=(.*?)\r?$", RegexOptions.Multiline);
            return match.Success ? match.Groups[1].Value : null;
        }

        // Reads the stand-in's Graph as any client does: device-code sign-in, then GET with the token.
        public JsonElement Graph(string path)
        {
            var handler = new HttpClientHandler { ServerCertificateCustomValidationCallback = (m, c, ch, e) => c.RawData.SequenceEqual(certificate.RawData) };
            using (var http = new HttpClient(handler))
            {
                var form = new FormUrlEncodedContent(new Dictionary<string, string> { { "client_id", "tests" }, { "scope", "openid" } });
                string deviceCode = JsonDocument.Parse(http.PostAsync(BaseUrl + "/common/oauth2/v2.0/devicecode", form).Result.Content.ReadAsStringAsync().Result).RootElement.GetProperty("device_code").GetString();
                string token = null;
                while (token == null)
                {
                    var poll = new FormUrlEncodedContent(new Dictionary<string, string> { { "grant_type", "device_code" }, { "device_code", deviceCode }, { "client_id", "tests" } });
                    var answer = JsonDocument.Parse(http.PostAsync(BaseUrl + "/common/oauth2/v2.0/token", poll).Result.Content.ReadAsStringAsync().Result).RootElement;
                    if (answer.TryGetProperty("access_token", out var accessToken)) token = accessToken.GetString();
                }
                http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                return JsonDocument.Parse(http.GetStringAsync(BaseUrl + "/v1.0/" + path).Result).RootElement;
            }
        }

        public JsonElement[] ApplicationsNamed(string name)
        {
            return Graph("applications").GetProperty("value").EnumerateArray().Where(a => a.GetProperty("displayName").GetString() == name).ToArray();
        }

        public JsonElement[] RoleAssignmentsOf(string appId)
        {
            string id = Graph("servicePrincipals?$filter=" + Uri.EscapeDataString("appId eq '" + appId + "'")).GetProperty("value")[0].GetProperty("id").GetString();
            return Graph("servicePrincipals/" + id + "/appRoleAssignments").GetProperty("value").EnumerateArray().ToArray();
        }

        private Process Start(string file, string arguments, bool readOutput)
        {
            var info = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardInput = readOutput, RedirectStandardOutput = true, RedirectStandardError = true };
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = Dir;
            var started = Process.Start(info);
            if (!readOutput)
            {
                started.OutputDataReceived += (s, e) => { };
                started.BeginOutputReadLine();
            }
            started.ErrorDataReceived += (s, e) => { };
            started.BeginErrorReadLine();
            return started;
        }

        private static string Quote(string text)
        {
            return "\"" + text.Replace("\"", "\\\"") + "\"";
        }

        public void Dispose()
        {
            try { process.Kill(); process.WaitForExit(5000); } catch (InvalidOperationException) { }
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}
