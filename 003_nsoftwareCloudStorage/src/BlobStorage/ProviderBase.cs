/*
 * Base for providers: it holds process-wide security and crypto settings, and per-instance state
 * such as the lock object, charset handling, a text value, a tag, state flags and queued errors. A
 * derived class must pass a non-null monitor to the constructor. It overrides DisposeCore,
 * FireError and the charset hooks. ApplyConfig reads or changes the settings through "name" or
 * "name=value" strings. Errors are stored by SetError and raised later by ThrowPendingErrors, both
 * under the SyncRoot lock. The class also includes lenient integer parsers and ordinal string
 * comparers.
 */
using System;

namespace BlobStorage
{
	#region  ProviderBase class 
	class ProviderBase: IDisposable
	{
	protected static bool IsMono;
	public static byte[] EmptyBytes = new byte[0];
	public static char[] EmptyChars = new char[0];
	public static byte[] CarriageReturn = new byte[1];
	public static byte[] LineFeed = new byte[1];
	public static byte[] CrLf = new byte[2];
	public static byte[] CrLfCrLf = new byte[4];
	public static string NewLine;
	public static byte[] NewLineBytes;
	public static string BackSlash;
		#region Ancillary stuff 

		#region Constants 

		public static bool IsMonoRuntime() {
			return IsMono;
		}

		public static bool IsWindowsOs() {
			return Environment.OSVersion.Platform == PlatformID.Win32NT || Environment.OSVersion.Platform == PlatformID.Win32S || Environment.OSVersion.Platform == PlatformID.Win32Windows || Environment.OSVersion.Platform == PlatformID.WinCE;
		}

		public static bool IsMacOs() {
			return Environment.OSVersion.Platform == PlatformID.MacOSX;
		}

	/// <summary>
	/// Enabling throws error 702 on Mono when the OS is not Windows; disabling always succeeds. The
	/// flag is static, so the change affects every instance.
	/// </summary>
	public static void ValidatePlatformSecurityApi(bool enable)
		{
		if (enable) {
			string errorString = "The 'UsePlatformSecurityAPI' functionality is unavailable in current platform.";
			if (ProviderBase.IsMonoRuntime() && !ProviderBase.IsWindowsOs())
				throw new MailProtocolException(702, errorString);
			}
		UseSecurityApi = enable;
		}

		#region Constructors 

		/// <summary>
		/// Static field initializers run before this body, so the assignment to UseSecurityApi here
		/// replaces its initial true value: it defaults to on for Windows only.
		/// </summary>
		static ProviderBase()
		{
		CarriageReturn[0] = 13;
		LineFeed[0] = 10;

		CrLf[0] = 13;
		CrLf[1] = 10;

		CrLfCrLf[0] = 13;
		CrLfCrLf[1] = 10;
		CrLfCrLf[2] = 13;
		CrLfCrLf[3] = 10;

		NewLine = "\r\n";
		NewLineBytes = ByteSlicer.GetDefaultBytes(NewLine);
		BackSlash = "\\";

		ProviderBase.UseSecurityApi = ProviderBase.IsWindowsOs();

		try
			{
			// Mono is detected by whether the Mono.Runtime type resolves.
			if (System.Type.GetType("Mono.Runtime") != null) {
				IsMono = true;
				ProviderBase.UseSecurityApi = ProviderBase.IsWindowsOs();
				}
			}
		catch (TypeLoadException ignored)
			{
			}
		}
		#endregion Constructors 

		#endregion Constants 
		#region Static members for configuration 

	/// <summary>
	/// Also read by IsStateDirty, so turning it off marks every instance as dirty.
	/// </summary>
	public static bool UseSecurityApi = true;

	public static bool UseFipsCompliantApi = false;

	protected internal static bool AllowWeakAlgorithms = true;
	// Blowfish keys shorter than 112 bits allowed
	public static bool AllowShortKeys = false;
	protected internal static bool UseExtendedMasterSecret = true;
	protected internal static int RngAlgorithm = 1;

		#endregion Static members for configuration 
		#endregion Ancillary stuff 

		#region State and text 

	/// <summary>
	/// Sets or clears bit 0 only (-2 masks out the lowest bit); for example, flags 3 with false
	/// become 2.
	/// </summary>
	public void SetStateFlag(bool flag)
		{
		if (flag)
			StateFlags |= 1;
		else
			StateFlags &= -2;
		}

	public void SetState(int state)
		{
		StateFlags = state;
		}

	/// <summary>
	/// Dirty when any flag bit is set, or when the platform security API is off.
	/// </summary>
	public bool IsStateDirty()
		{
		return StateFlags != 0 || !UseSecurityApi;
		}

	public virtual void SetText(string text)
		{
		Text = text;
		}

	public string GetText()
		{
		return Text;
		}

	public void SetTag(string tag)
		{
		Tag = tag;
		}

		#endregion State and text 

		#region Public fields 

	public bool IsReady = false;

	/// <summary>
	/// Initialized before the constructor body runs, so the constructor's charset call finds it
	/// ready.
	/// </summary>
	protected internal MimeHeaderCodec State = new MimeHeaderCodec(false);

	protected internal MailProtocolException PendingError = null;
	protected internal MailProtocolException PendingFailure = null;
	#region member items for interface configuration options 

	protected internal string Text = "";
	protected internal string Tag = "";
	#endregion member items for interface configuration options 

	protected internal bool Disposed = false;

	#endregion Public fields 
		#region Protected fields 

	protected internal object SyncRoot = null;
	protected internal int StateFlags = 0;

		#endregion Protected fields 

		#region Constructor 

	/// <summary>
	/// The virtual charset calls here run derived overrides before any derived constructor body has
	/// run.
	/// </summary>
	protected internal ProviderBase(object monitor)
		{
		SetSyncRoot(monitor);
		this.SetCharsetMode(this.GetDefaultCharsetMode());
		}
		#endregion Constructor 

		#region Destructor 

	~ProviderBase()
		{
		try
			{
			Dispose();
			}
		catch (Exception ignored)
			{
			}
		}
		#endregion Destructor 

		#region Disposable 

	/// <summary>
	/// DisposeCore gets true on the first call, whether the call comes from user code or from the
	/// finalizer, and false on any later call. The finally block marks the object disposed and
	/// stops finalization even if DisposeCore throws.
	/// </summary>
	public void Dispose()
		{
		try
			{
			this.DisposeCore(!this.Disposed);
			}
		finally
			{
			Disposed = true;
			GC.SuppressFinalize(this);    // To prevent calling destructor after being explicitely disposed
			}
		}
	public virtual void DisposeCore(bool explicitDisposing)
		{
		}
		#endregion Disposable 

		#region Synchronization 

	public  object GetSyncRoot()
		{
		return SyncRoot;
		}

	public virtual void SetSyncRoot(object monitor)
		{
		if (monitor == null)
			{
			throw new MailProtocolException(202, "Synchronization object cannot be null.");
			}

		SyncRoot = monitor;
		}

		#endregion Synchronization 

		#region Stuff from AutoSock 

	protected internal virtual int GetDefaultCharsetMode()
		{
		// Mode 1 is chosen only when the default encoding is code page 932; otherwise mode 0.
		if (ByteSlicer.DefaultEncoding().CodePage == 932)
			{
			return 1;
			}
		else
			{
			return 0;
			}
		}

	public virtual void OnStateChanged(bool b)
		{
		}

	public virtual bool IsAcceleratedMode()
		{
		return false;
		}

	public  virtual void SetCharsetMode(int higherControl)
		{
		State.SetMode(higherControl);
		}

	public virtual int GetCharsetMode()
		{
		return State.GetMode();
		}

	public virtual void SetCharset(string csName)
		{
		State.SetCharsetSpec(csName);
		}

	public virtual string GetCharset()
		{
		return State.GetCombinedCharset();
		}

		#endregion Stuff from AutoSock 

		#region Errors management 

	/// <summary>
	/// Null clears the pending error. Otherwise only the first error is kept until it is cleared or
	/// thrown, and a later one is dropped. Exceptions of other types are wrapped in
	/// MailProtocolException.
	/// </summary>
	public virtual void SetError(Exception exception)
		{
		lock (SyncRoot)
			{
			if (exception == null)
				{
				PendingError = null;
				}
			else if (PendingError == null)
				{
				PendingError = exception is MailProtocolException ? (MailProtocolException)exception : new MailProtocolException(exception);
				}
			}
		}

	protected internal  MailProtocolException GetPendingError()
		{
		return PendingError;
		}
	/// <summary>
	/// Because each throw leaves the method, PendingFailure is raised only on a call where no
	/// PendingError is queued, so two calls are needed to surface both. Each error is cleared as it
	/// is thrown, and the lock is released as the exception leaves.
	/// </summary>
	protected internal  void ThrowPendingErrors()
		{
		lock (SyncRoot)
			{
			if (PendingError != null)
				{
				try
					{
					throw PendingError;
					}
				finally
					{
					PendingError = null;
					}
				}
			if (PendingFailure != null)
				{
				try
					{
					throw PendingFailure;
					}
				finally
					{
					PendingFailure = null;
					}
				}
			}
		}

		#region Property based configuration 

	/// <summary>
	/// An entry with no '=' is a query and returns the current value as text, such as "True". An
	/// entry with a value applies the setting and returns "". If AsBool or AsInt throws on a bad
	/// value, the setting is left unchanged. An unknown name throws error 202.
	/// </summary>
	protected internal virtual string ApplyConfig(ConfigEntry inpConfigSetting)
		{
		if (inpConfigSetting.NameEquals("UsePlatformSecurityAPI"))
			{
			if (inpConfigSetting.IsFlag())
				return (UseSecurityApi).ToString() ?? "";
			ValidatePlatformSecurityApi(inpConfigSetting.AsBool());
			}
		else if (inpConfigSetting.NameEquals("UseInternalSecurityAPI") || inpConfigSetting.NameEquals("UseManagedSecurityAPI"))
			{
			if (inpConfigSetting.IsFlag())
				return (!UseSecurityApi).ToString() ?? "";
			ValidatePlatformSecurityApi(!inpConfigSetting.AsBool());
			}
		else if (inpConfigSetting.NameEquals("UseFIPSCompliantAPI"))
			{
			if (inpConfigSetting.IsFlag())
				return UseFipsCompliantApi.ToString() ?? "";
			UseFipsCompliantApi = inpConfigSetting.AsBool();
			RandomProviderRegistry.T(UseFipsCompliantApi);
			}
		else if (inpConfigSetting.NameEquals("CryptoProvider"))
			{
			if (inpConfigSetting.IsFlag())
				return RandomProviderRegistry.a().pE();
			RandomProviderRegistry.r(inpConfigSetting.GetValue());
			}
		else if (inpConfigSetting.NameEquals("charset") || inpConfigSetting.NameEquals("encoding"))
			{
			if (inpConfigSetting.IsFlag())
				return GetCharset();
			SetCharset(inpConfigSetting.GetRawValue());
			}
		else if (inpConfigSetting.NameEquals("charsetmode"))
			{
			if (inpConfigSetting.IsFlag())
				return GetCharsetMode().ToString() ?? "";
			SetCharsetMode(inpConfigSetting.AsInt());
			}
		else if (inpConfigSetting.NameEquals("AllowWeakAlgorithms"))
			{
			if (inpConfigSetting.IsFlag())
				return AllowWeakAlgorithms.ToString() ?? "";
			AllowWeakAlgorithms = inpConfigSetting.AsBool();
			}
		else if (inpConfigSetting.NameEquals("TlsExtendedMasterSecret"))
			{
			if (inpConfigSetting.IsFlag())
				return UseExtendedMasterSecret.ToString() ?? "";
			UseExtendedMasterSecret = inpConfigSetting.AsBool();
			}
		else if (inpConfigSetting.NameEquals("RNGAlgorithm"))
			{
			if (inpConfigSetting.IsFlag())
				return RngAlgorithm.ToString() ?? "";
			RngAlgorithm = inpConfigSetting.AsInt();
			}
		else
			throw new MailProtocolException(202, "Unknown config property name \"" + inpConfigSetting.GetName() + "\".");

		return "";
		}

	/// <summary>
	/// For example, "charset" returns the current charset and "charset=utf-8" sets it.
	/// </summary>
	public virtual string ApplyConfig(string inpConfigSetting)
		{
		return ApplyConfig(new ConfigEntry(inpConfigSetting));
		}
		#endregion Property based configuration 

	/// <summary>
	/// A null error reports code 0 with "OK".
	/// </summary>
	public virtual void ReportError(MailProtocolException error)
		{
		if (error != null)
			{
			FireError(error.GetErrorCode(), error.GetErrorText());
			}
		else
			{
			FireError(0, "OK");
			}
		}
		#endregion Errors management 

		#region Error & data tracing 

	public virtual void FireError(int errorCode, string errorMessage)
		{
		}
		#region Tracing 

	public virtual int GetLength(string inpV)
		{
		return inpV.Length;
		}
	public virtual int CompareOrdinal(string inpV, string b)
		{
		return String.Compare(inpV, b, StringComparison.Ordinal);
		}

	public virtual int CompareIgnoreCase(string inpV, string b)
		{
		return this.CompareOrdinal(inpV.ToLower(System.Globalization.CultureInfo.InvariantCulture), b.ToLower(System.Globalization.CultureInfo.InvariantCulture));
		}
	/// <summary>
	/// Each side is cut to at most limit characters after lowercasing. For example, with limit 3,
	/// "HelloX" and "help" both become "hel" and compare as 0.
	/// </summary>
	public virtual int CompareIgnoreCasePrefix(string inpV, string b, int limit)
		{
		int len1 = Math.Min(inpV.Length, limit);
		int len2 = Math.Min(b.Length, limit);
		return this.CompareOrdinal(ByteSlicer.Slice(inpV.ToLower(System.Globalization.CultureInfo.InvariantCulture), 0, len1), ByteSlicer.Slice(b.ToLower(System.Globalization.CultureInfo.InvariantCulture), 0, len2));
		}
	public virtual int ComparePrefix(string inpV, string b, int limit)
		{
		int len1 = Math.Min(inpV.Length, limit);
		int len2 = Math.Min(b.Length, limit);
		return this.CompareOrdinal(ByteSlicer.Slice(inpV, 0, len1), ByteSlicer.Slice(b, 0, len2));
		}

	/// <summary>
	/// Lenient parse. An optional sign is followed by the digits up to the first non-digit, so
	/// "-12abc" gives -12 and "+7x" gives 7. Input with no digits, a lone sign, or overflow returns
	/// 0 instead of throwing.
	/// </summary>
	public int ParseInt(string s)
		{
		if (s == null || s.Length == 0)
			{
			return 0;
			}
		int start = 0, end = 0;
		if ('-' == s[0])
			{
			start++;
			}
		else if ('+' == s[0])
			{
			start++;
			}

		end = start;

		for (; end < s.Length; end++)
			{
			if (s[end] < '0' || s[end] > '9')
				{
				break;
				}
			}

		try
			{
			if ('-' == s[0])
				{
				// The start index steps back so that a '-' is kept in the slice, while a '+' stays
				// skipped.
				start--;
				}

			return int.Parse(ByteSlicer.Slice(s, start, end));
			}
		catch (Exception ignored)
			{
			return 0;
			}
		}

	/// <summary>
	/// Same steps as ParseInt, but with a 64-bit range before overflow yields 0.
	/// </summary>
	public Int64 ParseLong(string s)
		{
		if (s == null || s.Length == 0)
			{
			return 0;
			}
		int start = 0, end = 0;
		if ('-' == s[0])
			{
			start++;
			}
		else if ('+' == s[0])
			{
			start++;
			}

		end = start;

		for (; end < s.Length; end++)
			{
			if (s[end] < '0' || s[end] > '9')
				{
				break;
				}
			}

		try
			{
			if ('-' == s[0])
				{
				start--;
				}

			return Int64.Parse(ByteSlicer.Slice(s, start, end));
			}
		catch (Exception ignored)
			{
			return 0;
			}
		}
		#endregion Tracing 

		#endregion Error & data tracing 
	}
	#endregion  ProviderBase class 

}
