using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace BackEnd.Tests.CloudStorage.Backblazeb2
{
	// Starts stubs/cloud-apis' B2Api on 127.0.0.1 (stopped on Dispose). The engine authorizes at the fixed B2
	// address, so it is pointed at the stand-in by its Proxy setting (the stand-in's forward proxy), whose
	// certificate the test accepts.
	public sealed class B2StandIn : IDisposable
	{
		readonly Process process;
		public readonly string Folder;
		public readonly string KeyId, Key;
		public readonly int ProxyPort;
		public readonly byte[] Certificate;

		public B2StandIn()
		{
			string root = FindRoot();
			string exe = Path.Combine(root, "stubs", "cloud-apis", "bin", "Release", "CloudApis.exe");
			if (!File.Exists(exe)) throw new FileNotFoundException("CloudApis.exe is not built", exe);
			Folder = Path.Combine(Path.GetTempPath(), "b2standin-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Folder);
			var start = new ProcessStartInfo("mono", "\"" + exe + "\" B2Api 0 \"" + Folder + "\" --until-stdin-closes")
			{
				UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, CreateNoWindow = true
			};
			process = Process.Start(start);
			string line = process.StandardOutput.ReadLine() ?? "";
			if (!line.StartsWith("LISTENING ")) throw new InvalidOperationException("B2Api did not start: " + line);
			string[] master = File.ReadAllLines(Path.Combine(Folder, "master-key.txt"));
			KeyId = master[0];
			Key = master[1];

			ProxyPort = int.Parse(File.ReadAllText(Path.Combine(Folder, "proxy-port.txt")).Trim());
			Certificate = new X509Certificate2(Path.Combine(Folder, "proxy-cert.pem")).RawData;
		}

		static string FindRoot()
		{
			string dir = Path.GetDirectoryName(typeof(B2StandIn).Assembly.Location);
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
}
