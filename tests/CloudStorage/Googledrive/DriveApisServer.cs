using System;
using System.Diagnostics;
using System.IO;

namespace BackEnd.Tests.CloudStorage.Googledrive
{
	// Starts one service of the stand-in program stubs/cloud-apis on 127.0.0.1 (a free port), reads the access token
	// it made, and stops it.
	internal sealed class DriveApisServer : IDisposable
	{
		private readonly Process process;
		public readonly string BaseUrl;
		public readonly string DataFolder;
		public readonly string Token;

		public DriveApisServer(string service)
		{
			string root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(DriveApisServer).Assembly.Location), "..", "..", ".."));
			string exe = Path.Combine(root, "stubs", "cloud-apis", "bin", "Release", "CloudApis.exe");
			if (!File.Exists(exe)) throw new FileNotFoundException("the cloud-apis stand-in is not built", exe);
			DataFolder = Path.Combine(Path.GetTempPath(), "p015-" + service + "-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(DataFolder);
			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + service + " 0 \"" + DataFolder + "\" --until-stdin-closes");
			info.UseShellExecute = false;
			info.RedirectStandardInput = true;
			info.RedirectStandardOutput = true;
			process = Process.Start(info);
			string line = process.StandardOutput.ReadLine() ?? "";
			if (!line.StartsWith("LISTENING ")) { Dispose(); throw new InvalidOperationException("stand-in did not start: " + line); }
			BaseUrl = line.Substring("LISTENING ".Length).Trim();
			Token = File.ReadAllText(Path.Combine(DataFolder, "access-token.txt"));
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
