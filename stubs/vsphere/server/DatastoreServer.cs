// Stand-in for the ESXi host's datastore file pages (https://HOST/folder/PATH?dcPath=DC&dsName=DS):
// GET of a folder gives the host's HTML index (a table: name, last modified, size), GET of a file its bytes,
// PUT stores a file (a multipart/form-data body, as WebClient.UploadFile sends it, is unwrapped).
// The datastores and the user are read from the same inventory file as the VimService stand-in.
// Start: mono DatastoreServer.exe INVENTORY PORT [--cert FILE]   (HTTPS on 127.0.0.1:PORT, a self-signed certificate made
// with openssl, which --cert writes to FILE for the client to trust; it stops when its standard input closes or it is killed).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Web;

namespace ZenneTo.Stubs
{
    static class DatastoreServer
    {
        static Dictionary<string, string> datastores = new Dictionary<string, string>();
        static string user = "", password = "";
        static X509Certificate2 certificate;

        static int Main(string[] args)
        {
            foreach (string line in File.ReadAllLines(args[0]))
            {
                string[] w = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (w.Length >= 3 && w[0] == "datastore") datastores[w[1]] = w[2];
                if (w.Length >= 2 && w[0] == "user") user = w[1];
                if (w.Length >= 2 && w[0] == "password") password = w[1];
            }
            certificate = MakeCertificate();
            if (args.Length > 3 && args[2] == "--cert")
                File.WriteAllText(args[3], "-----BEGIN CERTIFICATE-----\n" + Convert.ToBase64String(certificate.RawData, Base64FormattingOptions.InsertLineBreaks) + "\n-----END CERTIFICATE-----\n");
            TcpListener listener = new TcpListener(IPAddress.Loopback, Int32.Parse(args[1]));
            listener.Start();
            Console.WriteLine("listening on https://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            new Thread(() => { while (true) { TcpClient c = listener.AcceptTcpClient(); new Thread(() => Serve(c)) { IsBackground = true }.Start(); } }) { IsBackground = true }.Start();
            while (Console.In.ReadLine() != null) { }
            return 0;
        }

        static X509Certificate2 MakeCertificate()
        {
            string dir = Path.Combine(Path.GetTempPath(), "datastore-server-" + Process.GetCurrentProcess().Id);
            Directory.CreateDirectory(dir);
            try
            {
                Run("req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -subj /CN=127.0.0.1 -addext subjectAltName=IP:127.0.0.1,DNS:127.0.0.1 -days 2", dir);
                Run("pkcs12 -export -out cert.pfx -inkey key.pem -in cert.pem -passout pass:x -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1", dir);
                return new X509Certificate2(File.ReadAllBytes(Path.Combine(dir, "cert.pfx")), "x");
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        static void Run(string args, string dir)
        {
            ProcessStartInfo psi = new ProcessStartInfo("openssl", args) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardError = true };
            using (Process p = Process.Start(psi))
            {
                p.StandardError.ReadToEnd();
                p.WaitForExit();
            }
        }

        static string ReadLine(Stream s)
        {
            StringBuilder sb = new StringBuilder();
            int b;
            while ((b = s.ReadByte()) != -1 && b != '\n')
                if (b != '\r') sb.Append((char)b);
            return sb.ToString();
        }

        static void Serve(TcpClient client)
        {
            using (client)
            using (SslStream s = new SslStream(client.GetStream()))
            {
                try
                {
                    s.AuthenticateAsServer(certificate, false, System.Security.Authentication.SslProtocols.Tls12, false);
                    string[] request = ReadLine(s).Split(' ');
                    Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    string h;
                    while ((h = ReadLine(s)) != "")
                        headers[h.Substring(0, h.IndexOf(':'))] = h.Substring(h.IndexOf(':') + 1).Trim();
                    Handle(s, request[0], new Uri("https://127.0.0.1" + request[1]), headers);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e.Message);
                }
            }
        }

        static void Reply(Stream s, int code, string reason, byte[] body, string type = "text/html", string extra = "")
        {
            byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + code + " " + reason + "\r\nContent-Type: " + type + "\r\nContent-Length: " + body.Length + "\r\n" + extra + "Connection: close\r\n\r\n");
            s.Write(head, 0, head.Length);
            s.Write(body, 0, body.Length);
            s.Flush();
        }

        static void Handle(Stream s, string method, Uri uri, Dictionary<string, string> headers)
        {
            string auth, cookie;
            bool authorized = headers.TryGetValue("Cookie", out cookie) && cookie.Contains("vmware_soap_session");
            if (!authorized && headers.TryGetValue("Authorization", out auth) && auth.StartsWith("Basic "))
                authorized = Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6))) == user + ":" + password;
            if (!authorized)
            {
                Reply(s, 401, "Unauthorized", new byte[0], "text/plain", "WWW-Authenticate: Basic realm=\"VMware HTTP server\"\r\n");
                return;
            }
            var query = HttpUtility.ParseQueryString(uri.Query);
            string folder;
            if (!uri.AbsolutePath.StartsWith("/folder") || query["dsName"] == null || !datastores.TryGetValue(query["dsName"], out folder))
            {
                Reply(s, 404, "Not Found", Encoding.ASCII.GetBytes("Not Found"));
                return;
            }
            string relative = HttpUtility.UrlDecode(uri.AbsolutePath.Substring("/folder".Length)).Trim('/');
            string local = Path.Combine(folder, relative);
            if (method == "PUT")
            {
                string expect;
                if (headers.TryGetValue("Expect", out expect) && expect.StartsWith("100"))
                {
                    byte[] cont = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                    s.Write(cont, 0, cont.Length);
                }
                if (!Directory.Exists(Path.GetDirectoryName(local)))
                {
                    Reply(s, 404, "Not Found", Encoding.ASCII.GetBytes("Not Found"));
                    return;
                }
                Receive(s, local, Int64.Parse(headers["Content-Length"]), headers.ContainsKey("Content-Type") ? headers["Content-Type"] : "");
                Reply(s, 201, "Created", new byte[0]);
            }
            else if (Directory.Exists(local))
                Reply(s, 200, "OK", Encoding.UTF8.GetBytes(Index(local, relative, query["dcPath"], query["dsName"])));
            else if (File.Exists(local))
                Reply(s, 200, "OK", File.ReadAllBytes(local), "application/octet-stream");
            else
                Reply(s, 404, "Not Found", Encoding.ASCII.GetBytes("Not Found"));
        }

        // The body goes to the file; a multipart body gives only its first part's content.
        static void Receive(Stream s, string local, long length, string type)
        {
            string boundary = type.StartsWith("multipart/form-data") ? "--" + type.Substring(type.IndexOf("boundary=") + 9) : null;
            string tmp = local + ".part";
            using (FileStream f = File.Create(tmp))
            {
                byte[] buf = new byte[65536];
                while (length > 0)
                {
                    int n = s.Read(buf, 0, (int)Math.Min(buf.Length, length));
                    if (n <= 0) break;
                    f.Write(buf, 0, n);
                    length -= n;
                }
            }
            if (boundary == null)
            {
                File.Copy(tmp, local, true);
            }
            else
            {
                byte[] all = File.ReadAllBytes(tmp);
                int start = IndexOf(all, Encoding.ASCII.GetBytes("\r\n\r\n"), 0) + 4;
                int end = IndexOf(all, Encoding.ASCII.GetBytes("\r\n" + boundary), start);
                using (FileStream f = File.Create(local))
                    f.Write(all, start, end - start);
            }
            File.Delete(tmp);
        }

        static int IndexOf(byte[] data, byte[] what, int from)
        {
            for (int i = from; i <= data.Length - what.Length; i++)
            {
                int j = 0;
                while (j < what.Length && data[i + j] == what[j]) j++;
                if (j == what.Length) return i;
            }
            return -1;
        }

        static string Index(string local, string relative, string dcPath, string dsName)
        {
            StringBuilder sb = new StringBuilder("<html><head><meta http-equiv=\"content-type\" content=\"text/html; charset=utf-8\"><title>Index of " + relative + "</title></head><body><h1>Index of " + dsName + "/" + relative + "</h1><table><tr><th>Name</th><th>Last modified</th><th>Size</th></tr>");
            string prefix = relative == "" ? "" : relative + "/";
            string q = "?dcPath=" + HttpUtility.UrlEncode(dcPath ?? "") + "&amp;dsName=" + HttpUtility.UrlEncode(dsName);
            foreach (string d in Directory.GetDirectories(local))
                sb.Append("<tr><td><a href=\"/folder/" + HttpUtility.UrlPathEncode(prefix + Path.GetFileName(d)) + "/" + q + "\">" + Path.GetFileName(d) + "/</a></td><td align=\"right\">" + Directory.GetLastWriteTime(d).ToString("dd-MMM-yyyy HH:mm") + "</td><td align=\"right\">  - </td></tr>");
            foreach (string f in Directory.GetFiles(local))
                sb.Append("<tr><td><a href=\"/folder/" + HttpUtility.UrlPathEncode(prefix + Path.GetFileName(f)) + q + "\">" + Path.GetFileName(f) + "</a></td><td align=\"right\">" + File.GetLastWriteTime(f).ToString("dd-MMM-yyyy HH:mm") + "</td><td align=\"right\">" + new FileInfo(f).Length + "</td></tr>");
            return sb.Append("</table></body></html>").ToString();
        }
    }
}
