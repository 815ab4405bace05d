/*
 * Base class for TCP servers. SetListening(true) works out the local address, then creates and
 * configures the socket and binds it, cycling through a port range when one is set. It then starts
 * AcceptLoop on its own thread and waits until that thread sets Listening. The loop passes each
 * accepted socket to the subclass under SyncRoot, or closes it when HasConnectionSlot says no.
 * Stopping closes the listening socket, wakes waiters on SyncRoot and waits until the thread
 * clears ListenerThread.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Security.Authentication;

namespace BlobStorage
{
/* package-scope */
#pragma warning disable 1591 // disables the 'missing xml comments' warning
internal abstract class TcpListenerBase : ISslCertificateSettings
{

	/// <summary>
	/// Non-null while the accept thread runs. The thread sets it back to null itself when it exits,
	/// and CloseListener waits for that.
	/// </summary>
	public System.Threading.Thread ListenerThread = null;
	private System.Net.Sockets.Socket serverSocket = null;

	protected internal bool BindExclusively = true;
	protected internal int BacklogSize = 0;
	protected internal bool Listening = false;
	protected internal bool UseDefaultLocalHost = false;

	protected internal bool FallbackToAnyAddress = false;

	/// <summary>
	/// Comma-separated list of ports and ranges read by NextPortInRange; when empty, the configured
	/// local port is used as is.
	/// </summary>
	private string portRange = "";
	/// <summary>
	/// The port of the last bind, or -1 before one has happened. NextPortInRange continues from it.
	/// </summary>
	private int currentPort = -1;

	private bool useBackgroundThread = false;

	internal TcpListenerBase(object owner, object config) : base(owner, config)
	{
	}

	/// <summary>
	/// Asked under SyncRoot for each accepted socket; false makes the loop refuse and close it.
	/// </summary>
	protected internal abstract bool HasConnectionSlot();

	/// <summary>
	/// Returning false makes the loop shut down and close the socket. Returning true leaves the
	/// socket to the subclass.
	/// </summary>
	protected internal abstract bool HandleConnection(System.Net.Sockets.Socket connection);

	protected internal override string GetProperty(ConfigEntry entry)
	{
		if ( entry.NameEquals("BindExclusively") )
		{
			if ( entry.IsFlag() )
			{
				return ( this.GetBindExclusively() ).ToString() ?? "";
			}
			else
			{
				this.SetBindExclusively(entry.AsBool());
			}
		}
		else if ( entry.NameEquals("ShareLocalPort") )
		{
			if ( entry.IsFlag() )
			{
				// ShareLocalPort is the inverse view of BindExclusively.
				return ( this.GetBindExclusively() ? "false" : "true" );
			}
			else
			{
				this.SetBindExclusively(! entry.AsBool());
			}
		}
		else if ( entry.NameEquals("ServerSocketHandle") && entry.IsFlag() )
		{
			// Read-only: the native handle of the listening socket, or "" when there is none.
			return (serverSocket != null && serverSocket.Handle != IntPtr.Zero) ? serverSocket.Handle.ToString() : "";
		}
		else if ( entry.NameEquals("UseBackgroundThread") )
		{
			if ( entry.IsFlag() )
			{
				return ( useBackgroundThread ).ToString() ?? "";
			}
			else
			{
				useBackgroundThread = entry.AsBool();
			}
		}
		else
		{
			return base.GetProperty(entry);
		}
		return "";
	}

	public override void SetLocalPort(int port)
	{
		lock ( SyncRoot )
		{
			if ( Listening )
			{
				throw new MailProtocolException(106, "Cannot change LocalPort when Listening is true.");
			}
			base.SetLocalPort(port);
		}
	}

	public override void SetLocalHost(string host)
	{
		lock ( SyncRoot )
		{
			if ( Listening )
			{
				throw new MailProtocolException(107, "Cannot change LocalHost when Listening is true.");
			}
			LocalHost = host;
			localAddress.SetAddress(ByteSlicer.GetHostBytes(host));
		}
	}

	public override int GetLocalPort()
	{
		lock ( SyncRoot )
		{
			// While listening, the port actually bound is returned, which can differ from the
			// configured one when it came from the port range.
			return Listening ? PlatformUtil.GetLocalPort(serverSocket) : base.GetLocalPort();
		}
	}

	public override string GetLocalHost()
	{
		// The order is: the socket's bound address while listening, then the configured host, then
		// the machine's host name if UseDefaultLocalHost is set, otherwise "".
		lock ( SyncRoot )
		{
			if ( Listening )
			{
				return PlatformUtil.GetLocalAddress(serverSocket);
			}
			else if ( LocalHost != null && LocalHost.Length > 0 )
			{
				return LocalHost;
			}
			else if ( UseDefaultLocalHost )
			{
				return GetDefaultLocalHost();
			}
			return "";
		}
	}

	protected internal virtual string GetDefaultLocalHost()
	{
		return PlatformUtil.GetHostName();
	}

	public void SetBindExclusively(bool value)
	{
		BindExclusively = value;
	}

	public bool GetBindExclusively()
	{
		return BindExclusively;
	}

	public bool IsListening()
	{
		return Listening;
	}

	/// <summary>
	/// Turning listening on while it is already on restarts the listener. Turning it off when it is
	/// already off does nothing.
	/// </summary>
	public virtual void SetListening(bool listen)
	{
		if ( listen )
		{
			if ( Listening )
			{
				StopListening();
			}
			ClearError();

			// For SSL start modes 0 and 1 a certificate must be set before the socket is created.
			if ( GetSslStartMode() == 1 || GetSslStartMode() == 0 )
			{
				if ( GetSslCert() == null )
				{
					const string message = "A valid certificate is required before the server can be activated.";
					throw new MailProtocolException(282, message);
				}
				ISslCertificateSettings.LoadSslProvider(IsStateDirty(), GetSslProvider());
			}
			IPAddress address = null;
			string localHost = GetLocalHost();
			int localPort = GetLocalPort();
			Exception createError = null;
			try
			{
				// The default is the wildcard address of the allowed family. A host that parses as
				// an IP is used directly; otherwise it is resolved through DNS.
				address = AllowsIPv6() ? System.Net.IPAddress.IPv6Any : System.Net.IPAddress.Any;
				if ( localHost.Length > 0 )
				{
					IPHostEntry hostEntry = ( ! IPAddress.TryParse(localHost.Trim(), out address) ) ? Dns.GetHostEntry(localHost) : null ;
					if ( hostEntry != null && hostEntry.AddressList.Length != 0 )
					{
						address = hostEntry.AddressList[0];
						// The first resolved address of the wanted family is preferred; if there
						// is none, the first address of any family is used.
						for ( int i = 0 ; (i) < (hostEntry.AddressList.Length) ; i++ )
						{
							if ( (int)hostEntry.AddressList[i].AddressFamily == (AllowsIPv6() ? (int)AddressFamily.InterNetworkV6 : (int)AddressFamily.InterNetwork)  )
							{
								address = hostEntry.AddressList[i];
								break;
							}
						}
					}
				}
				serverSocket = new System.Net.Sockets.Socket(address.AddressFamily, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
			}
			catch ( Exception ex )
			{
				serverSocket = null;
				createError = ex;
			}
#pragma warning disable 168
			try
			{
				// The any-address fallback is tried only when socket creation failed and no local
				// host was configured.
				if ( serverSocket == null && (localHost == null || localHost.Length == 0) && FallbackToAnyAddress == true )
				{
					address = anyAddress.GetAddress();
					serverSocket = new System.Net.Sockets.Socket(address.AddressFamily, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
				}
			}
			catch ( Exception ex )
			{
				serverSocket = null;
				createError = ex;
			}
#pragma warning restore 168
			if ( serverSocket == null )
			{
				string message = "Could not create server socket";
				if ( createError != null )
				{
					message = message + ": " + MailProtocolException.DescribeError(createError);
				}
				else
				{
					message += ".";
				}
				// A SocketException's own error code is kept; any other cause is reported with
				// code 0.
				throw new MailProtocolException(createError is System.Net.Sockets.SocketException ? MailProtocolException.ErrorCodeOf(createError) : 0, message);
			}

			try
			{
				try
				{
					// When GetIPVersion() returns 2, an IPv6 socket also accepts IPv4 connections.
					// A failure here is ignored.
					if ( address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 && GetIPVersion() == 2 )
					{
						serverSocket.SetSocketOption(System.Net.Sockets.SocketOptionLevel.IPv6, System.Net.Sockets.SocketOptionName.IPv6Only, false);
					}
				}
				catch ( System.Exception )
				{
				}
				try
				{
       			// ExclusiveAddressUse is skipped under the Mono runtime.
       			if ( Type.GetType("Mono.Runtime", false) == null )
       			{
					serverSocket.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.ExclusiveAddressUse, BindExclusively ? 1 : 0);
				}
			}
			catch ( System.TypeLoadException ) {}

			// ReuseAddress is changed only when its current value disagrees with BindExclusively.
			bool exclusive = (int)serverSocket.GetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.ReuseAddress) == 1 ? false : true;
			if ( exclusive != BindExclusively )
			{
					serverSocket.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.ReuseAddress, BindExclusively ? 0 : 1);
				}
			}
			catch ( System.Exception ex )
			{
				serverSocket = null;
				string message = "Could not configure server socket: " + MailProtocolException.DescribeError(ex);
				throw new MailProtocolException(ex is System.Net.Sockets.SocketException ? MailProtocolException.ErrorCodeOf(ex) : 0, message);
			}

			if ( portRange != null && portRange.Length > 0 )
			{
				currentPort = NextPortInRange(portRange, currentPort);
				localPort = currentPort;
			}

			// Remembers the first port tried, so the retry loop can tell when it has gone once
			// round the range.
			int firstPort = currentPort;
			while ( true )
			{
				try
				{
					serverSocket.Bind(new System.Net.IPEndPoint(address, localPort));
					// A backlog of 0 means the default of 50.
					serverSocket.Listen(BacklogSize == 0 ? 50 : BacklogSize);
					currentPort = localPort;
				}
				catch ( System.Exception ex )
				{
					int errorCode = MailProtocolException.ErrorCodeOf(ex);
					string message = "Could not bind server socket: " + MailProtocolException.DescribeError(ex);
					if ( portRange != null && portRange.Length != 0 && (currentPort = NextPortInRange(portRange, currentPort)) != -1 )
					{
						// Back at the starting port means every port in the range failed, so the
						// bind error is thrown. Each port that is skipped is reported through
						// FireError.
						if ( currentPort == firstPort )
						{
							serverSocket = null;
							throw new MailProtocolException(errorCode, message);
						}
						localPort = currentPort;
						FireError(errorCode, message);
						continue;
					}
					else
					{
						serverSocket = null;
						throw new MailProtocolException(errorCode, message);
					}
				}
				break;
			}

			try
			{
				// start the separate thread listening.
				this.ListenerThread = new Thread(AcceptLoop);
				this.ListenerThread.IsBackground = useBackgroundThread;
				this.ListenerThread.Start();

				// Waits until AcceptLoop sets Listening, so the caller returns only once the
				// thread is running.
				while ( ! Listening )
				{
					Sleep(1);
				}

			}
			catch ( MailProtocolException ex )
			{
				StopListening();
				throw ex;
			}
		}
		else if ( Listening )
		{
			StopListening();
		}
	}

	/// <summary>
	/// Returns the next port after port. The list takes single ports, "low-high" ranges and open
	/// ranges "low-". With "5000-5002,6000", port -1 gives 5000, port 5001 gives 5002, port 5002
	/// gives 6000, and port 6000 wraps to 5000. Entries that cannot be parsed are skipped.
	/// </summary>
	public static int NextPortInRange(string ranges, int port)
	{
		string[] entries = ByteSlicer.SplitAt(ranges, "," , true);
		int firstPort = -1;
		for ( int i = 0 ; i < entries.Length ; i++ )
		{
			if ( entries[i].Length == 0 )
			{
				continue;
			}
			// An open-ended entry such as "7000-" runs up to 65535.
			if ( entries[i].Trim().EndsWith("-", System.StringComparison.Ordinal) )
			{
				entries[i] += "65535";
			}
			string[] bounds = ByteSlicer.SplitAt(entries[i], "-" , true);
			int low = 0;
			int high = 0;
			try
			{
				if ( bounds.Length != 0 )
				{
					low = int.Parse(bounds[0]);
					if ( firstPort < 0 )
						firstPort = low;
					if ( low > port )
					{
						return low;
					}
				}
				if ( bounds.Length > 1 )
				{
					high = int.Parse(bounds[1]);
					if ( port < high )
					{
						return port + 1;
					}
				}
				else if ( low == port )
				{
					// A single port equal to the current one is passed over, so the search moves
					// on.
					continue;
				}
			}
			catch ( Exception )
			{
				continue;
			}
		}
		// No later port was found, so the search wraps to the first port listed; an empty or
		// unparsable list gives -1.
		return firstPort;
	}

	protected internal void StopListening()
	{
		this.CloseListener(true);
	}

	protected internal virtual void CloseListener(bool waitForThread)
	{
		lock ( SyncRoot )
		{
			// Nothing to do when no listener is running, so calling it again is harmless.
			if ( !Listening && this.ListenerThread == null )
			{
				return;
		    }
			Listening = false;
			if ( serverSocket != null )
			{
				try
				{
					// Closing the socket makes a blocked Accept on the listener thread fail, which
					// lets the loop see Listening is false.
					serverSocket.Close();
				}
				catch ( System.IO.IOException )
				{
				}
			}
			PlatformUtil.PulseAllWaiters(SyncRoot);
			if ( waitForThread )
			{
				// Waits on SyncRoot in 20 ms steps until the accept thread has cleared
				// ListenerThread.
				while ( this.ListenerThread != null )
				{
					PlatformUtil.WaitOnMonitor(SyncRoot, 20);
				}
			}
		}
	}

	protected internal virtual void AcceptLoop()
	{
		// Setting this is the signal that SetListening spins on.
		Listening = true;
		while ( Listening )
		{
			lock ( SyncRoot )
			{
				if ( ! Listening )
				{
					break;
				}
			}
			try
			{
				System.Net.Sockets.Socket connection = serverSocket.Accept();
				lock ( SyncRoot )
				{
				  // The slot check and the handling run under SyncRoot, so only one connection is
				  // dealt with at a time.
				  if ( ! HasConnectionSlot() )
				  {
					FireError(0, "Out of connection slots.");
					try
					{
						connection.Shutdown(System.Net.Sockets.SocketShutdown.Both);
					}
					catch ( Exception )
					{
					}
					try
					{
						connection.Close();
					}
					catch ( Exception )
					{
					}
				  }
				  else
				  {
					try
					{
						if ( ! HandleConnection(connection) )
						{
							try
							{
								connection.Shutdown(System.Net.Sockets.SocketShutdown.Both);
							}
							catch ( System.Exception )
							{
							}
							try
							{
								connection.Close();
							}
							catch ( System.Exception )
							{
							}
						}
						// When listening was stopped during handling, the thread clears its own
						// state, wakes CloseListener and exits.
						if ( !Listening )
						{
							serverSocket = null;
							this.ListenerThread = null;
							PlatformUtil.PulseAllWaiters(((ProviderBase)this).SyncRoot);
							return;
						}
					}
					catch ( System.Exception ex )
					{
						try
						{
							connection.Shutdown(System.Net.Sockets.SocketShutdown.Both);
						}
						catch ( System.Exception )
						{
						}
						try
						{
							connection.Close();
						}
						catch ( System.Exception )
						{
						}
						// The failed connection is closed, and the error is reported and stored;
						// the loop keeps accepting.
						string message = "Listening error: " + MailProtocolException.DescribeError(ex);
						FireError(0, message);
						((ProviderBase)this).SetError(ex);
					}
				  }
				}
			}
		   #pragma warning disable 168
			catch ( SocketException )
		   #pragma warning restore 168
			{
			}
		   #pragma warning disable 168
			catch ( System.IO.IOException )
		   #pragma warning restore 168
			{
			}
			catch ( System.Exception ex )
			{
				// Socket and I/O errors from the blocks above are ignored and Listening is checked
				// again, which is how a closed socket ends the loop. Other errors are reported and
				// accepting continues.
				FireError(0, MailProtocolException.DescribeError(ex));
				continue;
			}
		}
		// Normal exit: the socket reference is dropped and waiters are woken. ListenerThread is
		// cleared last, which is what CloseListener waits for.
		lock ( SyncRoot )
		{
			serverSocket = null;
			PlatformUtil.PulseAllWaiters(SyncRoot);
		}
		this.ListenerThread = null;
	}
}
}
