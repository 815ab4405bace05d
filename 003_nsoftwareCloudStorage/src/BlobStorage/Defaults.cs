using System;
using System.Threading.Tasks;

namespace BlobStorage
{
	/// <summary>
	/// Root of the async components (ExpectClient and the transport above it, CertStoreManager,
	/// RequestSigner, TextProcessor): their lock, the error an event left pending, the GUI hooks and the
	/// option handling their subclasses extend.
	/// </summary>
	internal abstract class Defaults
	{
		// the lock of the component
		protected internal object t;

		// the error left pending for the caller (KeepError sets it, ThrowPendingError throws it)
		protected internal MailException heldError = null;

		// whether the component is disposed
		protected internal bool isDisposed = false;

		protected Defaults(object syncRoot)
		{
			t = syncRoot ?? new object();
		}

		// leave an error pending (the first one is kept)
		public void KeepError(MailException error)
		{
			lock (t)
			{
				if (heldError == null) heldError = error;
			}
		}

		// throw the pending error, if any
		public void ThrowPendingError()
		{
			MailException error;
			lock (t)
			{
				error = heldError;
				heldError = null;
			}
			if (error != null) throw error;
		}

		public virtual void FireError(int errorCode, string description)
		{
		}

		// the options of this level; the ones not known here are refused
		protected internal virtual Task<string> HandleOptionAsync(ConfigEntry2 option)
		{
			throw new MailException(202, "Unknown config property name \"" + option.Key() + "\".");
		}

		public virtual Task WaitForIdleAsync()
		{
			return Task.Delay(1);
		}

		public virtual void OnGuiChanged(bool value)
		{
		}

		public virtual void SetGuiAvailable(bool value)
		{
		}

		public virtual bool IsGuiAvailable()
		{
			return false;
		}

		// the crypto settings of ProviderBase under the names the crypto classes read them by:
		// the empty byte array, FIPS compliance mode, weak algorithms allowed, the random generator (2: hash DRBG),
		// and whether the platform (Windows) crypto may be used
		public static byte[] bbw { get { return ProviderBase.EmptyBytes; } }
		public static bool bce { get { return ProviderBase.UseFipsCompliantApi; } }
		public static bool AllowWeakAlgorithms { get { return ProviderBase.AllowWeakAlgorithms; } }
		public static int RngAlgorithm { get { return ProviderBase.RngAlgorithm; } }

		public static bool A()
		{
			return ProviderBase.IsWindowsOs();
		}

		// RequestSigner (s3compat): the length of a text (0 for null); ordinal compares of two texts,
		// c ignoring case
		protected internal static int o(string text)
		{
			return text == null ? 0 : text.Length;
		}

		protected internal static int c(string first, string second)
		{
			return string.Compare(first, second, StringComparison.OrdinalIgnoreCase);
		}

		protected internal static int B(string first, string second)
		{
			return string.CompareOrdinal(first, second);
		}

		// --- TextProcessor passes the disposed state on to its XML parser and writer ---
		public virtual void SetDisposed(bool value)
		{
			isDisposed = value;
		}

		// --- the charset of the async XML/JSON engines (AsyncXmlWriter, TextProcessor: bcj and SetCodecCharset;
		// StreamProcessor: Codec), the settings object they hand their parser, and the length of a text ---
		protected internal MimeHeaderCodec2 bcj = new MimeHeaderCodec2(false);

		protected internal MimeHeaderCodec2 Codec
		{
			get { return bcj; }
		}

		protected internal void SetCodecCharset(string charset)
		{
			bcj.ParseCharset(charset);
		}

		protected internal object Settings
		{
			get { return t; }
		}

		protected internal static int TextLength(string text)
		{
			return o(text);
		}

		// --- MimeReader: the end of a header block (CRLF as CrLfBytes below) ---
		public static byte[] HeaderTerminator { get { return new byte[] { 13, 10, 13, 10 }; } }

		// --- the object the component's SyncRoot property sets (the async components' context) and gets
		protected internal object context = null;

		public virtual void SetContext(object value)
		{
			context = value;
			if (value != null) t = value;
		}

		// --- CRLF and the blank line that ends an HTTP header block; the TLS provider chosen for all
		// connections (false: the project's own TLS); the platforms the transport tells apart
		public static byte[] CrLfBytes = new byte[] { 13, 10 };
		public static byte[] BlankLineBytes = new byte[] { 13, 10, 13, 10 };
		public static bool UsePlatformSecurity = false;

		public static bool IsMacPlatform()
		{
			return Environment.OSVersion.Platform == PlatformID.MacOSX;
		}

		public static bool IsNotWindows()
		{
			return !A();
		}

		// the error left pending (ProxyConnection, SslConnection: the connect and the TLS negotiation's outcome)
		internal MailException GetHeldError()
		{
			return heldError;
		}

		// --- DatagramSocket: the charset text is sent in; an error met outside a call (a receive):
		// the error event, and the error left pending for the next call ---
		protected internal string GetCodecCharset()
		{
			return bcj.GetEncodingCharset();
		}

		public void FireAndKeepError(MailException error)
		{
			FireError(error.GetCode(), error.GetMessage());
			KeepError(error);
		}


		// ---- CertificateBuilder
		public static byte[] EmptyBytes { get { return ProviderBase.EmptyBytes; } }
		public static bool FipsMode { get { return ProviderBase.UseFipsCompliantApi; } }
	
		// ---- CertStoreManager, CertificateChainChecker: the platform and whether its security API
		// may be used (Windows before Vista has no "CA" store to search), the component's lock under the
		// constructor's name, the pending error thrown or read, and a setting given as "name=value"
		public static bool IsWindows() { return ProviderBase.IsWindowsOs(); }
		public static bool NativeApiAvailable { get { return ProviderBase.UseSecurityApi; } }
		public static bool IsLegacyWindows() { return IsWindows() && Environment.OSVersion.Version.Major < 6; }
		protected internal object owner { get { return t; } }
		protected internal MailException pendingError { get { return heldError; } }
		public Task<string> ConfigureAsync(string setting) { return HandleOptionAsync(new ConfigEntry2(setting)); }

		// ---- OcspRequestor.cs's ProxyCredential: the system's automatic proxy lookup exists on Windows only
		public static bool IsAutoProxyAvailable() { return IsWindows(); }
}
}
