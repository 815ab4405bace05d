using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace BackEnd.Tests.CloudStorage.Dropbox
{
	// Starts stubs/cloud-apis' DropboxApi on 127.0.0.1 and, in front of it, a small forward HTTP proxy: the engine
	// sends to the fixed Dropbox hosts (api/content/notify.dropboxapi.com), so it is pointed at the stand-in by its
	// Proxy setting (no SSL to the proxy: requests in absolute form), and the proxy hands each request to the
	// stand-in as /<host><path>. Both stop on Dispose.
	sealed class DropboxStandIn : IDisposable
	{
		readonly Process process;
		readonly TcpListener proxy;
		readonly Uri target;
		public readonly string Folder;
		public readonly string Token;
		public int ProxyPort { get { return ((IPEndPoint)proxy.LocalEndpoint).Port; } }

		public DropboxStandIn()
		{
			string root = FindRoot();
			string exe = Path.Combine(root, "stubs", "cloud-apis", "bin", "Release", "CloudApis.exe");
			if (!File.Exists(exe)) throw new FileNotFoundException("CloudApis.exe is not built", exe);
			Folder = Path.Combine(Path.GetTempPath(), "dropboxstandin-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Folder);
			var start = new ProcessStartInfo("mono", "\"" + exe + "\" DropboxApi 0 \"" + Folder + "\" --until-stdin-closes")
			{
				UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, CreateNoWindow = true
			};
			process = Process.Start(start);
			string line = process.StandardOutput.ReadLine() ?? "";
			if (!line.StartsWith("LISTENING ")) throw new InvalidOperationException("DropboxApi did not start: " + line);
			target = new Uri(line.Substring(10).Trim());
			Token = File.ReadAllText(Path.Combine(Folder, "access-token.txt"));

			proxy = new TcpListener(IPAddress.Loopback, 0);
			proxy.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		static string FindRoot()
		{
			string dir = Path.GetDirectoryName(typeof(DropboxStandIn).Assembly.Location);
			while (dir != null && !File.Exists(Path.Combine(dir, "BackEnd.sln"))) dir = Path.GetDirectoryName(dir);
			return dir ?? Directory.GetCurrentDirectory();
		}

		void Serve()
		{
			while (true)
			{
				TcpClient client;
				try { client = proxy.AcceptTcpClient(); }
				catch (Exception) { return; }
				new Thread(() => Forward(client)) { IsBackground = true }.Start();
			}
		}

		// Reads the request head, turns the absolute-form target into /<host><path> for the stand-in and pipes
		// the rest both ways (the engine asks for Connection: close).
		void Forward(TcpClient client)
		{
			using (client)
			using (var server = new TcpClient(target.Host, target.Port))
			{
				NetworkStream from = client.GetStream(), to = server.GetStream();
				var head = new StringBuilder();
				int b;
				while ((b = from.ReadByte()) >= 0)
				{
					head.Append((char)b);
					if (head.Length >= 4 && head.ToString(head.Length - 4, 4) == "\r\n\r\n") break;
				}
				string[] lines = head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.None);
				string[] request = lines[0].Split(' ');
				Uri requested = new Uri(request[1]);
				request[1] = "/" + requested.Host + requested.PathAndQuery;
				lines[0] = string.Join(" ", request);
				for (int i = 1; i < lines.Length; i++)
					if (lines[i].StartsWith("Host:", StringComparison.OrdinalIgnoreCase)) lines[i] = "Host: " + target.Authority;
				byte[] rewritten = Encoding.ASCII.GetBytes(string.Join("\r\n", lines));
				to.Write(rewritten, 0, rewritten.Length);
				var upstream = new Thread(() => { try { from.CopyTo(to); } catch (Exception) { } }) { IsBackground = true };
				upstream.Start();
				try { to.CopyTo(from); } catch (Exception) { }
			}
		}

		public void Dispose()
		{
			proxy.Stop();
			try { process.StandardInput.Close(); } catch (Exception) { }
			if (!process.WaitForExit(5000)) process.Kill();
			process.Dispose();
			try { Directory.Delete(Folder, true); } catch (Exception) { }
		}
	}
}
