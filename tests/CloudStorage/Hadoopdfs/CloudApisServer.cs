using System;
using System.Diagnostics;
using System.IO;

namespace BackEnd.Tests.CloudStorage.Hadoopdfs
{
	// Starts one service of the stand-in program stubs/cloud-apis on 127.0.0.1 (a free port) and stops it.
	internal sealed class CloudApisServer : IDisposable
	{
		private readonly Process process;
		public readonly string BaseUrl;
		public readonly string DataFolder;

		public CloudApisServer(string service, Action<string> prepareDataFolder = null)
		{
			string root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(CloudApisServer).Assembly.Location), "..", "..", ".."));
			string exe = Path.Combine(root, "stubs", "cloud-apis", "bin", "Release", "CloudApis.exe");
			if (!File.Exists(exe)) throw new FileNotFoundException("the cloud-apis stand-in is not built", exe);
			DataFolder = Path.Combine(Path.GetTempPath(), "cloudstorage-" + service + "-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(DataFolder);
			if (prepareDataFolder != null) prepareDataFolder(DataFolder);
			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + service + " 0 \"" + DataFolder + "\" --until-stdin-closes");
			info.UseShellExecute = false;
			info.RedirectStandardInput = true;
			info.RedirectStandardOutput = true;
			process = Process.Start(info);
			string line = process.StandardOutput.ReadLine() ?? "";
			if (!line.StartsWith("LISTENING ")) { Dispose(); throw new InvalidOperationException("stand-in did not start: " + line); }
			BaseUrl = line.Substring("LISTENING ".Length).Trim();
		}

		public void Dispose()
		{
			try { process.StandardInput.Close(); } catch (Exception) { }
			if (!process.WaitForExit(5000)) { try { process.Kill(); } catch (Exception) { } }
			process.Dispose();
			try { Directory.Delete(DataFolder, true); } catch (Exception) { }
		}
	}
}
