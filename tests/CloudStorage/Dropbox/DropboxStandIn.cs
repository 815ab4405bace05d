using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace BackEnd.Tests.CloudStorage.Dropbox
{
	// Starts one of stubs/cloud-apis' proxied services (DropboxApi, BoxApi) on 127.0.0.1 (with the forward proxy it
	// carries: the engine sends to the service's fixed hosts, so it is pointed at the stand-in by its Proxy setting,
	// and accepts the certificate the proxy ends the https tunnels with) and stops it on Dispose; the tests of a
	// class share one.
	public class ProxiedApiStandIn : IDisposable
	{
		readonly Process process;
		public readonly string Folder;
		public readonly string Token;
		public readonly int ProxyPort;
		public readonly byte[] Certificate;

		protected ProxiedApiStandIn(string service)
		{
			string root = FindRoot();
			string exe = Path.Combine(root, "stubs", "cloud-apis", "bin", "Release", "CloudApis.exe");
			if (!File.Exists(exe)) throw new FileNotFoundException("CloudApis.exe is not built", exe);
			Folder = Path.Combine(Path.GetTempPath(), service.ToLowerInvariant() + "-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Folder);
			var start = new ProcessStartInfo("mono", "\"" + exe + "\" " + service + " 0 \"" + Folder + "\" --until-stdin-closes")
			{
				UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, CreateNoWindow = true
			};
			process = Process.Start(start);
			string line = process.StandardOutput.ReadLine() ?? "";
			if (!line.StartsWith("LISTENING ")) throw new InvalidOperationException(service + " did not start: " + line);
			Token = File.ReadAllText(Path.Combine(Folder, "access-token.txt"));
			ProxyPort = int.Parse(File.ReadAllText(Path.Combine(Folder, "proxy-port.txt")).Trim());
			Certificate = new X509Certificate2(Path.Combine(Folder, "proxy-cert.pem")).RawData;
		}

		static string FindRoot()
		{
			string dir = Path.GetDirectoryName(typeof(ProxiedApiStandIn).Assembly.Location);
			while (dir != null && !File.Exists(Path.Combine(dir, "BackEnd.sln"))) dir = Path.GetDirectoryName(dir);
			return dir ?? Directory.GetCurrentDirectory();
		}

		public void Dispose()
		{
			try { process.StandardInput.Close(); } catch (Exception) { }
			if (!process.WaitForExit(5000)) process.Kill();
			process.Dispose();
			try { Directory.Delete(Folder, true); } catch (Exception) { }
		}
	}

	public sealed class DropboxStandIn : ProxiedApiStandIn
	{
		public DropboxStandIn() : base("DropboxApi") { }
	}
}
