/*
 * Runs HTTP transfers over HttpClientSession and adds optional symmetric encryption and
 * decryption, uploads in fragments, resume ranges, progress events and header lists. Settings come
 * from the setters or from HandleOptionAsync. A download usually goes StartTransfer, then
 * ExecuteRequestAsync, then SendFragmentsAsync, then ResetTransfer. An upload goes through
 * TryPrepareSourceAsync or SendFileAsync. A non-empty local file path drops both streams, and
 * setting either stream clears the local path. The progress fields form a small state machine that
 * the FireStartTransfer, FireTransfer and FireEndTransfer overrides drive through UpdateProgress.
 * RunSessionAsync ends with ResetDefaults, which restores every setting.
 */
#pragma warning disable 1591

using BlobStorage;
using nsoftware.async;
using System;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace BlobStorage {
	internal abstract partial class TransferEngine :HttpClientSession {
		protected internal bool AccumulatePages;
		private bool allowTransferEventOnly;
		/// <summary>
		/// ApplyTransferLimit passes this value to cu while a transfer is set up and passes 0 when
		/// the transfer is reset.
		/// </summary>
		protected internal long TransferredDataLimit;
		/// <summary>
		/// An index from 0 to 12 that CreateSymmetricAlgorithm maps to a cipher. Index 6 is also
		/// special-cased in EncryptFileAsync, and 11 and 12 in GetKeySizeBytes.
		/// </summary>
		protected internal int EncryptionAlgorithm;
		/// <summary>
		/// Selects how DeriveKeyAndIv turns EncryptionPassword into a key and IV: 0 uses
		/// PbkdfDeriver, 1 uses PBKDF2 with HMAC-SHA256.
		/// </summary>
		protected internal int EncryptionPasswordKdf;
		/// <summary>
		/// The number of bytes each SendFileAsync fragment carries. The last fragment may be
		/// shorter.
		/// </summary>
		protected internal int FragmentSize;
		protected internal bool Overwrite;
		/// <summary>
		/// When true, progress byte counts and totals include StartByte. When false, they count
		/// only the bytes of this transfer.
		/// </summary>
		protected internal bool ProgressAbsolute;
		/// <summary>
		/// The smallest rise in percent between two progress events. ReportProgress always fires at
		/// 100 and when the total is unknown.
		/// </summary>
		protected internal int ProgressStep;
		/// <summary>
		/// The offset a resumed transfer starts from. BuildRangeHeader, the file skip in
		/// SendFileAsync and the progress base all read it, and SendFileAsync sets it back to 0
		/// when it finishes.
		/// </summary>
		protected internal long StartByte;
		protected internal bool UsePlatformHash;
		protected internal bool TransferActive;
		protected internal bool DebugLogging;
		/// <summary>
		/// fragmentCount and fragmentIndex hold SendFileAsync's position for FireFragmentComplete,
		/// and SendFileAsync zeroes them when it finishes.
		/// </summary>
		private int fragmentCount;
		private int fragmentIndex;
		/// <summary>
		/// InterruptSessionAsync sets this flag and ThrowIfInterrupted consumes it once.
		/// </summary>
		private bool interruptRequested;
		protected internal bool IgnoreRange;
		/// <summary>
		/// 0 means idle. BeginProgressOnce sets 1 and the first report moves it to 2 for fragmented
		/// uploads. BeginProgress sets 3 and the first report moves it to 4 for single transfers.
		/// UpdateProgress acts on each state differently.
		/// </summary>
		private int progressState;
		private long progressBase;
		private int lastProgressPercent;
		private long progressCurrent;
		/// <summary>
		/// A nesting counter for BeginProgressOnce. Each nested call must be matched by one
		/// EndProgress before the fields are reset.
		/// </summary>
		private int progressDepth;
		private long progressTotal;
		/// <summary>
		/// Cache key for hashAlgorithm. A hash object is created only when the requested name
		/// differs from this one.
		/// </summary>
		private string hashAlgorithmName;
		/// <summary>
		/// ReadResponseBody skips this UTF-8 byte order mark at the start of a response before
		/// decoding.
		/// </summary>
		public static byte[] Utf8Bom = {0xef, 0xbb, 0xbf};
		/// <summary>
		/// With decryption enabled, a download to a local file first lands here. SendFragmentsAsync
		/// then decrypts it into the final target and deletes it.
		/// </summary>
		protected internal TextBuffer3 DownloadTempFile = new TextBuffer3();
		protected internal TextBuffer3 EncryptionIv = new TextBuffer3();
		protected internal TextBuffer3 EncryptionKey = new TextBuffer3();
		protected internal TextBuffer3 EncryptionPassword = new TextBuffer3();
		protected internal TextBuilder LocalFileState = new TextBuilder();
		protected internal TextBuffer3 Range = new TextBuffer3();
		protected internal TextBuffer3 RequestBuffer = new TextBuffer3();
		protected internal TextBuffer3 ResponseBuffer = new TextBuffer3();
		protected internal TextBuffer3 TempPath = new TextBuffer3();
		/// <summary>
		/// Set only when the owner passed to the constructor implements IBaseTransferEvents. Each
		/// Fire* method forwards to it when it is non-null.
		/// </summary>
		private IBaseTransferEvents events = null;
		/// <summary>
		/// A caller stream that becomes the local stream for downloads. StartTransfer wraps it in a
		/// DecryptionStream when decryption applies.
		/// </summary>
		protected internal BodyStream DecryptionSource = null;
		protected internal BodyStream UploadStream = null;
		/// <summary>
		/// StoreHeader always appends to RequestHeaders, so repeated names are kept. For
		/// ExtraHeaders it replaces the value of an existing name instead.
		/// </summary>
		protected internal ObjectList RequestHeaders = new ObjectList();
		protected internal ObjectList ExtraHeaders = new ObjectList();
		protected internal TextBuffer3 ScratchBuffer = new TextBuffer3();
		/// <summary>
		/// Reused across ComputeHashInto calls while the algorithm name stays the same. It is
		/// reinitialised before each reuse.
		/// </summary>
		private System.Security.Cryptography.HashAlgorithm hashAlgorithm = null;

		/// <summary>
		/// Subclasses implement the actual send. SendStringAsync passes -1 as the int argument
		/// after k1.
		/// </summary>
		protected internal abstract Task SendRequest(string k, int k0, byte[] k1, int k2, bool k3);
		/// <summary>
		/// ExecuteRequestAsync calls this with the response body of a failed request, and only when
		/// that body is non-empty.
		/// </summary>
		protected internal abstract Task HandleError(TextBuffer3 k);
		protected internal abstract Task HandleSuccess(TextBuffer3 k);

		/// <summary>
		/// The owner object doubles as the event sink when it implements IBaseTransferEvents.
		/// ResetDefaults then applies every default.
		/// </summary>
		public TransferEngine(object js, object k) : base(js,k) {
			if (js is IBaseTransferEvents) { events = (IBaseTransferEvents)js; }
			ResetDefaults();
		}

		/// <summary>
		/// Restores every setting to its default. progressDepth is zeroed before EndProgress, so
		/// that call always clears the progress fields. The AlwaysFireStartTransfer option is sent
		/// to the base handler directly, not to this class's override. The text codec is set to
		/// UTF-8 both ways.
		/// </summary>
		private void ResetDefaults() {
			AccumulatePages = true;
			this.DebugLogging = false;
			this.DecryptionSource = null;
			this.TransferredDataLimit = 0;
			this.EncryptionAlgorithm = 0;
			this.EncryptionPasswordKdf = 0;
			fragmentCount = 0;
			fragmentIndex = 0;
			this.FragmentSize = 10485760;
			this.interruptRequested = false;
			this.Overwrite = false;
			this.ProgressAbsolute = true;
			this.progressDepth = 0;
			this.ProgressStep = 1;
			IgnoreRange = false;
			this.StartByte = 0;
			this.UploadStream = null;
			// The hash cache is dropped only when this changes UsePlatformHash.
			SetPlatformHash(true);
			this.TransferActive = false;
			this.EndProgress();
			this.ResetBuffers();
			this.dw(1048576);
			this.hashAlgorithmName = "";
			this.DownloadTempFile.L();
			this.EncryptionIv.L();
			this.EncryptionKey.L();
			this.EncryptionPassword.L();
			this.LocalFileState.Clear();
			this.RequestHeaders.Clear();
			this.ExtraHeaders.Clear();
			this.Range.L();
			this.ScratchBuffer.L();
			this.TempPath.L();
			TaskHelper.H(base.HandleOptionAsync(new ConfigEntry2("AlwaysFireStartTransfer=True")));
			this.allowTransferEventOnly = false;
			this.bcj.SetDecodingCharset("utf-8");
			this.bcj.SetEncodingCharset("utf-8");
		}

		public int GetEncryptionAlgorithm() {
			return EncryptionAlgorithm;
		}

		/// <summary>
		/// Accepts 0 to 12, the indices CreateSymmetricAlgorithm knows, and stores them in
		/// EncryptionAlgorithm. Anything else raises error 202.
		/// </summary>
		public void SetRetryCount(int k) {
			if (k < 0 || k > 12) {
				throw new MailException(202, "Invalid encryption algorithm.");
			}
			this.EncryptionAlgorithm = k;
		}

		/// <summary>
		/// Returns EncryptionIv as text. HandleOptionAsync uses it to answer an EncryptionIV query.
		/// </summary>
		public String RunLoopAsync() {
			return this.EncryptionIv.T();
		}

		public void SetEncryptionIv(String k) {
			this.EncryptionIv.m(k);
		}

		/// <summary>
		/// Returns EncryptionKey as text. It serves EncryptionKey queries in HandleOptionAsync.
		/// </summary>
		public String GetThreadUiCulture() {
			return this.EncryptionKey.T();
		}

		public void SetEncryptionKey(String jC) {
			this.EncryptionKey.m(jC);
		}

		/// <summary>
		/// Returns EncryptionPassword as text.
		/// </summary>
		public String GetTimeout() {
			return this.EncryptionPassword.T();
		}

		/// <summary>
		/// Stores the text as EncryptionPassword, which DeriveKeyAndIv uses when no explicit key
		/// and IV are both set.
		/// </summary>
		public void SetThreadUiCulture(String k) {
			EncryptionPassword.m(k);
		}

		public int GetRecordFileName() {
			return this.EncryptionPasswordKdf;
		}

		/// <summary>
		/// Only 0 and 1 are valid, matching the two branches in DeriveKeyAndIv.
		/// </summary>
		public void SetKdfAlgorithm(int k) {
			if (k < 0 || k > 1) {
				throw new MailException(202, "Invalid KDF algorithm.");
			}
			this.EncryptionPasswordKdf = k;
		}

		public virtual int GetFragmentSize2() {
			return this.FragmentSize;
		}

		/// <summary>
		/// The upper bound equals int.MaxValue, so only values below 1 are rejected.
		/// </summary>
		public virtual void SetFragmentSize2(int k) {
			if (k < 1 || k > 2147483647) {
				throw new MailException(202, "Valid values for FragmentSize are 1 to 2147483647, inclusive.");
			}
			this.FragmentSize = k;
		}

		public String FinishAsync() {
			return this.GetLocalFileName();
		}

		/// <summary>
		/// A non-empty path detaches both streams. Both setters contain no await, so they finish
		/// before this method returns.
		/// </summary>
		public void SetLocalFilePath(String k) {
			LocalFileState.SetText(k);
			if (LocalFileState.GetLength() != 0) {
				TaskHelper.a(SetFileStreamAsync(null));
				TaskHelper.a(SetUploadStreamAsync(null));
			}
		}

		public String GetLocalFileName() {
			return LocalFileState.Snapshot();
		}

		public TextBuilder Release() {
			return this.LocalFileState;
		}

		/// <summary>
		/// Same as SetLocalFilePath, but it copies from another builder and awaits the stream
		/// resets.
		/// </summary>
		async public Task PrepareAsync(TextBuilder k) {
			LocalFileState.CopyFrom(k);
			if (LocalFileState.GetLength() > 0) {
				await SetFileStreamAsync(null);
				await SetUploadStreamAsync(null);
			}
		}

		virtual protected internal void OnPrepared(TextBuilder k) {
		}
		
		public bool GetTargetPath() {
			return Overwrite;
		}

		public void SetOverwrite(bool k) {
			this.Overwrite = k;
		}

		public int GetProgressStep() {
			return ProgressStep;
		}

		public void SetProgressStep(int k) {
			if (k < 0 || k > 99) {
				throw new MailException(202, "Valid values for ProgressStep are 0 to 99, inclusive.");
			}
			ProgressStep = k;
		}

		public long GetStartByte() {
			return this.StartByte;
		}

		/// <summary>
		/// Negative offsets are clamped to 0.
		/// </summary>
		public void SetStartByte(long k) {
			this.StartByte = (( k < 0 ) ? 0 : k);
		}

		public bool IsTransferActive() {
			return TransferActive;
		}

		public void SetTransferActive(bool k) {
			TransferActive = k;
		}

		/// <summary>
		/// The cached hash object is discarded only when the flag actually changes, so the next
		/// ComputeHashInto creates a new one.
		/// </summary>
		public void SetPlatformHash(bool enable) {
			if (enable != UsePlatformHash) { hashAlgorithm = null; }
			UsePlatformHash = enable;
		}

		/// <summary>
		/// After the base session runs, the limit passed to cu is cleared and every setting returns
		/// to its default.
		/// </summary>
		async public override Task RunSessionAsync() {
			await base.RunSessionAsync();
			cu(0L);
			ResetDefaults();
		}

		/// <summary>
		/// A key with no value is a query and returns the current setting. A key with a value sets
		/// it and the method returns "". Unknown keys fall through to the base handler. An
		/// Interrupt key with no value interrupts the base session.
		/// </summary>
		async protected internal override Task<string> HandleOptionAsync(ConfigEntry2 k) {
			if (k.MatchesKey("AccumulatePages")) {
				if (k.IsKeyOnly()) { return ( (AccumulatePages) ? "True" : "False" ) ; 
				} else { AccumulatePages = k.AsBool(); }
			}
			else
if (k.MatchesKey("AllowTransferEventOnly")) {
				if (k.IsKeyOnly()) { return ( (allowTransferEventOnly) ? "True" : "False" ) ; 
				} else { allowTransferEventOnly = k.AsBool(); }
			}
			else
if (k.MatchesKey("DownloadTempFile")) {
				if (k.IsKeyOnly()) { return DownloadTempFile.T() ; 
				} else { DownloadTempFile.m(k.RawValue()); }
			}
			else
if (k.MatchesKey("EncryptionIV")) {
				if (k.IsKeyOnly()) { return RunLoopAsync() ; 
				} else { SetEncryptionIv(k.RawValue()); }
			}
			else
if (k.MatchesKey("EncryptionKey")) {
				if (k.IsKeyOnly()) { return GetThreadUiCulture() ; 
				} else { SetEncryptionKey(k.RawValue()); }
			}
			else
if (k.MatchesKey("EncryptionPasswordKDF")) {
				if (k.IsKeyOnly()) { return (GetRecordFileName()).ToString() ; 
				} else { SetKdfAlgorithm(k.AsInt()); }
			}
			else
if (k.MatchesKey("FragmentSize")) {
				if (k.IsKeyOnly()) { return (GetFragmentSize2()).ToString() ; 
				} else { SetFragmentSize2(k.AsInt()); }
			}
			else
if (k.MatchesKey("Interrupt")) {
				if (k.IsKeyOnly()) { await base.InterruptSessionAsync();
				} 
			}
			else
if (k.MatchesKey("ProgressAbsolute")) {
				if (k.IsKeyOnly()) { return ( (ProgressAbsolute) ? "True" : "False" ) ; 
				} else { ProgressAbsolute = k.AsBool(); }
			}
			else
if (k.MatchesKey("ProgressStep")) {
				if (k.IsKeyOnly()) { return (GetProgressStep()).ToString() ; 
				} else { SetProgressStep(k.AsInt()); }
			}
			else
if ( (k.MatchesKey("RawRequest")) || (k.MatchesKey("FullRequest")) ) {
				// RawRequest, FullRequest, RawResponse and FullResponse can only be queried, and
				// only while GetUserAgent is true. Assigning them a value does nothing.
				if (!GetUserAgent()) { throw new MailException(602, "You must set TransferredRequest to On first."); }
				if (k.IsKeyOnly()) { return RequestBuffer.T() ; 
				}
			}
			else
if ( (k.MatchesKey("RawResponse")) || (k.MatchesKey("FullResponse")) ) {
				if (!GetUserAgent()) { throw new MailException(602, "You must set TransferredRequest to On first."); }
				if (k.IsKeyOnly()) { return ResponseBuffer.T() ; 
				}
			}
			else
if (k.MatchesKey("TempPath")) {
				if (k.IsKeyOnly()) { return TempPath.T() ; 
				} else { TempPath.m(k.RawValue()); }
			}
			else
if (k.MatchesKey("TransferredDataLimit")) {
				if (k.IsKeyOnly()) { return (TransferredDataLimit).ToString() ; 
				} else { TransferredDataLimit = k.AsLong(); }
			}
			else
if (k.MatchesKey("UsePlatformHash")) {
				if (k.IsKeyOnly()) { return ( (UsePlatformHash) ? "True" : "False" ) ; 
				} else { SetPlatformHash(k.AsBool()); }
			}
			else
return await base.HandleOptionAsync(k);
			return "";
		}

		/// <summary>
		/// The flag is raised before the base interrupt, so the next ThrowIfInterrupted after it
		/// raises error 301.
		/// </summary>
		async public override Task InterruptSessionAsync() {
			interruptRequested = true;
			await base.InterruptSessionAsync();
		}

		async public Task SetFileStreamAsync(BodyStream k) {
			DecryptionSource = k;
			if (DecryptionSource != null) {
				LocalFileState.Clear();
			}
		}

		async public Task SetUploadStreamAsync(BodyStream k) {
			UploadStream = k;
			if (UploadStream != null) {
				LocalFileState.Clear();
			}
		}

		/// <summary>
		/// The flag is cleared before throwing, so one interrupt request produces exactly one
		/// "Interrupted." exception.
		/// </summary>
		protected internal void ThrowIfInterrupted() {
			if (interruptRequested) {
				interruptRequested = false;
				throw new MailException(301, "Interrupted.");
			}
		}
		
		/// <summary>
		/// Maps a verb name to an action code, where a zero from Defaults.B counts as a match. Code
		/// 4 is not used. Any other verb returns the caller's fallback ac.
		/// </summary>
		protected internal int ParseHttpAction(String k, int ac) {
			if (Defaults.B("GET", k) == 0) { return 1; }
			else
if (Defaults.B("POST", k) == 0) { return 2; }
			else
if (Defaults.B("HEAD", k) == 0) { return 3; }
			else
if (Defaults.B("PUT", k) == 0) { return 5; }
			else
if (Defaults.B("DELETE", k) == 0) { return 6; }
			else
if (Defaults.B("PATCH", k) == 0) { return 7; }
			else
if (Defaults.B("MOVE", k) == 0) { return 8; }
			else
return ac;
		}

		/// <summary>
		/// The inverse of ParseHttpAction. Codes outside 1–3 and 5–8, including 4, raise error 202.
		/// </summary>
		protected internal void WriteHttpAction(int k, TextBuffer3 jW) {
			switch (k) {
  				case 1:
					jW.m("GET");
					break;
  				case 2:
					jW.m("POST");
					break;
  				case 3:
					jW.m("HEAD");
					break;
  				case 5:
					jW.m("PUT");
					break;
  				case 6:
					jW.m("DELETE");
					break;
  				case 7:
					jW.m("PATCH");
					break;
  				case 8:
					jW.m("MOVE");
					break;
				default:
					throw new MailException(202, "Invalid HTTP action.");
			}
		}

		protected internal bool HasProgressState() {
			return (progressState != 0);
		}

		/// <summary>
		/// Does nothing when there is no upload stream or the position is negative, so
		/// GetUploadPosition's -1 passes through here harmlessly.
		/// </summary>
		protected internal void SeekUploadStream(long k) {
			if (UploadStream == null || k < 0) { return; }
			try {
				UploadStream.t.Seek(k, SeekOrigin.Begin);
			} catch(IOException e) {
				throw new MailException(612, MailException.DescribeError(e));
			}
		}

		/// <summary>
		/// Returns -1 when no upload stream is set. If UploadStream.qR() is false it raises error
		/// 612, because the hash path must restore the position afterwards.
		/// </summary>
		protected internal long GetUploadPosition() {
			if (UploadStream == null) { return -1; }
			if (!UploadStream.qR()) { throw new MailException(612, "Upload stream must support seeking."); }
			return UploadStream.t.Position;
		}

		protected internal void ApplyTransferLimit(bool k) {
			cu(k ? TransferredDataLimit : 0);
		}

		/// <summary>
		/// Hashes the first source that applies, in this order: the k2 buffer, the file at path jW,
		/// UploadStream, the local file, then the i0 buffer. The hash object is cached by the name
		/// k. When k9 is true the digest goes into jG as Base64. Otherwise jG is cleared and the
		/// raw digest is written through Tb.
		/// </summary>
		protected internal void ComputeHashInto(String k, String jW, ByteBuffer3 k2, ByteBuffer3 i0, bool k5, bool k9, TextBuffer3 jG) {
			try {
				if (hashAlgorithm == null || !k.Equals(hashAlgorithmName)) {
					if (Defaults.bce) {
						hashAlgorithm = CipherFactory.CreateHash(k);
					}
					else
if (this.UsePlatformHash) {
						hashAlgorithm = CipherFactory.CreateHash(k);
					}
					else {
						hashAlgorithm = CipherFactory.CreateHash(k);
					}
					hashAlgorithmName = k;
				} else {
					// The same algorithm is requested again, so the cached object is reset rather
					// than rebuilt.
					hashAlgorithm.Initialize();
				}
			} catch (System.Security.Cryptography.CryptographicException e) {
				throw new MailException(2801, e.Message);
			}
			byte[] bytes = null;
			BodyStream bpt = null;
			try {
				if (k2 != null) {
					bytes = hashAlgorithm.ComputeHash(k2.GetRawBytes(), 0, k2.GetLength());
				}
				else
if (jW.Length > 0) {
					bpt = new FileReadStream(jW.ToString());
					bytes = hashAlgorithm.ComputeHash(bpt);
				}
				else
if (UploadStream != null) {
					// The position is saved and then restored, so the upload that follows still
					// starts where the caller left the stream.
					long position = GetUploadPosition();
					bytes = hashAlgorithm.ComputeHash(UploadStream);
					SeekUploadStream(position);
					// k5 makes this the last use of the stream: it is handed to qv and detached.
					if (k5) {
						UploadStream.qv();
						UploadStream = null;
					}
				}
				else
if (LocalFileState.GetLength() > 0) {
					bpt = new FileReadStream(this.GetLocalFileName());
					bytes = hashAlgorithm.ComputeHash(bpt);
				}
				else {
					bytes = hashAlgorithm.ComputeHash(i0.GetRawBytes(), 0, i0.GetLength());
				}
			} catch (Exception e) {
				throw new MailException(e);
			} finally { try {
					// A file opened here is always released, and errors while releasing it are
					// ignored so they cannot replace a hashing error.
					if (bpt != null) { bpt.qv(); }
				} catch (Exception) { }
			}
			if (k9) {
				jG.m(ByteSlicer.GetDefaultString(StringUtil.Base64Encode(bytes, false)));
			} else {
				jG.L();
				jG.Tb(bytes);
				jG.J();
			}

		}
		
		/// <summary>
		/// True when H() is above zero for the password, the IV or the key. StartTransfer,
		/// ResumeOrCleanup and others use this to decide whether encryption or decryption applies.
		/// </summary>
		protected internal bool HasPendingData2() {
			return (EncryptionPassword.H() > 0 || EncryptionIv.H() > 0 || EncryptionKey.H() > 0);
		}
		
		/// <summary>
		/// Maps EncryptionAlgorithm indices to cipher names, and fixes the key size for rc2 (128),
		/// rc4 (2048), 3des (192) and blowfish (448). Unknown indices and cryptographic failures
		/// both raise error 601.
		/// </summary>
		protected internal SymmetricAlgorithm CreateSymmetricAlgorithm(int k) {
			try {
				switch (k) {
					case 0: return CipherFactory.CreateSymmetric("aes");
						case 3: return CipherFactory.CreateSymmetric("des");
						case 4: return CipherFactory.CreateSymmetric("idea");
						case 5: SymmetricAlgorithm SymmetricAlgorithm5 = CipherFactory.CreateSymmetric("rc2"); CipherFactory.SetKeySize(SymmetricAlgorithm5, 128); return SymmetricAlgorithm5;
						case 6: SymmetricAlgorithm SymmetricAlgorithm6 = CipherFactory.CreateSymmetric("rc4"); CipherFactory.SetKeySize(SymmetricAlgorithm6, 2048); return SymmetricAlgorithm6;
						case 11: return CipherFactory.CreateSymmetric("chacha20");
						case 8: SymmetricAlgorithm SymmetricAlgorithm8 = CipherFactory.CreateSymmetric("3des"); CipherFactory.SetKeySize(SymmetricAlgorithm8, 192); return SymmetricAlgorithm8;
						case 1: SymmetricAlgorithm SymmetricAlgorithm1 = CipherFactory.CreateSymmetric("blowfish"); CipherFactory.SetKeySize(SymmetricAlgorithm1, 448); return SymmetricAlgorithm1;
						case 9: return CipherFactory.CreateSymmetric("twofish");
						case 2: return CipherFactory.CreateSymmetric("cast5");
						case 7: return CipherFactory.CreateSymmetric("xxtea");
						case 10: return CipherFactory.CreateSymmetric("Rijndael");
						case 12: return CipherFactory.CreateSymmetric("salsa20");
					default:
						throw new MailException(601, "Unsupported algorithm");
				}
			} catch (CryptographicException e) {
				throw new MailException(601, e.Message);
			}
		}

		/// <summary>
		/// Gives the IV length in bytes for DeriveKeyAndIv. Algorithm 11 gets 12, algorithm 12 gets
		/// 24, and every other algorithm gets its block size in bits divided by 8, so a 128-bit
		/// block gives 16.
		/// </summary>
		int GetKeySizeBytes(int k, int k1) {
			if (k == 11) {
				return 12;
			}
			else
if (k == 12) {
				return 24;
			}
			else
return k1 / 8;
		}

		/// <summary>
		/// When k3 is true it encrypts into the file at k. The input comes from the k4 stream, else
		/// non-empty k2 bytes, else the local file. When k3 is false it decrypts the file at k into
		/// the local file, or into memory that is copied back into k2. Either way it uses CBC with
		/// PKCS7 and the key and IV from DeriveKeyAndIv.
		/// </summary>
		async protected internal Task EncryptFileAsync(String k, bool k3, ByteBuffer3 k2, BodyStream k4) {
			if (k2 == null && Defaults.o(GetLocalFileName()) == 0) { throw new MailException(508, "Must provide either a file or data to encrypt/decrypt."); }
			SymmetricAlgorithm SymmetricAlgorithm8 = CreateSymmetricAlgorithm(EncryptionAlgorithm);
			CipherFactory.SetMode(SymmetricAlgorithm8, CipherMode.CBC);
			CipherFactory.SetPadding(SymmetricAlgorithm8, PaddingMode.PKCS7);
			bool bLocalStream = true;
			bool bDestStream = true;
			// Indices 6, 11 and 12 are transformed in full on every read. The other ciphers hold
			// back a tail for the final padded block.
			bool bIsAES = ( this.EncryptionAlgorithm == 6 || this.EncryptionAlgorithm == 11 || this.EncryptionAlgorithm == 12 ? true : false ); // RC4, Chacha20, Salsa20
			BodyStream bpt = null;
			BodyStream bpt1;
			if (k3) {
				try {
					bpt1 = new FileSink(k);
				} catch (FileNotFoundException e) {
					throw new MailException(306, "An I/O exception has occurred: " + MailException.DescribeError(e));
				}
				if (k4 != null) {
					// A caller-supplied source is released in the finally block only when
					// IsAllowResume() is true.
					bLocalStream = ((ProxyConnection)this).IsAllowResume();
					bpt = k4;
				} else if (k2 != null && k2.GetLength() > 0) {
					bpt = new ByteArrayContent(k2.GetBytes());
				} else {
					try {
						bpt = new FileReadStream(GetLocalFileName());
					} catch (FileNotFoundException e) {
						throw new MailException(305, "An I/O exception has occurred: " + MailException.DescribeError(e));
					}
				}
			} else {
				try {
					bpt = new FileReadStream(k);
				} catch (FileNotFoundException e) {
					throw new MailException(305, "An I/O exception has occurred: " + MailException.DescribeError(e));
				}
				if (Defaults.o(GetLocalFileName()) > 0) {
					
					try {
						bpt1 = new FileSink(GetLocalFileName());
					} catch (FileNotFoundException e) {
						throw new MailException(306, "An I/O exception has occurred: " + MailException.DescribeError(e));
					}
				} else {
					bpt1 = new ByteCollector();
				}
			}
			TextBuffer3 bjC = new TextBuffer3();
			TextBuffer3 bjE = new TextBuffer3();
			DeriveKeyAndIv(bjC, bjE);
			try {
				CipherFactory.SetIV(SymmetricAlgorithm8, bjE.n());
				CipherFactory.SetKey(SymmetricAlgorithm8, bjC.n());
			} catch (System.Security.Cryptography.CryptographicException) {
				throw new MailException(2801, "Error when generating Key and IV.");
			}

			// Input is read in pieces of up to 262144 bytes. jZ keeps the bytes not yet
			// transformed from one read to the next.
			byte[] lLocalBuffer = new byte[262144];
			int count = 0;
			
			ByteBuffer3 j1 = new ByteBuffer3();
			ByteBuffer3 jZ = new ByteBuffer3();
			
			int TransformResult1 = 0;
			System.Security.Cryptography.ICryptoTransform ICryptoTransform1;
			try {
				if (k3) {
					ICryptoTransform1 = SymmetricAlgorithm8.CreateEncryptor();
				} else {
					ICryptoTransform1 = SymmetricAlgorithm8.CreateDecryptor();
				}
			} catch (System.Security.Cryptography.CryptographicException e) {
				throw new MailException(e);
			}
			try {
				do {
					count = await bpt.ReadAsync(lLocalBuffer);
					if (count <= 0)
						break;
					int TransformResult = 0;
					int blockSize = 0;
					j1.Clear();
	
					int transformSize = SymmetricAlgorithm8.BlockSize / 8;
	
					TransformResult1 = (k3) ? 2 : 3;
					jZ.AppendBytes(lLocalBuffer, count);
					if (bIsAES) {
						blockSize = jZ.GetLength();
					} else {
						// adjust to block boundary for padding purposes
						blockSize = ((jZ.GetLength() / transformSize) - 1) * transformSize;
					}
					if (blockSize > 0) {
						try {
							var TransformBuff = new byte[blockSize];
							TransformResult = ICryptoTransform1.TransformBlock(jZ.GetBytes(), 0, blockSize, TransformBuff, 0);
							j1.AppendBytes(TransformBuff, TransformResult);
						} catch (Exception e) {
							throw new MailException(MailException.DescribeError(e));
						}
						// jZ is trimmed by the transformed length, so only the held-back bytes
						// carry into the next read.
						jZ.Truncate(blockSize);
					}
					bpt1.Cs(j1.GetBytes());
				} while (count > 0);
				// TransformResult1 becomes 3 only after a decrypting read has returned data. So
				// this error fires when decryption found no input at all, unless the algorithm is
				// 6.
				if (count <= 0 && !k3 && TransformResult1 != 3 && EncryptionAlgorithm != 6) {
					throw new MailException("Input cannot be empty.");
				}
				byte[] TransformResult2localbuffer;
				try {
					// Flushes the held-back bytes. When encrypting this adds PKCS7 padding, and
					// when decrypting it checks the padding and removes it.
					TransformResult2localbuffer = ICryptoTransform1.TransformFinalBlock(jZ.GetBytes(), 0, jZ.GetLength());
				} catch (Exception e) {
					throw new MailException(MailException.GetErrorCode(e), MailException.DescribeError(e));
				}
				bpt1.Cs(TransformResult2localbuffer);
			} catch (IOException e) {
				throw new MailException(305, "An I/O exception has occurred: " + MailException.DescribeError(e));
			} finally { try {
					// The destination is always released. For decryption into memory, the
					// collected bytes are copied into k2 first.
					if (bLocalStream && bpt != null) {
						bpt.qv();
						bpt = null;
					}
					if (bDestStream && bpt1 != null) {
						if (bpt1 is ByteCollector && !k3 && Defaults.o(GetLocalFileName()) == 0) {
							k2.SetBytes(((ByteCollector)bpt1).o());
						}
						bpt1.qv();
						bpt1 = null;
					}
				} catch(IOException) {
					throw new MailException(304, "Error writing data.");
				} }
		}

		/// <summary>
		/// For a DecryptionStream, when IsAllowResume() is false, qi is called on the stream. Any
		/// failure there becomes error 2801.
		/// </summary>
		private void FinalizeDecryption(BodyStream k) {
			if (k != null && k is DecryptionStream && !((ProxyConnection)this).IsAllowResume()) {
				try {
					((DecryptionStream)k).qi();
				} catch (Exception e) {
					throw new MailException(e, 2801, "Error during decryption.");
				}
			}
		}

		/// <summary>
		/// Builds a CBC/PKCS7 decryptor from the derived key and IV. When Defaults.bce is set, only
		/// index 0 (aes) and index 8 (3des) are accepted. That check runs after key derivation.
		/// </summary>
		protected internal ICryptoTransform CreateDecryptor() {
			TextBuffer3 key = new TextBuffer3();
			TextBuffer3 iv = new TextBuffer3();
			DeriveKeyAndIv(key, iv);
			if (Defaults.bce && EncryptionAlgorithm != 0 && EncryptionAlgorithm != 8) {
				throw new MailException("FIPS does not support this algorithm.");
			}
			try {
				SymmetricAlgorithm algorithm = CreateSymmetricAlgorithm(EncryptionAlgorithm);
				CipherFactory.SetMode(algorithm, CipherMode.CBC);
				CipherFactory.SetPadding(algorithm, PaddingMode.PKCS7);
				return algorithm.CreateDecryptor(key.n(), iv.n());
			} catch (Exception e) {
				throw new MailException(e.Message);
			}
		}

		/// <summary>
		/// When both EncryptionKey and EncryptionIv are set, each goes through WrapKeyMaterial. If
		/// either one is missing, both values come from the password instead. The key length is the
		/// cipher's KeySize / 8 and the IV length comes from GetKeySizeBytes. Any failure during
		/// derivation becomes error 2801.
		/// </summary>
		protected internal void DeriveKeyAndIv(TextBuffer3 key, TextBuffer3 iv) {
			if (EncryptionKey.H() > 0 && EncryptionIv.H() > 0) {
				WrapKeyMaterial(EncryptionKey.n(), key);
				WrapKeyMaterial(EncryptionIv.n(), iv);
			} else {
				if (Defaults.bce && EncryptionPasswordKdf == 0) {
					throw new MailException(601, "The specified EncryptionPasswordKDF is not FIPS compliant.");
				}
				try {
					SymmetricAlgorithm algorithm = CreateSymmetricAlgorithm(EncryptionAlgorithm);
					int keyLength = algorithm.KeySize / 8;
					int ivLength = GetKeySizeBytes(EncryptionAlgorithm, algorithm.BlockSize);
					byte[] keyBytes = new byte[keyLength];
					byte[] ivBytes = new byte[ivLength];
					if (EncryptionPasswordKdf == 0) {
						PbkdfDeriver deriver = new PbkdfDeriver();
						deriver.SetPassword(EncryptionPassword.T());
						deriver.DeriveKey(10, keyBytes, ivBytes, false);
					} else if (EncryptionPasswordKdf == 1) {
						// The PBKDF2 salt is the SHA-256 hash of the password itself. The output
						// is split into key and IV. For a 32-byte key and 16-byte IV, 48 bytes are
						// derived: the first 32 form the key and the next 16 the IV.
						byte[] salt = CipherFactory.HashData("sha256", EncryptionPassword.n());
						byte[] derived = CipherFactory.DerivePbkdf2(1000, "HMACSHA256", EncryptionPassword.n(), salt, keyLength + ivLength);
						Array.Copy(derived, 0, keyBytes, 0, keyBytes.Length);
						Array.Copy(derived, keyBytes.Length, ivBytes, 0, ivBytes.Length);
					}
					key.Q(keyBytes);
					iv.Q(ivBytes);
				} catch (Exception) {
					throw new MailException(2801, "Error when generating Key and IV.");
				}
			}
		}

		/// <summary>
		/// Runs the bytes through the decoder. If XE(1) throws a MailException, Defaults.bbw is
		/// written to target before decoder.P().
		/// </summary>
		protected internal void WrapKeyMaterial(byte[] data, TextBuffer3 target) {
			CryptoStream decoder = new CryptoStream(null, ((Defaults)this).t);
			decoder.Xj(false);
			decoder.U(data);
			decoder.Q(8);
			try {
				decoder.XE(1);
			} catch (MailException) {
				target.Q(Defaults.bbw);
			}
			target.Q(decoder.P());
		}

		/// <summary>
		/// When chunks[1].K is zero, a FileSink is opened on the local path and passed straight to
		/// qv. I/O errors become error 611.
		/// </summary>
		protected internal void CreateLocalFileIfMissing() {
			if (chunks[1].K == 0L) {
				try {
					new FileSink(this.GetLocalFileName()).qv();
				} catch (IOException e) {
					throw new MailException(611, MailException.DescribeError(e));
				}
			}
		}

		/// <summary>
		/// Ignores empty paths and swallows every error, so cleanup in a finally block cannot
		/// replace the exception already in flight.
		/// </summary>
		protected internal void DeleteLocalFile(String path) {
			if (path == null || path.Length == 0) return;
			try {
				new FileInfoHelper(path).x();
			} catch (Exception) {
			}
		}

		/// <summary>
		/// Fills target with the path that FileInfoHelper.n yields for TempPath. StartTransfer uses
		/// this to choose DownloadTempFile when none is set.
		/// </summary>
		protected internal void ReadTempPath(TextBuffer3 target) {
			FileInfoHelper info = FileInfoHelper.n(TempPath.T());
			string path = info.T();
			target.m(path);
		}

		protected internal long GetFileLength(String path) {
			if (Defaults.o(path) > 0) {
				return new FileInfoHelper(path).U();
			}
			return 0L;
		}

		/// <summary>
		/// Prefers the bytes left in UploadStream from its current position, then the local file's
		/// length, then the length of data. It returns 0 when none applies.
		/// </summary>
		protected internal long GetRemainingLength(ByteBuffer3 data) {
			if (UploadStream != null) {
				return UploadStream.t.Length - UploadStream.t.Position;
			} else if (LocalFileState.GetLength() != 0) {
				return new FileInfoHelper(this.GetLocalFileName()).U();
			} else if (data.GetLength() != 0) {
				return data.GetLength();
			}
			return 0L;
		}

		protected internal void ValidateLocalFileReadable() {
			if (LocalFileState.GetLength() > 0) {
				if (!new FileInfoHelper(this.GetLocalFileName()).e()) {
					throw new MailException(611, "Cannot open file \"" + this.GetLocalFileName() + "\" for reading.");
				}
			}
		}

		/// <summary>
		/// Raises error 608 only for a fresh full download onto an existing file when Overwrite is
		/// false. A download counts as fresh when StartByte is 0 and Range is ignored, empty, or
		/// satisfies TT("0-"). Resumed downloads and partial ranges are allowed through.
		/// </summary>
		protected internal void ValidateOverwrite() {
			if (LocalFileState.GetLength() > 0) {
				bool exists = new FileInfoHelper(this.GetLocalFileName()).e();
				if (!Overwrite && exists && StartByte == 0L && (IgnoreRange || Range.H() == 0 || Range.TT("0-"))) {
					throw new MailException(608, "LocalFile exists and Overwrite is set to False.");
				}
			}
		}

		/// <summary>
		/// Leaves target empty when there is no StartByte and no Range. With only Range set, it
		/// sends "bytes=" plus the Range text unchanged. With StartByte set, StartByte is added to
		/// the range start. For example, Range "100-199" with StartByte 50 becomes "bytes=150-199",
		/// and no Range with StartByte 50 becomes "bytes=50-".
		/// </summary>
		protected internal void BuildRangeHeader(TextBuffer3 target) {
			target.L();
			if (StartByte <= 0L && Range.H() > 0) {
				target.m("bytes=");
				target.a(Range.T());
			} else if (StartByte > 0L) {
				long first = StartByte;
				long last = -1L;
				if (Range.H() > 0) {
					int dash = Range.TE('-');
					// A Range with no dash, or one that starts with a dash, cannot be offset and
					// raises error 202.
					if (dash <= 0) {
						throw new MailException(202, "The Range property's value is not formatted correctly.");
					}
					target.Ts(Range);
					target.L(0, dash);
					first += target.x();
					if (Range.H() > dash + 1) {
						target.m(Range.Th(dash + 1));
						last = target.x();
						// The shifted start must stay below the range end. For example, Range
						// "100-120" with StartByte 30 fails because 130 is not below 120.
						if (first >= last) {
							throw new MailException(202, "The StartByte property must be less than the size of the byte range specified by the Range property.");
						}
					}
				}
				target.m("bytes=");
				target.n(first);
				target.W('-');
				if (last > -1L) {
					target.n(last);
				}
			}
		}

		/// <summary>
		/// Runs only for resumed or partial downloads. Without decryption it calls c(true) when a
		/// local file is set. With decryption, a stream target is refused with error 609, and
		/// c(true) is called when a temp file is set.
		/// </summary>
		protected internal void ResumeOrCleanup(bool encrypted) {
			if (StartByte > 0L || !IgnoreRange && Range.H() > 0 && !Range.TT("0-")) {
				if (!encrypted || !HasPendingData2()) {
					if (LocalFileState.GetLength() > 0) {
						c(true);
					}
				} else {
					if (DecryptionSource != null) {
						throw new MailException(609, "Resuming a download of an encrypted file to a stream is not supported.");
					}
					if (DownloadTempFile.H() > 0) {
						c(true);
					}
				}
			}
		}

		protected internal void StartTransferDefault(bool decrypt) {
			StartTransferAt(decrypt, -1L);
		}

		protected internal void StartTransferAt(bool decrypt, long total) {
			this.StartTransfer(decrypt, total, true);
		}

		/// <summary>
		/// Checks overwrite for file targets and applies the data limit, then picks the target.
		/// With decryption, a stream is wrapped in a DecryptionStream, and a file download goes to
		/// DownloadTempFile for SendFragmentsAsync to decrypt later. Otherwise the stream or the
		/// local path is used. A total of -1 leaves the size for UpdateProgress to learn.
		/// </summary>
		protected internal void StartTransfer(bool decrypt, long total, bool beginProgress) {
			if (DecryptionSource == null && LocalFileState.GetLength() > 0) {
				this.ValidateOverwrite();
			}
			ApplyTransferLimit(true);
			if (decrypt && HasPendingData2()) {
				if (DecryptionSource != null) {
					base.SetLocalStream(new DecryptionStream(DecryptionSource, this.CreateDecryptor()));
				} else {
					if (DownloadTempFile.H() == 0) {
						// A temp file chosen automatically could not hold the earlier ciphertext,
						// so resuming needs an explicit DownloadTempFile.
						if (StartByte > 0L || !IgnoreRange && Range.H() > 0 && !Range.TT("0-")) {
							throw new MailException(610, "DownloadTempFile must be specified when resuming download of an encrypted file.");
						}
						ReadTempPath(DownloadTempFile);
					}
					base.SetTargetPath(DownloadTempFile.T());
				}
			} else {
				if (DecryptionSource != null) {
					base.SetLocalStream(DecryptionSource);
				} else if (LocalFileState.GetLength() > 0) {
					base.SetTargetPath(FinishAsync());
				}
			}
			if (beginProgress) {
				this.BeginProgress(total);
			}
		}

		/// <summary>
		/// Undoes StartTransfer: ends progress, calls c(false), clears the limit and resets the
		/// session's headers and streams.
		/// </summary>
		protected internal void ResetTransfer() {
			this.EndProgress();
			c(false);
			ApplyTransferLimit(false);
			ResetSession2();
		}

		/// <summary>
		/// Finishes a download. Without a stream and without temp-file decryption, the body goes
		/// into k2 when there is no local file, or an empty local file is created when needed. With
		/// k5 and a temp file, the temp file is decrypted into the local file or k2, then deleted
		/// and forgotten even when decryption fails.
		/// </summary>
		async protected internal Task SendFragmentsAsync(ByteBuffer3 k2, bool k5) {
			if ((!k5 || DownloadTempFile.H() == 0) && DecryptionSource == null) {
				if (LocalFileState.GetLength() == 0) {
					ReadBodyInto(k2);
				} else {
					CreateLocalFileIfMissing();
				}
			} if (k5 && DownloadTempFile.H() > 0) {
				try {
					await EncryptFileAsync(DownloadTempFile.T(), false, k2, null);
				} finally {
					DeleteLocalFile(DownloadTempFile.T());
					DownloadTempFile.L();
				}
			}
		}

		/// <summary>
		/// Sets the upload source from an explicit path, else UploadStream, else the local file. It
		/// returns true only when none of these is available.
		/// </summary>
		async protected internal Task<bool> TryPrepareSourceAsync(String k) {
			if (Defaults.o(k) > 0) {
				SetTlsExtensions(k);
				return false;
			} else if (UploadStream != null) {
				await base.SetSourceStreamAsync(UploadStream);
				return false;
			}
			else
if (LocalFileState.GetLength() > 0) SetTlsExtensions(GetLocalFileName());
			else return true;
			return false;
		}

		/// <summary>
		/// Fills mA with the next fragment: FragmentSize bytes, or fewer when less remains. With m9
		/// = 25, FragmentSize 10 and StartByte 20, it reads 5 bytes. Stream reads loop until the
		/// whole fragment arrives, since one read may return less. Without a stream, it copies from
		/// jg starting at StartByte.
		/// </summary>
		async private Task ReadChunkAsync(BodyStream T0, ByteBuffer3 jg, bool k9, long m9, ByteBuffer3 mA) {
			int nt = (int)((m9 - StartByte > FragmentSize) ? FragmentSize : m9 - StartByte);
			if (UploadStream != null || k9) {
				mA.SetLength(nt);
				int count = nt;
				while (count > 0) {
					try {
						int h = count;
						count = h - await T0.a(mA.GetRawBytes(), (nt - count), count);
					} catch (IOException e) {
						mA.Clear();
						if (k9) {
							throw new MailException(611, "Error when reading file: " + MailException.DescribeError(e));
						}
						throw new MailException(612, "Error when reading stream: " + MailException.DescribeError(e));
					}
				}
			} else {
				mA.WriteBytes(jg.GetChunk((int)StartByte), nt);
			}
		}

		/// <summary>
		/// Uploads m9 bytes in fragments, starting at StartByte. An empty upload fires only 0% and
		/// 100% progress events and ignores their errors. The source is an explicit file igz, else
		/// the local file when no UploadStream is set, else the upload stream.
		/// </summary>
		async protected internal Task SendFileAsync(long m9, ByteBuffer3 jg, String igz) {
			if (m9 == 0) {
				try {
					FireProgress(0, 0L, 0L, 0);
				} catch(System.Exception) {
				}
				try {
					FireProgress(0, 0L, 0L, 100);
				} catch(System.Exception) {
				}
				return;
			}
			bool igB = false;
			FileReadStream igA = null;
			if (Defaults.o(igz) > 0 || (UploadStream == null) && LocalFileState.GetLength() > 0) {
				String iz = (Defaults.o(igz) > 0) ? igz : this.GetLocalFileName();
				try {
					igA = new FileReadStream(iz);
					if (StartByte > 0) igA.Skip(StartByte);
				} catch(System.Exception) {
					if (igA != null) { try { igA.qv(); } catch(System.IO.IOException) {} }
					throw new MailException(611, "Cannot open file \"" + iz + "\" for reading.");
				}
				igB = true;
			} else if (UploadStream != null && StartByte > 0) {
				try {
					UploadStream.Skip(StartByte);
				} catch(System.Exception) {
					throw new MailException(612, "Could not seek upload stream to StartByte.");
				}
			}

			// This is a ceiling division. With m9 = 25 and FragmentSize 10, fragmentCount is 3. A
			// resume at StartByte 10 starts fragmentIndex at 1.
			fragmentCount = (int)(m9 / FragmentSize) + ((m9 % FragmentSize == 0) ? 0 : 1);
			fragmentIndex = (int)(StartByte / FragmentSize);
			if (StartByte < m9) {
				BeginProgressOnce(m9);
				try {
					ByteBuffer3 T1 = new ByteBuffer3();
					// Nothing in this loop changes StartByte except the virtual OnFragmentAsync,
					// so an override must move it forward for the loop to end.
					while (StartByte < m9) {
						await ReadChunkAsync((igB ? igA : UploadStream), jg, igB, m9, T1);
						await OnFragmentAsync(T1, m9);
						fragmentIndex = (fragmentIndex + 1);
						bool[] abort = new bool[1];
						FireFragmentComplete(fragmentIndex, fragmentCount, abort);
						// FireFragmentComplete can cancel the upload by setting abort[0]. That
						// raises error 606, and the catch below releases the file.
						if (abort[0]) {
							throw new MailException(606, "Upload was aborted by user.");
						}
					}
				} catch(MailException) {
					if (igB) {
						try {
							igA.qv();
						} catch(IOException) {
						}
					}
					throw;
				} finally {
					// Balances BeginProgressOnce, even on failure.
					EndProgress();
				}
			}
			StartByte = 0;
			fragmentIndex = 0;
			fragmentCount = 0;
			// The upload stream is released at the end only when IsAllowResume() is true. A file
			// opened here is always released.
			if (UploadStream != null && ((ProxyConnection)this).IsAllowResume()) {
				try {
					UploadStream.qv();
				} catch(System.Exception igw) {
					throw new MailException(612, "Error when closing stream: " + MailException.DescribeError(igw));
				}
			}
			if (igB) {
				try {
					igA.qv();
				} catch(IOException igr) {
					throw new MailException(611, "Error when closing file: " + MailException.DescribeError(igr));
				}
			}
		}

		/// <summary>
		/// Called once for each fragment after it is read into k2. The base version does nothing.
		/// </summary>
		async virtual protected internal Task OnFragmentAsync(ByteBuffer3 k2, long m9) {
		}

		/// <summary>
		/// Returns -1 when the total is unknown, and 100 when done equals the total. An empty total
		/// returns 100 in states 2 and 4 and 0 otherwise. Any other value is truncated, so 333 of
		/// 1000 gives 33.
		/// </summary>
		private int GetProgressPercent() {
			long done = progressBase + progressCurrent;
			if (progressTotal == -1L) {
				return -1;
			} else if (done == 0L) {
				if (progressTotal == 0L && (progressState == 2 || progressState == 4)) {
					return 100;
				}
				return 0;
			} else if (done == progressTotal) {
				return 100;
			}
			return (int)((double)done / (double)progressTotal * 100d);
		}

		/// <summary>
		/// Ends any earlier progress, then starts state 3. In relative mode the total excludes
		/// StartByte, so a total of 1000 with StartByte 200 counts to 800. A negative total leaves
		/// progressTotal for state 3 to fill in.
		/// </summary>
		protected internal void BeginProgress(long total) {
			this.EndProgress();
			progressBase = ProgressAbsolute ? StartByte : 0L;
			progressCurrent = 0L;
			if (total >= 0L) {
				progressTotal = total;
				if (!ProgressAbsolute) progressTotal -= StartByte;
			}
			progressState = 3;
		}

		/// <summary>
		/// Only the outermost call sets up the fields and state 1. Nested calls just deepen
		/// progressDepth, so each call needs its own EndProgress.
		/// </summary>
		protected internal void BeginProgressOnce(long total) {
			if (progressDepth == 0) {
				this.EndProgress();
				progressDepth++;
				progressBase = ProgressAbsolute ? StartByte : 0L;
				progressCurrent = 0L;
				progressTotal = total;
				if (!ProgressAbsolute) progressTotal -= StartByte;
				progressState = 1;
			} else {
				progressDepth++;
			}
		}

		/// <summary>
		/// Fires for an unknown total, at 100, or when the percent has risen by at least
		/// ProgressStep. With step 5 and 20 last reported, 24 is skipped and 25 fires.
		/// lastProgressPercent starts at -1, so with the default step of 1 the first 0% event
		/// fires.
		/// </summary>
		private void ReportProgress(int direction) {
			int percent = this.GetProgressPercent();
			if (percent == -1 || percent == 100 || percent - lastProgressPercent >= ProgressStep) {
				lastProgressPercent = percent;
				FireProgress(direction, progressBase + progressCurrent, progressTotal, lastProgressPercent);
			}
		}

		protected internal void EndProgress() {
			this.ResetProgress(false);
		}

		/// <summary>
		/// Without force this only ends the outermost level. Reset values of -1 mark the total and
		/// counters as unknown.
		/// </summary>
		private void ResetProgress(bool force) {
			progressDepth--;
			if (force || progressDepth <= 0) {
				progressDepth = 0;
				progressState = 0;
				progressTotal = -1L;
				progressCurrent = -1L;
				progressBase = -1L;
				lastProgressPercent = -1;
			}
		}

		/// <summary>
		/// bytes is -1 from FireStartTransfer, the byte count from FireTransfer, and -2 from
		/// FireEndTransfer. States 1 and 2 react only to direction 0, states 3 and 4 only to
		/// direction 1, and state 0 ignores all calls.
		/// </summary>
		private void UpdateProgress(int direction, long bytes) {
			bool skip;
			if (progressState != 0 && (progressState > 2 || direction == 0)) {
				skip = progressState >= 3 && direction != 1;
			} else {
				skip = true;
			}
			if (skip) return;
			switch (progressState) {
				case 1:
					try {
						this.ReportProgress(direction);
					} finally {
						progressState = 2;
					}
					break;
				case 2:
					// In state 2, -2 ends a fragment. If the total is not reached, the fragment's
					// bytes are added to progressBase and the next fragment counts from 0 again.
					// For a total of 25: after 10 bytes the event shows 40%, the fragment ends and
					// the base becomes 10, then 10 more bytes show 80%.
					if (bytes == -1L) return;
					if (bytes == -2L) {
						if (progressBase + progressCurrent == progressTotal) {
							bytes = 0L;
						} else {
							progressBase += progressCurrent;
							progressCurrent = 0L;
							break;
						}
					} else if (progressBase + bytes > progressTotal) {
						bytes = progressTotal - progressBase;
					}
					if (bytes >= 0L) progressCurrent = bytes;
					try {
						this.ReportProgress(direction);
					} finally {
						if (progressBase + progressCurrent == progressTotal) this.ResetProgress(true);
					}
					break;
				case 3:
					// An unknown total is read from chunks[1].K, with StartByte added in absolute
					// mode. It stays -1 when HasPendingData() and ConnectAsync() both return 2.
					if (progressTotal < 0L) {
						if (HasPendingData() == 2 && this.ConnectAsync() == 2) {
							progressTotal = -1L;
						} else {
							progressTotal = chunks[1].K;
							if (ProgressAbsolute) progressTotal += StartByte;
						}
					}
					try {
						this.ReportProgress(direction);
					} finally {
						progressState = 4;
					}
					break;
				case 4:
					if (bytes == -2L) {
						if (progressBase + progressCurrent == progressTotal) {
							bytes = 0L;
						} else if (progressTotal == -1L) {
							this.ResetProgress(true);
							break;
						}
					}
					if (bytes >= 0L) progressCurrent = bytes;
					try {
						this.ReportProgress(direction);
					} finally {
						if (progressBase + progressCurrent == progressTotal) this.ResetProgress(true);
					}
					break;
			}
		}

		async protected internal Task SendHeaderAsync(String k, int k0, String k1) {
			await SendStringAsync(k, k0, k1, true);
		}

		/// <summary>
		/// The text is converted with bcj, which ResetDefaults sets to UTF-8, and is sent with -1
		/// as the int argument.
		/// </summary>
		async protected internal Task SendStringAsync(String k, int k0, String k1, bool k2) {
			await SendRequest(k, k0, this.bcj.e(k1), -1, k2);
		}

		/// <summary>
		/// Clears both header lists, the target path, the source and the local stream. The stream
		/// from GetEcdheCurves is captured before the local stream is cleared, then passed to
		/// FinalizeDecryption.
		/// </summary>
		virtual protected internal void ResetSession2() {
			RequestHeaders.Clear();
			ExtraHeaders.Clear();
			base.SetTargetPath("");
			SetTlsExtensions("");
			BodyStream igG = ((TransferClient)this).GetEcdheCurves();
			base.SetLocalStream((BodyStream)null);
			TaskHelper.a(base.SetSourceStreamAsync((BodyStream)null));
			FinalizeDecryption(igG);
		}

		/// <summary>
		/// A leading UTF-8 byte order mark is skipped before decoding, so handlers never see it as
		/// text.
		/// </summary>
		protected internal void ReadResponseBody(TextBuffer3 k) {
			byte[] a1 = IsAutomatic();
			if (ByteBuffer2.StartsWith(a1, Utf8Bom)) {
				k.m(bcj.k(a1, Utf8Bom.Length, a1.Length - Utf8Bom.Length));
			} else {
				k.m(bcj.V(a1));
			}
		}

		virtual protected internal void OnRetry() {
		}

		protected internal void ReadBodyInto(ByteBuffer3 k2) {
			k2.SetBytes(IsAutomatic());
		}

		/// <summary>
		/// PATCH and MOVE are sent as action 5, with the verb name passed to cq. cq("") in the
		/// finally block always clears it. A failure with a non-empty body, other than errors 301
		/// and 201, goes to HandleError first. A HEAD failure calls OnRetry. The original exception
		/// is always rethrown. When k is true, a success passes the body to HandleSuccess.
		/// </summary>
		async protected internal Task ExecuteRequestAsync(int k0, bool k) {
			MailException k5 = null;
			try {
				if (k0 == 7) {
					cq("PATCH");
					k0 = 5;
				}
				else
if (k0 == 8) {
					cq("MOVE");
					k0 = 5;
				}
				await  SendRequestAsync(k0); 
			} catch (MailException e) {
				k5 = e;
			} finally {
				cq("");
			}
			TextBuffer3 c = new TextBuffer3();
			if (k5 != null) {
				ReadResponseBody(c);
				if (c.H() > 0 && k5.GetCode() != 301 && k5.GetCode() != 201) {
					await HandleError(c);
					throw k5;
				}
				if (k0 == 3) {
					OnRetry();
				}
				throw k5;
			}
			if (k) {
				ReadResponseBody(c);
				await HandleSuccess(c);	
			}
		}

		void WriteRequestLog(TextBuffer3 k) {
			if (!GetUserAgent()) {
				throw new MailException(602, "You must set TransferredRequest to ON first.");
			}
			k.a( (fwb != null ? ByteSlicer.GetDefaultString(fwb) : "") + ByteSlicer.GetDefaultString(fwc.o()));
		}

		void WriteResponseLog(TextBuffer3 k) {
			if (!GetUserAgent()) {
				throw new MailException(602, "You must set TransferredRequest to ON first.");
			}
			k.a(GetClientCertificate() + "\r\n" + GetLocalCertificate() + "\r\n" + ByteSlicer.GetDefaultString(IsAutomatic()));
		}

		/// <summary>
		/// Returns the value of the first entry in Headers that matches k, or "" when none matches.
		/// </summary>
		protected internal string GetHeaderValue(String k) {
			ObjectList igJ = Headers;
			for (int i = 0; (i < igJ.Count); i = (i + 1)) {
				NameValueEntry igI = (NameValueEntry)igJ[(i)];
				if (igI.Matches(k)) { return igI.GetValue(); }
			}
			return "";
		}

		/// <summary>
		/// Only runs while GetUserAgent is true. It appends to RequestBuffer and ResponseBuffer, so
		/// logs build up until ResetBuffers, and failures while logging are ignored.
		/// </summary>
		protected internal void LogTransfer() {
			if (!GetUserAgent()) { return; }
			try {
				if (DebugLogging) RequestBuffer.a("*********BEGIN REQUEST*********\r\n");
				WriteRequestLog(this.RequestBuffer);
				if (DebugLogging) {
					RequestBuffer.a("\r\n*********END REQUEST*********\r\n");
					ResponseBuffer.a("*********BEGIN RESPONSE*********\r\n");
				}
				WriteResponseLog(ResponseBuffer);
				if (DebugLogging) ResponseBuffer.a("\r\n*********END RESPONSE*********\r\n");
			} catch(Exception) {
			}
		}

		protected internal void ResetBuffers() {
			this.RequestBuffer.L();
			this.ResponseBuffer.L();
		}

		/// <summary>
		/// Request headers are always appended, so calling this twice with the same name keeps both
		/// entries.
		/// </summary>
		protected internal void SetRequestHeader(String k, String k0) {
			AddHeader(RequestHeaders, k, k0, true);
		}

		protected internal void SetRequestHeaderInt(String k, int k0) {
			ErrorBase ob = new ErrorBase();
			ob.I(k);
			ob.r(k0);
			StoreHeader(RequestHeaders, ob, true);
		}

		protected internal void SetRequestHeaderLong(String k, long k0) {
			ErrorBase ob = new ErrorBase();
			ob.I(k);
			ob.a(k0);
			StoreHeader(RequestHeaders, ob, true);
		}

		protected internal void SetRequestHeaderIfNotEmpty(String k, String k0) {
			if (k0 != null && Defaults.o(k0) > 0) {
				SetRequestHeader(k, k0);
			}
		}

		protected internal void SetExtraHeaderInt(String k, int k0) {
			ErrorBase ob = new ErrorBase();
			ob.I(k);
			ob.r(k0);
			StoreHeader(ExtraHeaders, ob, false);
		}

		protected internal void SetExtraHeaderLong(String k, long k0) {
			ErrorBase ob = new ErrorBase();
			ob.I(k);
			ob.a(k0);
			StoreHeader(ExtraHeaders, ob, false);
		}

		protected internal void SetExtraHeader(String k, String k0) {
			AddHeader(ExtraHeaders, k, k0, false);
		}
		
		protected internal void AddHeader(ObjectList k, String k0, String k1, bool k2) {
			ErrorBase ob = new ErrorBase();
			ob.I(k0);
			ob.V(k1);
			StoreHeader(k, ob, k2);
		}

		/// <summary>
		/// Entries with an empty name are dropped. When k1 is false, the value of an existing entry
		/// with the same name is replaced. Otherwise the entry is appended.
		/// </summary>
		private void StoreHeader(ObjectList k, ErrorBase k0, bool k1) {
			if (Defaults.o(k0.P()) == 0) {
				return;
			}
			int k2 = k1 ? -1 : FindHeaderIndex(k, k0.P());
			if (k2 >= 0) {
				((ErrorBase)k[k2]).V(k0.r());
			}
			else {
				k.Add(k0);
			}
		}

		protected internal void SetExtraHeaderIfInt(bool k, String k0, int k1) {
			if (k) SetExtraHeaderInt(k0, k1);
		}

		protected internal void SetExtraHeaderIf(bool k, String k0, String k1) {
			if (k) SetExtraHeader(k0, k1);
		}

		protected internal void SetExtraHeaderIfNotEmpty(String k, String k0) {
			SetExtraHeaderIf(k0 != null && Defaults.o(k0) > 0, k, k0);
		}

		protected internal bool ContainsHeader(ObjectList k, String k0) {
			return FindHeaderIndex(k, k0) >= 0;
		}

		/// <summary>
		/// Returns the first index whose name gives 0 from c, or -1 when there is none.
		/// </summary>
		protected internal int FindHeaderIndex(ObjectList k, String k0) {
			for(int i0 = 0; (i0 < k.Count); i0 = (i0 + 1)) {
				ErrorBase bb = (ErrorBase)k[(i0)];
				if (c(k0, bb.P()) == 0) {
					return i0;
				}
			}
			return -1;
		}

		protected internal void RemoveHeader(ObjectList k, String k0) {
			int n = FindHeaderIndex(k, k0);
			if (n >= 0) { k.RemoveAt(n); }		
		}

		/// <summary>
		/// True when every bit of k0 is set in k. For example, k = 6 and k0 = 2 gives true, and k0
		/// = 0 always gives true.
		/// </summary>
		protected internal bool HasFlag(int k, int k0) {
			return ((k & k0) == k0);
		}

		protected internal void WriteLineEnding(TextBuffer3 k) {
			k.m(ByteSlicer.GetDefaultString(Defaults.CrLfBytes));
		}

		/// <summary>
		/// k1 is cleared first. The separator goes only between items, so an empty list leaves k1
		/// empty.
		/// </summary>
		protected internal void JoinValues(StringList k, String k0, TextBuffer3 k1) {
			k1.L();
			if (k.GetCount() == 0) { return; }
			for(int i0 = 0; (i0 < k.GetCount()); i0 = (i0 + 1)) {
				if (i0 > 0) {
					k1.a(k0);
				}
				k1.a(k.GetString(i0));
			}
		}

		protected internal void SplitInto(String k, String k0, StringList k1) {
			SplitValues(k, k0, k1, true, false, false);
		}

		/// <summary>
		/// Empty input returns before k1 is cleared, so k1 keeps its old items. When k2 is set,
		/// each piece passes through y(), and unless k3 is set, pieces left empty are skipped. When
		/// k5 is false, repeated pieces are kept only once.
		/// </summary>
		protected internal void SplitValues(String k, String k0, StringList k1, bool k2, bool k3, bool k5) {
			if (Defaults.o(k) == 0) { return; }
			ValueSplitter ob = new ValueSplitter(k, k0, false);
			ob.a( (!k3) );
			k1.Clear();
			TextBuffer3 c = new TextBuffer3();
			while (ob.P()) {
				c.m(ob.T());
				if (k2) {
					c.y();
					if (!k3 && c.H() == 0) {
						continue;
					}
				}
				if (!k5 && k1.IndexOf(c.T()) >= 0) {
					continue;
				}
				k1.AddText(c.T());
			}
		}

		protected internal void AppendSplitValues(String k, String k0, TextBuffer3 k1) {
			if (Defaults.o(k) == 0) { return; }
			StringList ub_ = new StringList();
			SplitInto(k, k0, ub_);
			JoinValues(ub_, k0, k1);
		}
		
		/// <summary>
		/// Splits k at a slash found by Tr when k2 is true, or by TP when it is false. Text after
		/// the slash goes to k1 unless the slash is last, and k0 keeps the text before it. With k2,
		/// a leading slash is removed first. With no slash and k2 false, the whole text becomes the
		/// name and k0 becomes empty.
		/// </summary>
		public static void SplitPathAndName(String k, TextBuffer3 k0, TextBuffer3 k1, bool k2) {
			k0.m(k);
			if (k2 && k0.TT("/")) {
				k0.U(1);
			}
			int n = k2 ? k0.Tr("/") : k0.TP("/");
			if (n > -1) {
				if (n < k0.H() - 1) {
					k1.m(k0.Th(n + 1));
				}
				k0.L(0, n);
			} else if (!k2) {
				k1.m(k0.T());
				k0.m("");
			}
		}

		protected internal void RequireNonEmpty(String k, String k0) {
			ValidateNonEmpty(k, k0, false);
		}

		/// <summary>
		/// An empty or null value raises error 604 when k1 is true, or 202 otherwise, with k0 as
		/// the message.
		/// </summary>
		protected internal void ValidateNonEmpty(String k, String k0, bool k1) {
			if (k == null || Defaults.o(k) == 0) {
				throw new MailException((k1 ? 604 : 202), k0);
			}
		}
		
		/// <summary>
		/// Forwards the event, then passes the -2 end marker to UpdateProgress.
		/// </summary>
		public override void FireEndTransfer(int k) {
			if (events != null) { events.FireEndTransfer(k); }
			UpdateProgress(k, -2L);
		}
		
		public override void FireError(int k, String k0) {
			if (events != null) { events.FireError(k, k0); }
		}
		
		/// <summary>
		/// The base version does nothing. SendFileAsync cancels the upload when an override sets
		/// k1[0] to true.
		/// </summary>
		virtual public void FireFragmentComplete(int k, int k0, bool[] k1) {
		}
		
		public override void FireHeader(String k, String k0) {
			if (events != null) { events.FireHeader(k, k0); }
		}
		
		public override void FireLog(int k, String k0, String k1) {
			if (events != null) { events.FireLog(k, k0, k1); }
		}
		
		public void FireProgress(int k, long k0, long k1, int k3) {
			if (events != null) { events.FireProgress(k, k0, k1, k3); }
		}
		
		/// <summary>
		/// Forwards the event, then passes -1 to UpdateProgress, which opens states 1 and 3 without
		/// recording any bytes.
		/// </summary>
		public override void FireStartTransfer(int k) {
			if (events != null) { events.FireStartTransfer(k); }
			UpdateProgress(k, -1L);
		}
		
		/// <summary>
		/// k0 is the byte count for the progress state machine. For fragments, the count is
		/// measured from the start of the current fragment.
		/// </summary>
		public override void FireTransfer(int k, long k0, int k1, byte[] kG) {
			if (allowTransferEventOnly) { GetAllowedHosts(); }
			if (events != null) { events.FireTransfer(k, k0, k1, kG); }
			UpdateProgress(k, k0);
		}

	}
}

#pragma warning restore 1591
