using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace BackEnd.Tests.CloudStorage.Amazonglacier
{
	// Starts moto's server (python3 -m moto.server; it answers Glacier requests by the service named in their
	// signature) on 127.0.0.1 on a free port and stops it on Dispose. Its Flask app needs flask_cors: the folder
	// of Debian's python3-flask-cors (FLASK_CORS_DIR, default /usr/lib/python3/dist-packages/flask_cors) is
	// linked into a temporary folder put on PYTHONPATH. MOTO_PYTHON names the Python that has moto (default python3).
	internal sealed class MotoGlacierServer : IDisposable
	{
		private readonly Process process;
		private readonly string folder;
		public readonly int Port;

		public string Url { get { return "http://127.0.0.1:" + Port; } }

		public MotoGlacierServer()
		{
			string python = Environment.GetEnvironmentVariable("MOTO_PYTHON");
			if (string.IsNullOrEmpty(python)) python = "python3";
			string flaskCors = Environment.GetEnvironmentVariable("FLASK_CORS_DIR");
			if (string.IsNullOrEmpty(flaskCors)) flaskCors = "/usr/lib/python3/dist-packages/flask_cors";
			if (!Directory.Exists(flaskCors)) throw new InvalidOperationException("flask_cors not found at " + flaskCors + ": install python3-flask-cors or set FLASK_CORS_DIR.");
			folder = Path.Combine(Path.GetTempPath(), "cloudstorage-moto-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			using (Process link = Process.Start(new ProcessStartInfo("ln", "-s \"" + flaskCors + "\" \"" + Path.Combine(folder, "flask_cors") + "\"") { UseShellExecute = false }))
			{
				link.WaitForExit();
			}
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			Port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			ProcessStartInfo info = new ProcessStartInfo(python, "-m moto.server -H 127.0.0.1 -p " + Port);
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			string path = Environment.GetEnvironmentVariable("PYTHONPATH");
			info.EnvironmentVariables["PYTHONPATH"] = string.IsNullOrEmpty(path) ? folder : folder + ":" + path;
			process = Process.Start(info);
			process.OutputDataReceived += (s, e) => { };
			process.ErrorDataReceived += (s, e) => { };
			process.BeginOutputReadLine();
			process.BeginErrorReadLine();
			DateTime until = DateTime.UtcNow.AddSeconds(20);
			while (true)
			{
				try
				{
					using (TcpClient client = new TcpClient())
					{
						client.Connect(IPAddress.Loopback, Port);
						break;
					}
				}
				catch (SocketException)
				{
					if (process.HasExited || DateTime.UtcNow > until)
					{
						Dispose();
						throw new InvalidOperationException("moto's server did not start on port " + Port + ".");
					}
					Thread.Sleep(100);
				}
			}
		}

		public void Dispose()
		{
			try
			{
				if (!process.HasExited)
				{
					process.Kill();
					process.WaitForExit(5000);
				}
			}
			catch (Exception)
			{
			}
			try { Directory.Delete(folder, true); } catch (Exception) { }
		}
	}
}
