using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace BackEnd.Tests.CloudStorage
{
	// A local `openssl s_server` on 127.0.0.1 with a certificate the test makes (cert.pem, key.pem in folder),
	// started by the TLS tests (TlsConnection, ClientHandshake) and stopped with them.
	public abstract class OpensslServerTest : IDisposable
	{
		protected readonly string folder;
		protected int port;
		protected Process server;
		protected readonly StringBuilder serverOutput = new StringBuilder();

		protected OpensslServerTest(string prefix)
		{
			this.folder = Path.Combine(Path.GetTempPath(), prefix + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(this.folder);
			Run("openssl", "req -x509 -newkey rsa:2048 -nodes -sha256 -days 2 -subj /CN=localhost -addext subjectAltName=DNS:localhost -keyout key.pem -out cert.pem");
		}

		protected void StartServer(string options)
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			this.port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			ProcessStartInfo start = new ProcessStartInfo("openssl", "s_server -quiet " + (options.Contains("-tls1_3") ? "" : "-tls1_2 ") + "-accept 127.0.0.1:" + this.port + " -cert cert.pem -key key.pem" + options);
			start.WorkingDirectory = this.folder;
			start.UseShellExecute = false;
			start.RedirectStandardInput = true;
			start.RedirectStandardOutput = true;
			start.RedirectStandardError = true;
			this.server = Process.Start(start);
			this.server.OutputDataReceived += (s, e) => { if (e.Data != null) lock (this.serverOutput) this.serverOutput.AppendLine(e.Data); };
			this.server.ErrorDataReceived += (s, e) => { };
			this.server.BeginOutputReadLine();
			this.server.BeginErrorReadLine();
			DateTime deadline = DateTime.Now.AddSeconds(10);
			while (true)
			{
				try
				{
					using (TcpClient check = new TcpClient("127.0.0.1", this.port)) { }
					break;
				}
				catch (SocketException)
				{
					if (DateTime.Now > deadline) throw;
					Thread.Sleep(100);
				}
			}
		}

		public void Dispose()
		{
			if (this.server != null)
			{
				try { if (!this.server.HasExited) this.server.Kill(); } catch (InvalidOperationException) { }
				this.server.WaitForExit(5000);
				this.server.Dispose();
			}
			try { Directory.Delete(this.folder, true); } catch (IOException) { }
		}

		protected void Run(string file, string arguments)
		{
			ProcessStartInfo start = new ProcessStartInfo(file, arguments);
			start.WorkingDirectory = this.folder;
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			start.RedirectStandardError = true;
			using (Process process = Process.Start(start))
			{
				process.StandardError.ReadToEnd();
				process.WaitForExit();
				Assert.Equal(0, process.ExitCode);
			}
		}

		protected bool ServerSaw(string text)
		{
			lock (this.serverOutput) return this.serverOutput.ToString().Contains(text);
		}
	}
}
