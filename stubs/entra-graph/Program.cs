// Stand-in for Entra ID sign-in and Microsoft Graph (hosts this machine lacks), for 001 ExchangeAuthentication.
// Serves both over HTTPS on 127.0.0.1: the sign-in under /<tenant>/..., Graph under /v1.0/...
// Usage: mono EntraGraph.exe [--port N] [--cert file.crt] [--deny]
//   --port 0 (default) takes a free port; the first line printed is "LISTENING https://127.0.0.1:<port>"
//   --cert writes the (self-signed) server certificate there, for the client to trust
//   --deny makes the sign-in refuse every device code
//   --until-stdin-closes stops the stand-in when its standard input closes (as when the test that started it ends)
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace EntraGraph
{
    public class Program
    {
        public static readonly JavaScriptSerializer Json = new JavaScriptSerializer();

        public static void Main(string[] args)
        {
            int port = 0;
            string certPath = null;
            bool deny = false;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[++i]);
                else if (args[i] == "--cert") certPath = args[++i];
                else if (args[i] == "--deny") deny = true;
                else if (args[i] == "--until-stdin-closes") new Thread(() => { Console.In.ReadToEnd(); Environment.Exit(0); }) { IsBackground = true }.Start();
                else throw new ArgumentException("unknown argument " + args[i]);
            }

            var inner = new TcpListener(IPAddress.Loopback, 0);
            inner.Start();
            int innerPort = ((IPEndPoint)inner.LocalEndpoint).Port;
            inner.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + innerPort + "/");
            listener.Start();

            var front = new TlsFront(port, innerPort);
            if (certPath != null) File.WriteAllText(certPath, "-----BEGIN CERTIFICATE-----\n" + Convert.ToBase64String(front.Certificate.RawData, Base64FormattingOptions.InsertLineBreaks) + "\n-----END CERTIFICATE-----\n");
            string baseUrl = "https://127.0.0.1:" + front.Port;
            var signIn = new EntraSignIn(baseUrl, deny);
            var graph = new GraphDirectory(signIn);
            front.Start();
            Console.WriteLine("LISTENING " + baseUrl);
            Console.Out.Flush();

            while (true)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    try
                    {
                        string path = context.Request.Url.AbsolutePath;
                        Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery);
                        bool handled = path.StartsWith("/v1.0/") ? graph.Handle(context, path.Substring(5)) : signIn.Handle(context, path);
                        if (!handled) Reply(context, 404, GraphDirectory.Error("Request_ResourceNotFound", "No route for " + path));
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("stand-in error: " + e);
                        try { Reply(context, 500, GraphDirectory.Error("InternalServerError", e.Message)); } catch { }
                    }
                });
            }
        }

        public static string Body(HttpListenerContext context)
        {
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) return reader.ReadToEnd();
        }

        public static void Reply(HttpListenerContext context, int status, object body)
        {
            context.Response.StatusCode = status;
            if (body != null)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(Json.Serialize(body));
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            context.Response.Close();
        }
    }
}
