using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace BackEnd.Tests.CloudStorage.Azureblob
{
	// npm's azurite (azurite-blob) on 127.0.0.1 on a free port, its data in a temporary folder, with its well-known development account;
	// started for the test class and stopped after it. AZURITE_BLOB_BIN names the program (default: azurite-blob on the PATH).
	public sealed class AzuriteServer : IDisposable
	{
		public const string Account = "devstoreaccount1";
		public const string Key = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";

		private Process process;
		private readonly string folder;

		public int Port { get; private set; }

		public AzuriteServer()
		{
			string program = Environment.GetEnvironmentVariable("AZURITE_BLOB_BIN");
			if (string.IsNullOrEmpty(program)) program = "azurite-blob";
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			Port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			folder = Path.Combine(Path.GetTempPath(), "azurite-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				ProcessStartInfo start = new ProcessStartInfo(program, "--blobHost 127.0.0.1 --blobPort " + Port + " --location " + folder +
					" --disableProductStyleUrl --disableTelemetry --silent");
				start.UseShellExecute = false;
				start.RedirectStandardOutput = true;
				start.RedirectStandardError = true;
				process = Process.Start(start);
				process.OutputDataReceived += (s, e) => { };
				process.ErrorDataReceived += (s, e) => { };
				process.BeginOutputReadLine();
				process.BeginErrorReadLine();
				DateTime deadline = DateTime.Now.AddSeconds(30);
				while (true)
				{
					try
					{
						using (TcpClient check = new TcpClient("127.0.0.1", Port)) { }
						break;
					}
					catch (SocketException)
					{
						if (process.HasExited || DateTime.Now > deadline) throw new InvalidOperationException("azurite-blob did not start (" + program + ")");
						Thread.Sleep(100);
					}
				}
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		// the Endpoint setting that sends the engine's https://<account>.blob<endpoint>/ URLs to this server (path-style, account first)
		public string Endpoint
		{
			get { return "@127.0.0.1:" + Port + "/" + Account; }
		}

		public void Dispose()
		{
			if (process != null)
			{
				try { if (!process.HasExited) process.Kill(); } catch (InvalidOperationException) { }
				process.WaitForExit(5000);
				process.Dispose();
			}
			try { Directory.Delete(folder, true); } catch (IOException) { }
		}
	}
}
