/*
 * Opens a TCP listening socket and runs an accept loop that admits or turns away incoming clients.
 * StartListeningAsync resolves the local address, then creates, configures and binds the socket,
 * walking a configured port range when a bind fails. It then starts the accept loop on a task and
 * returns once that loop sets Listening. The accept loop and ShutdownAsync coordinate through
 * Listening, serverSocket and ListenerThread, pulsing base.t so a waiting shutdown sees the loop
 * finish. Subclasses decide slot capacity and per-client admission through the two abstract
 * members.
 */
using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

using System.Threading.Tasks;

namespace BlobStorage
{
	internal abstract class ServerSocketBase : ProxyConnection
	{
		internal ServerSocketBase(object owner, object context) : base(owner, context)
		{
			// The waiter wraps the same AcceptArgs that every accept reuses, so the loop reads
			// each accepted client from AcceptArgs after awaiting.
			this.AcceptWaiter = new AcceptAwaitable(this.AcceptArgs);
		}

		protected internal abstract bool CanAcceptConnection();

		public Thread ListenerThread = null;

		/// <summary>
		/// A key with no value reads the setting. A key with a value sets it and returns "". Any
		/// other key goes to the base class. ShareLocalPort is the inverse view of BindExclusively,
		/// so ShareLocalPort=true stores BindExclusively=false.
		/// </summary>
		protected internal override async Task<string> HandleOptionAsync(ConfigEntry2 entry)
		{
			if (entry.MatchesKey("BindExclusively"))
			{
				if (entry.IsKeyOnly())
				{
					return this.ResetState3().ToString();
				}
				this.SetBindExclusively(entry.AsBool());
				return "";
			}
			if (entry.MatchesKey("ShareLocalPort"))
			{
				if (entry.IsKeyOnly())
				{
					return this.ResetState3() ? "false" : "true";
				}
				this.SetBindExclusively(!entry.AsBool());
				return "";
			}
			// Read-only; yields "" when no socket exists or its handle is zero.
			if (entry.MatchesKey("ServerSocketHandle") && entry.IsKeyOnly())
			{
				return (this.serverSocket != null && this.serverSocket.Handle != IntPtr.Zero) ? this.serverSocket.Handle.ToString() : "";
			}
			if (entry.MatchesKey("UseBackgroundThread"))
			{
				if (entry.IsKeyOnly())
				{
					return this.useBackgroundThread.ToString();
				}
				this.useBackgroundThread = entry.AsBool();
				return "";
			}
			return await base.HandleOptionAsync(entry);
		}

		private Socket serverSocket = null;

		/// <summary>
		/// The port and host are fixed once the socket is bound, so changes are refused while
		/// listening.
		/// </summary>
		public override void SetLocalPort(int port)
		{
			if (this.Listening)
			{
				throw new MailException(106, "Cannot change LocalPort when Listening is true.");
			}
			base.SetLocalPort(port);
		}

		public override void SetLocalHost(string host)
		{
			if (this.Listening)
			{
				throw new MailException(107, "Cannot change LocalHost when Listening is true.");
			}
			this.localHost = host;
			this.connection.SetLocalHost(StringUtil.SafeTrim(host));
		}

		/// <summary>
		/// While listening, this reports the port actually bound, which can differ from the
		/// configured one after a range walk.
		/// </summary>
		public override int GetLocalPort()
		{
			if (this.Listening)
			{
				return ThreadUtil.GetLocalPort(this.serverSocket);
			}
			return base.GetLocalPort();
		}

		/// <summary>
		/// Fallback order: the bound address, then the configured host, then the machine host name
		/// when AutoDetectHost is set, else "".
		/// </summary>
		public override string GetLocalHost()
		{
			if (this.Listening)
			{
				return ThreadUtil.GetLocalAddress(this.serverSocket);
			}
			if (this.localHost != null && this.localHost.Length > 0)
			{
				return this.localHost;
			}
			if (this.AutoDetectHost)
			{
				return this.Release();
			}
			return "";
		}

		protected internal virtual string Release()
		{
			return ThreadUtil.GetHostName();
		}

		/// <summary>
		/// StartListeningAsync maps this onto ExclusiveAddressUse and the inverse of ReuseAddress
		/// before binding.
		/// </summary>
		protected internal bool BindExclusively = true;

		/// <summary>
		/// Zero means the default backlog of 50.
		/// </summary>
		protected internal int Backlog = 0;

		public void SetBindExclusively(bool value)
		{
			this.BindExclusively = value;
		}

		public bool ResetState3()
		{
			return this.BindExclusively;
		}

		public bool GetTimeout()
		{
			return this.Listening;
		}

		/// <summary>
		/// Set true only by the accept loop, which is how StartListeningAsync knows the loop is
		/// running.
		/// </summary>
		protected internal bool Listening = false;

		protected internal bool AutoDetectHost = false;

		protected internal bool UseAnyAddressFallback = false;

		public virtual async Task StartListeningAsync(bool listen)
		{
			// Calling again while already listening first stops the running listener and waits for
			// it, so the call acts as a restart; passing false only stops it.
			if (this.Listening)
			{
				await this.GetThreadCulture();
			}
			if (!listen)
			{
				return;
			}
			this.UpdateEffectiveVersion();
			// For these two version values a server certificate must exist before any socket is
			// opened.
			if (this.GetTlsVersion() == 1 || this.GetTlsVersion() == 0)
			{
				if (this.GetServerCertificate() == null)
				{
					string message = "A valid certificate is required before the server can be activated.";
					throw new MailException(282, message);
				}
				ProxyConnection.Q(this.IsInternalSecurity(), this.GetAllowedHosts());
			}
			IPAddress address = null;
			string host = this.GetLocalHost();
			int port = this.GetLocalPort();
			Exception error = null;
			try
			{
				// The wildcard address starts out as IPv6 or IPv4 depending on GetNoDelay.
				address = (this.GetNoDelay()) ? IPAddress.IPv6Any : IPAddress.Any;
				if (host.Length > 0)
				{
					// TryParse overwrites address. For a host name, the first DNS entry of the
					// preferred family wins, else the first entry of any family.
					bool isHostName = !IPAddress.TryParse(host.Trim(), out address);
					IPHostEntry hostEntry = (isHostName) ? Dns.GetHostEntry(host) : null;
					if (hostEntry != null && hostEntry.AddressList.Length != 0)
					{
						address = hostEntry.AddressList[0];
						for (int index = 0; index < hostEntry.AddressList.Length; index++)
						{
							if (hostEntry.AddressList[index].AddressFamily == ((this.GetNoDelay()) ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork))
							{
								address = hostEntry.AddressList[index];
								break;
							}
						}
					}
				}
				this.serverSocket = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
			}
			catch (Exception ex)
			{
				this.serverSocket = null;
				error = ex;
			}
			try
			{
				// The fallback address is tried only when no host was configured.
				if (this.serverSocket == null && (host == null || host.Length == 0) && this.UseAnyAddressFallback)
				{
					address = AddressHelper.B();
					this.serverSocket = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
				}
			}
			catch (Exception ex)
			{
				this.serverSocket = null;
				error = ex;
			}
			if (this.serverSocket == null)
			{
				string message = "Could not create server socket";
				if (error != null)
				{
					message = message + ": " + MailException.DescribeError(error);
				}
				else
				{
					message += ".";
				}
				// Socket errors keep their native error code; other failures report code 0.
				throw new MailException((error is SocketException) ? MailException.GetErrorCode(error) : 0, message);
			}
			try
			{
				try
				{
					// Clearing IPv6Only lets one IPv6 socket also accept IPv4 clients; a failure
					// here is ignored.
					if (address.AddressFamily == AddressFamily.InterNetworkV6 && this.GetBufferCount() == 2)
					{
						this.serverSocket.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, false);
					}
				}
				catch (Exception)
				{
				}
				try
				{
					// ExclusiveAddressUse is skipped when running on Mono.
					if (Type.GetType("Mono.Runtime", false) == null)
					{
						this.serverSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ExclusiveAddressUse, this.BindExclusively ? 1 : 0);
					}
				}
				catch (TypeLoadException)
				{
				}
				// ReuseAddress is changed only when it disagrees with BindExclusively: 0 when
				// exclusive, 1 when sharing.
				bool exclusive = (int)this.serverSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress) != 1;
				if (exclusive != this.BindExclusively)
				{
					this.serverSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, this.BindExclusively ? 0 : 1);
				}
			}
			catch (Exception ex)
			{
				this.serverSocket = null;
				string message = "Could not configure server socket: " + MailException.DescribeError(ex);
				throw new MailException((ex is SocketException) ? MailException.GetErrorCode(ex) : 0, message);
			}
			if (this.localPortRange != null && this.localPortRange.Length > 0)
			{
				// currentPort survives earlier runs, so a restart begins with the port after the
				// one bound last.
				this.currentPort = ServerSocketBase.FindAvailablePort(this.localPortRange, this.currentPort);
				port = this.currentPort;
			}
			// Marks where the walk began, so a full wrap around the range can be detected.
			int startPort = this.currentPort;
			while (true)
			{
				try
				{
					this.serverSocket.Bind(new IPEndPoint(address, port));
					this.serverSocket.Listen((this.Backlog == 0) ? 50 : this.Backlog);
					this.currentPort = port;
					break;
				}
				catch (Exception ex)
				{
					int code = MailException.GetErrorCode(ex);
					string message = "Could not bind server socket: " + MailException.DescribeError(ex);
					bool giveUp;
					// Without a range, one failure is fatal. With range "1000-1002,2000" starting
					// at 1000, failures try 1001, 1002 and 2000, then wrap to 1000, equal to
					// startPort, and give up. Each skipped port raises an error event.
					if (this.localPortRange != null && this.localPortRange.Length > 0)
					{
						if ((this.currentPort = ServerSocketBase.FindAvailablePort(this.localPortRange, this.currentPort)) == -1)
						{
							giveUp = true;
						}
						else
						{
							giveUp = (this.currentPort == startPort);
						}
					}
					else
					{
						giveUp = true;
					}
					if (giveUp)
					{
						this.serverSocket = null;
						throw new MailException(code, message);
					}
					port = this.currentPort;
					this.FireError(code, message);
				}
			}
			try
			{
				// The accept loop sets Listening itself, so this polls until it does. A
				// MailException while waiting shuts the listener down before it is rethrown.
				Task.Run(() => this.RunAcceptLoopAsync());
				while (!this.Listening)
				{
					await this.PollAsync(1);
				}
			}
			catch (MailException ex)
			{
				await this.GetThreadCulture();
				throw ex;
			}
		}

		/// <summary>
		/// Returns the next port after currentPort in the comma-separated range, wrapping to the
		/// first listed port. For "1000-1002,2000": -1 gives 1000, 1000 gives 1001, 1002 gives
		/// 2000, and 2000 wraps to 1000. The result is -1 when no part parses.
		/// </summary>
		public static int FindAvailablePort(string range, int currentPort)
		{
			string[] parts = StringUtil.SplitAt(range, ",", true);
			int firstPort = -1;
			for (int index = 0; index < parts.Length; index++)
			{
				if (parts[index].Length != 0)
				{
					if (parts[index].Trim().EndsWith("-", StringComparison.Ordinal))
					{
						// A trailing dash makes the part open-ended, up to 65535.
						parts[index] = parts[index] + "65535";
					}
					string[] bounds = StringUtil.SplitAt(parts[index], "-", true);
					int lowPort = 0;
					int highPort = 0;
					// Parts whose bounds fail to parse are skipped by the empty catch.
					try
					{
						if (bounds.Length != 0)
						{
							lowPort = int.Parse(bounds[0]);
							if (firstPort < 0)
							{
								firstPort = lowPort;
							}
							if (lowPort > currentPort)
							{
								return lowPort;
							}
						}
						if (bounds.Length > 1)
						{
							highPort = int.Parse(bounds[1]);
							if (currentPort < highPort)
							{
								return currentPort + 1;
							}
						}
						else if (lowPort == currentPort)
						{
							continue;
						}
					}
					catch (Exception)
					{
					}
				}
			}
			return firstPort;
		}

		/// <summary>
		/// -1 means no port from the range has been chosen yet.
		/// </summary>
		private int currentPort = -1;

		private bool useBackgroundThread = false;

		private async Task RunAcceptLoopAsync()
		{
			await this.GetRecordFileName();
		}

		protected internal async Task GetThreadCulture()
		{
			await this.ShutdownAsync(true);
		}

		private string localPortRange = "";

		protected internal virtual async Task ShutdownAsync(bool wait)
		{
			// Runs only if a listener is active. Clearing Listening and closing the socket makes
			// the pending accept end, so the loop exits.
			if (this.Listening || this.ListenerThread != null)
			{
				this.Listening = false;
				if (this.serverSocket != null)
				{
					try
					{
						this.serverSocket.Close();
					}
					catch (IOException)
					{
					}
				}
				ThreadUtil.PulseAll(base.t);
				if (wait)
				{
					// With wait, this returns only after the accept loop has cleared
					// ListenerThread and serverSocket.
					while (this.ListenerThread != null)
					{
						await ThreadUtil.WaitOrDelay(base.t, 20);
					}
					while (this.serverSocket != null)
					{
						await this.WaitForTimeoutAsync();
					}
				}
			}
		}

		protected SocketAsyncEventArgs AcceptArgs = new SocketAsyncEventArgs();

		protected AcceptAwaitable AcceptWaiter = null;

		protected internal virtual async Task GetRecordFileName()
		{
			Socket client = null;
			// Setting this releases the polling wait in StartListeningAsync.
			this.Listening = true;
			while (this.Listening)
			{
				try
				{
					// Clearing AcceptSocket makes each accept supply a fresh socket instead of
					// reusing the previous client.
					this.AcceptArgs.AcceptSocket = null;
					await AcceptOperation.h(this.serverSocket, this.AcceptWaiter);
					client = this.AcceptArgs.AcceptSocket;
					// A full server closes the client at once and raises an error event.
					if (!this.CanAcceptConnection())
					{
						this.FireError(0, "Out of connection slots.");
						try
						{
							client.Shutdown(SocketShutdown.Both);
						}
						catch (Exception)
						{
						}
						try
						{
							client.Close();
						}
						catch (Exception)
						{
						}
					}
					else
					{
						try
						{
							bool allowed = await this.IsConnectionAllowedAsync(client);
							if (!allowed)
							{
								try
								{
									client.Shutdown(SocketShutdown.Both);
								}
								catch (Exception)
								{
								}
								try
								{
									client.Close();
								}
								catch (Exception)
								{
								}
							}
							// Stopping during the admission await ends the loop here, with the
							// same cleanup as a normal exit.
							if (!this.Listening)
							{
								this.serverSocket = null;
								this.ListenerThread = null;
								ThreadUtil.PulseAll(base.t);
								return;
							}
						}
						catch (Exception ex)
						{
							try
							{
								client.Shutdown(SocketShutdown.Both);
							}
							catch (Exception)
							{
							}
							try
							{
								client.Close();
							}
							catch (Exception)
							{
							}
							string message = "Listening error: " + MailException.DescribeError(ex);
							this.FireError(0, message);
							this.V(ex);
						}
					}
				}
				catch (SocketException)
				{
				}
				catch (IOException)
				{
				}
				catch (Exception ex)
				{
					this.FireError(0, MailException.DescribeError(ex));
				}
			}
			// This cleanup is what a waiting ShutdownAsync polls for. Socket and I/O errors above
			// are dropped, so the loop ends quietly once Listening is cleared.
			this.serverSocket = null;
			ThreadUtil.PulseAll(base.t);
			this.ListenerThread = null;
		}

		protected internal abstract Task<bool> IsConnectionAllowedAsync(Socket socket);
	}
}
