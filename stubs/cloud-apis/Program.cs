// Starts one of the cloud API stand-ins on 127.0.0.1: CloudApis.exe SERVICE PORT [DATAFOLDER] [--until-stdin-closes]
// SERVICE is the name of a class implementing IApiService (e.g. B2Api); PORT 0 picks a free port.
// Prints "LISTENING http://127.0.0.1:PORT/" when ready; runs until killed, or until its standard input
// closes when --until-stdin-closes is given (as the tests start it).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace CloudApis
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            bool untilStdinCloses = args.Contains("--until-stdin-closes");
            args = args.Where(a => a != "--until-stdin-closes").ToArray();
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: CloudApis.exe SERVICE PORT [DATAFOLDER]");
                return 2;
            }
            Type type = typeof(Program).Assembly.GetTypes()
                .FirstOrDefault(t => typeof(IApiService).IsAssignableFrom(t) && !t.IsInterface
                    && string.Equals(t.Name, args[0], StringComparison.OrdinalIgnoreCase));
            if (type == null)
            {
                Console.Error.WriteLine("unknown service " + args[0]);
                return 2;
            }
            int port = int.Parse(args[1]);
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            string baseUrl = "http://127.0.0.1:" + port + "/";
            string data = args.Length > 2 ? args[2] : Path.Combine(Path.GetTempPath(), "cloudapis-" + port);
            Directory.CreateDirectory(data);

            var service = (IApiService)Activator.CreateInstance(type);
            service.Start(baseUrl, data);
            var listener = new HttpListener();
            listener.Prefixes.Add(baseUrl);
            listener.Start();
            if (untilStdinCloses)
                new Thread(() => { Console.In.ReadToEnd(); Environment.Exit(0); }) { IsBackground = true }.Start();
            Console.WriteLine("LISTENING " + baseUrl);
            Console.Out.Flush();
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    try { service.Handle(context); }
                    catch (Exception ex)
                    {
                        try
                        {
                            context.Response.StatusCode = 500;
                            using (var w = new StreamWriter(context.Response.OutputStream)) w.Write(ex.Message);
                        }
                        catch { }
                    }
                });
            }
        }
    }
}
