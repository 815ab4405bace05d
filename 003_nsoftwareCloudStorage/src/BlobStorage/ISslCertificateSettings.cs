namespace BlobStorage
{
	/// <summary>
	/// Base (a class, despite its name) of the components that connect over TCP with optional TLS: the sync
	/// engines (through HttpComponent), the listeners and their connections. It keeps the outcome of the
	/// TLS handshake.
	/// </summary>
	internal abstract class ISslCertificateSettings : ITimeoutSettings
	{
		/// <summary>The local address bytes last set (see LocalHost).</summary>
		internal sealed class LocalAddress
		{
			private byte[] address = new byte[0];

			public void SetAddress(byte[] value)
			{
				address = value ?? new byte[0];
			}
		}

		/// <summary>The address a listener falls back to when it cannot use the one asked for.</summary>
		internal sealed class AnyAddress
		{
			public System.Net.IPAddress GetAddress()
			{
				return System.Net.Sockets.Socket.OSSupportsIPv6 ? System.Net.IPAddress.IPv6Any : System.Net.IPAddress.Any;
			}
		}

		protected internal LocalAddress localAddress = new LocalAddress();
		protected internal static AnyAddress anyAddress = new AnyAddress();

		// TLS settings: provider (0 automatic, 1 platform, 2 internal: the project's own), start mode (0 automatic, 1 implicit,
		// 2 explicit, 3 none), the local certificate
		private int sslProvider = 0;
		private int sslStartMode = 3;
		private CertificateHandle sslCert = null;

		// IP version: 0 IPv4, 1 IPv6, 2 both
		private int ipVersion = 0;

		// the local address and port to bind to (empty and 0: any)
		protected internal string LocalHost = "";
		protected internal int LocalPort = 0;

		protected ISslCertificateSettings(object owner, object monitor) : base(monitor)
		{
		}

		public virtual string GetLocalHost()
		{
			return LocalHost;
		}

		public virtual void SetLocalHost(string host)
		{
			LocalHost = host ?? "";
		}

		public virtual int GetLocalPort()
		{
			return LocalPort;
		}

		public virtual void SetLocalPort(int port)
		{
			if (port < 0 || port > 65535) throw new MailProtocolException(202, "Invalid port number.");
			LocalPort = port;
		}

		public int GetSslProvider()
		{
			return sslProvider;
		}

		public void SetSSLProvider(int provider)
		{
			if (provider < 0 || provider > 2) throw new MailProtocolException(202, "Invalid SSLProvider.");
			sslProvider = provider;
		}

		public void SetSslProvider(int provider)
		{
			SetSSLProvider(provider);
		}

		public int GetSslStartMode()
		{
			return sslStartMode;
		}

		public void SetSslStartMode(int mode)
		{
			sslStartMode = mode;
		}

		public CertificateHandle GetSslCert()
		{
			return sslCert;
		}

		public void SetSslCert(CertificateHandle certificate)
		{
			sslCert = certificate;
		}

		public void SetSSLCert(CertificateHandle certificate)
		{
			SetSslCert(certificate);
		}

		public bool AllowsIPv6()
		{
			return ipVersion != 0;
		}

		public int GetIPVersion()
		{
			return ipVersion;
		}

		// clear what a previous run left pending
		public void ClearError()
		{
			SetError(null);
		}

		// wait milliseconds
		public void Sleep(int milliseconds)
		{
			System.Threading.Thread.Sleep(milliseconds);
		}

		// load the TLS provider before a server starts: the project's own TLS (2) and the platform's
		// (0, 1) need no loading here, so only an unknown provider is refused
		public static void LoadSslProvider(bool stateDirty, int provider)
		{
			if (provider < 0 || provider > 2) throw new MailProtocolException(202, "Invalid SSLProvider.");
		}

		// the handshake ended; error is null where it succeeded
		public virtual void OnHandshakeEnded(MailProtocolException error)
		{
		}

		// Azureblob: the readable name its SSLAcceptServerCert property calls through this base
		public CertificateHandle GetSslAcceptServerCert()
		{
			HttpComponent http = this as HttpComponent;
			return http != null ? http.GetSSLAcceptServerCert() : null;
		}

		// --- Amazonglacier, Oauth: the other certificate and firewall settings the components reach through
		// this base; the engines (HttpComponent) hold them
		public CertificateHandle GetSslServerCert() { return ((HttpComponent)this).GetSslServerCert(); }
		public FirewallSettings2 GetFirewall() { return ((HttpComponent)this).GetFirewall(); }

		// ---- SchannelSession, SSLPipeline.cs: the handshake was abandoned before it ended
		public virtual void OnHandshakeAborted()
		{
		}
	}
}
