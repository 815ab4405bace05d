/*
 * Runs HTTP transfers on top of Gya for a component that uploads and downloads files, streams or
 * in-memory data, and can encrypt or hash that data. Uploads go through K(long, Gzw, String),
 * which reads fragments of at most qih bytes and hands each to the virtual Oy. Downloads call
 * M(...) to pick where the body goes: the caller's stream, the local file, or a temp file that
 * v(Gzw, bool) later decrypts with N. The base transfer calls FireStartTransfer, FireTransfer and
 * FireEndTransfer, and these drive the progress state machine in UpdateProgress. They also forward
 * each event to the owning GzL. H(int, bool) sends a request and passes the response body to the
 * abstract AB or AV hooks.
 */
using System;
using System.IO;
using cs220U;
using cs220U.cs220U;
using System.Security.Cryptography;

#pragma warning disable  0168, 0219

namespace cs220U {
/// <summary>
/// Subclasses supply ce, which receives text that E and l have encoded. They also supply AB, which
/// gets an error response body, and AV, which gets a successful body to parse.
/// </summary>
internal abstract class Gzs : Gya {
	/// <summary>
	/// Read and set through the AccumulatePages setting; Reset makes it true.
	/// </summary>
	protected internal bool T;
	/// <summary>
	/// When true, FireTransfer calls JP() before it forwards the event.
	/// </summary>
	private bool allowTransferEventOnly;
	/// <summary>
	/// TransferredDataLimit; Pt(true) passes it to wt, and Pt(false) sets the limit back to 0.
	/// </summary>
	protected internal long qie;
	/// <summary>
	/// Index of the encryption algorithm, 0 to 12. PW maps it to a cipher, and 6, 11 and 12 are
	/// handled as stream ciphers.
	/// </summary>
	protected internal int qif;
	/// <summary>
	/// Password KDF: 0 uses GjL, and 1 uses 1000 rounds of HMACSHA256 (see I).
	/// </summary>
	protected internal int qig;
	/// <summary>
	/// Fragment size in bytes for uploads; the default is 10485760.
	/// </summary>
	protected internal int qih;
	/// <summary>
	/// Overwrite flag, checked by wK before a download into an existing local file.
	/// </summary>
	protected internal bool O;
	/// <summary>
	/// ProgressAbsolute: when true, progress counts the bytes before StartByte (qim) as already
	/// done.
	/// </summary>
	protected internal bool B;
	/// <summary>
	/// ProgressStep: the least change in percent, 0 to 99, that fires a new progress event.
	/// </summary>
	protected internal int qij;
	/// <summary>
	/// StartByte for resumed transfers. The setter clamps it to 0 or more, and K sets it back to 0
	/// after a fragmented upload.
	/// </summary>
	protected internal long qim;
	/// <summary>
	/// UsePlatformHash: chooses the hash provider mode in E(String, ...) when GFe.paa is false.
	/// </summary>
	protected internal bool V;
	protected internal bool g;
	/// <summary>
	/// When true, wQ wraps the raw request and response text in BEGIN and END marker lines.
	/// </summary>
	protected internal bool qis;
	private int fragmentCount;
	private int fragmentIndex;
	/// <summary>
	/// Set by Xz. AI reads it once, clears it and throws.
	/// </summary>
	private bool interrupted;
	/// <summary>
	/// When true, a non-empty Range (qik) alone does not count as a resume in wK, PK and M.
	/// </summary>
	protected internal bool qiu;
	/// <summary>
	/// 0 means idle, 1 means upload armed (PZ), 2 upload running, 3 download armed (PH) and 4
	/// download running. States 1 and 2 react only to direction 0, and states 3 and 4 only to
	/// direction 1.
	/// </summary>
	private int progressState;
	private long progressBase;
	private int lastPercent;
	private long progressCurrent;
	/// <summary>
	/// Nesting count, so only the outermost PZ arms upload progress and only the matching wu resets
	/// it.
	/// </summary>
	private int progressDepth;
	private long progressTotal;
	/// <summary>
	/// Name of the algorithm held in hashAlgorithm; E(String, ...) reuses the cached instance only
	/// while this matches.
	/// </summary>
	private String hashName;

	protected internal abstract void ce(String name, int kind, byte[] data, int length, bool flag);
	protected internal abstract void AB(GFk response);
	protected internal abstract void AV(GFk response);

	/// <summary>
	/// DownloadTempFile: the file that receives the encrypted body before it is decrypted.
	/// </summary>
	protected internal GFk qid = new GFk();
	/// <summary>
	/// IV text, used as an explicit IV only when the key (X) is also set.
	/// </summary>
	protected internal GFk d = new GFk();
	protected internal GFk X = new GFk();
	protected internal GFk U = new GFk();
	protected internal GFp qii = new GFp();
	/// <summary>
	/// Range value in the form "start-end"; PG, wK, PK and M read it.
	/// </summary>
	protected internal GFk qik = new GFk();
	/// <summary>
	/// The raw request and response logs (w and qil), appended by wQ and cleared by wv.
	/// </summary>
	protected internal GFk w = new GFk();
	protected internal GFk qil = new GFk();
	protected internal GFk qin = new GFk();
	/// <summary>
	/// Set only when the parent passed to the constructor is a GzL; otherwise the Fire* events are
	/// not forwarded.
	/// </summary>
	private GzL owner = null;
	/// <summary>
	/// Download target stream (qip) and upload source stream (P). Setting either one clears the
	/// local file qii.
	/// </summary>
	protected internal aed qip = null;
	protected internal aed P = null;
	/// <summary>
	/// Parameter lists. qiq always appends (so duplicate names are kept), and qir replaces the
	/// value of an entry with the same name.
	/// </summary>
	protected internal aet qiq = new aet();
	protected internal aet qir = new aet();
	protected internal GFk r = new GFk();
	/// <summary>
	/// Cached between calls to E(String, ...) and dropped by o() when the provider choice changes.
	/// </summary>
	private HashAlgorithm hashAlgorithm = null;

	public Gzs (Object parent, Object context) : base(parent, context) {
		// Any other parent type leaves owner null, so events stop here.
		if (parent is GzL) owner = (GzL)parent;
		Reset();
	}

	/// <summary>
	/// Puts every setting back to its default. It is run at construction and again from iO.
	/// </summary>
	private void Reset() {
		T = true;
		qis = false;
		qip = null;
		qie = 0;
		qif = 0;
		qig = 0;
		fragmentCount = 0;
		fragmentIndex = 0;
		qih = 10485760;
		interrupted = false;
		O = false;
		B = true;
		// progressDepth is set to 0 before wu() runs, so wu's decrement goes below zero and forces
		// a full progress reset.
		progressDepth = 0;
		qij = 1;
		qiu = false;
		qim = 0;
		P = null;
		// V starts false on a new object, so o(true) switches it on here and drops any cached
		// hash.
		o(true);
		g = false;
		wu();
		wv();
		Br(1048576);
		hashName = "";
		qid.E();
		d.E();
		X.E();
		U.E();
		qii.p();
		qiq.Clear();
		qir.Clear();
		qik.E();
		r.E();
		qin.E();
		Xd("AlwaysFireStartTransfer=True");
		allowTransferEventOnly = false;

		pae.Xz("utf-8");
		pae.iT ("utf-8");
	}

	public int K() {
		return qif;
	}

	/// <summary>
	/// The range 0 to 12 matches the cases that PW accepts.
	/// </summary>
	public void E(int algorithm) {
		if (algorithm < 0 || algorithm > 12) throw new GFF(202, "Invalid encryption algorithm.");
		qif = algorithm;
	}

	public String E() {
		return d.M();
	}

	public void t(String iv) {
		d.f(iv);
	}

	public String I() {
		return X.M();
	}

	public void W(String key) {
		X.f(key);
	}

	public String u() {
		return U.M();
	}

	public void b(String password) {
		U.f(password);
	}

    public int Q() {
		return qig;
	}

	/// <summary>
	/// Only 0 (GjL) and 1 (HMACSHA256 with 1000 rounds) are derived in I.
	/// </summary>
	public void Q(int kdf) {	
		if (kdf < 0 || kdf > 1) throw new GFF(202, "Invalid KDF algorithm.");
		qig = kdf;
	}

	public virtual int AJ() {
		return qih;
	}

	/// <summary>
	/// Values of zero or less are rejected with error 202.
	/// </summary>
	public virtual void Ac(int size) {
		if (size < 1 || size > Int32.MaxValue) throw new GFF(202, "Valid values for FragmentSize are 1 to 2147483647, inclusive.");
		qih = size;
	}

	public String v() {
		return f();
	}

#pragma warning disable 618
	/// <summary>
	/// A non-empty local file replaces both streams, because the file, qip and P are alternative
	/// sources and targets.
	/// </summary>
	public void j(String file) {
		qii.r(file);
		if (qii.b() != 0) {
			H((aed)null);
			Z((aed)null);
		}
	}
#pragma warning restore 618

	public String f() {
		return qii.S();
	}

	public GFp H() {
		return qii;
	}

	/// <summary>
	/// Same as j(String), but copies a GFp; a non-empty result clears both streams.
	/// </summary>
	public void u(GFp file) {
		qii.Q(file);
		if (qii.b() != 0) {
			H((aed)null);
			Z((aed)null);
		}
	}

	protected internal virtual void AO(GFp file) {
		return;
	}

	public bool AM() {
		return O;
	}

	public void Y(bool overwrite) {
		O = overwrite;
	}	

	public int AK() {
		return qij;
	}

	public void G(int step) {
		if (step < 0 || step > 99) throw new GFF(202, "Valid values for ProgressStep are 0 to 99, inclusive.");
		qij = step;
	}

	public long AE() {
		return qim;
	}

	/// <summary>
	/// Negative values are stored as 0, so the resume checks (qim &gt; 0) are skipped.
	/// </summary>
	public void K(long startByte) {
		qim = startByte < 0 ? 0 : startByte;
	}

	public bool An() {
		return g;
	}

	public void N(bool value) {
		g = value;
	}

	/// <summary>
	/// Only a real change drops the cached hash, so the next hash call builds a new one with the
	/// new provider mode.
	/// </summary>
	public void o(bool usePlatform) {
		if (usePlatform != this.V) {
            		hashAlgorithm = null;
			this.V = usePlatform;
		}
	}

	/// <summary>
	/// The transfer limit is cleared with wt(0) before Reset brings back every default.
	/// </summary>
	override public void iO() {
		base.iO();
		wt(0);
		Reset();
	}

	/// <summary>
	/// Each branch returns the current value when setting.S() is true and stores the new value
	/// otherwise. A store returns "", and names that are not matched go to base.Xd.
	/// </summary>
	protected internal override String Xd(GFB setting) {
		if (setting.E("AccumulatePages")) {
			if (setting.S()) return T ? "True" : "False";
			T = setting.b();
		}else if (setting.E("AllowTransferEventOnly")) {
                        if (setting.S()) return allowTransferEventOnly ? "True" : "False";
                        allowTransferEventOnly = setting.b();
                }else if (setting.E("EncryptionIV")) {
			if (setting.S()) return E();
			t(setting.N());
		}else if (setting.E("EncryptionKey")) {
			if (setting.S()) return I();
			W(setting.N());
		}else if (setting.E("EncryptionPasswordKDF")) {
                        if (setting.S()) return Q().ToString()??"";
                        Q(setting.l());
                }else if (setting.E("DownloadTempFile")) {
			if (setting.S()) return qid.M();
			qid.f(setting.N());
                }else if (setting.E("FragmentSize")) {
                        if (setting.S()) return AJ().ToString()??"";
                        Ac(setting.l());
                }else if (setting.E("Interrupt")) {
			// Reading "Interrupt" calls base.Xz directly, so the interrupted flag that AI checks
			// is not set on this path.
			if (setting.S()) base.Xz();
                }else if (setting.E("ProgressAbsolute")) {
                        if (setting.S()) return B ? "True" : "False";
                        B = setting.b();
                }else if (setting.E("ProgressStep")) {
                        if (setting.S()) return AK().ToString()??"";
                        G(setting.l());
                }else if (setting.E("RawRequest") || setting.E("FullRequest"))	{
			if (! ss()) throw new GFF(602, "You must set TransferredRequest to On first.");
			if (setting.S()) return w.M();
		}else if (setting.E("RawResponse") || setting.E("FullResponse")) {
			if (! ss()) throw new GFF(602, "You must set TransferredRequest to On first.");
			if (setting.S()) return qil.M();
		}else if (setting.E("TempPath")) {
			if (setting.S()) return qin.M();
			qin.f(setting.N());
		} else if (setting.E("TransferredDataLimit")) {
			if (setting.S()) return qie+"";
			qie = setting.W();
		}else if (setting.E("UsePlatformHash")) {
			if (setting.S()) return V ? "True" : "False";
			o(setting.b());
		}else {
                        return base.Xd(setting);
                }
		return "";
	}

	/// <summary>
	/// The flag is set before the base interrupt, so a later AI() throws error 301 even if the base
	/// call returns normally.
	/// </summary>
	public override void Xz() {
		interrupted = true;
		base.Xz();
	}

	public void H(aed stream) {
		qip = stream;
		if (qip != null) qii.p();
	}

	public void Z(aed stream) {
		P = stream;
		if (P != null) qii.p();
	}

	/// <summary>
	/// Throws the interrupt only once: the flag is cleared first, so the next call passes.
	/// </summary>
	protected internal void AI() {
		if (interrupted) {
			interrupted = false;
			throw new GFF(301, "Interrupted.");
		}
	}

	/// <summary>
	/// Maps an HTTP method name to an action code: GET gives 1, POST 2, HEAD 3, PUT 5, DELETE 6,
	/// PATCH 7 and MOVE 8. Any other name returns fallback. K(int, GFk) maps the codes back.
	/// </summary>
	protected internal int M(String method, int fallback) {
		if (W("GET", method) == 0) return 1;
		else if (W("POST", method) == 0) return 2;
		else if (W("HEAD", method) == 0) return 3;
		else if (W("PUT", method) == 0) return 5;
		else if (W("DELETE", method) == 0) return 6;
		else if (W("PATCH", method) == 0) return 7;
		else if (W("MOVE", method) == 0) return 8;
		else return fallback;
	}

	/// <summary>
	/// Inverse of M(String, int). Code 4 and any other code not listed throw error 202.
	/// </summary>
	protected internal void K(int action, GFk method) {
		switch(action) {
		case 1:
			method.f("GET");
			break;
		case 2:
			method.f("POST");
			break;
		case 3:
			method.f("HEAD");
			break;
		case 5:
			method.f("PUT");
			break;
		case 6:
			method.f("DELETE");
			break;
		case 7:
			method.f("PATCH");
			break;
		case 8:
			method.f("MOVE");
			break;
		default:
			throw new GFF(202, "Invalid HTTP action.");
		}
	}

	 protected internal bool Au() {
                return progressState != 0;
        }

	/// <summary>
	/// Negative positions are ignored, so passing the -1 that AQ returns without an upload stream
	/// does nothing.
	/// </summary>
	protected internal void PE(long position) {
		if (P == null || position < 0) return;
		try {
			P.p.Seek(position, System.IO.SeekOrigin.Begin);
		}catch (System.IO.IOException e) {
			throw new GFF(612, GFF.j(e));
		}
	}

	/// <summary>
	/// Returns -1 when there is no upload stream. Otherwise the stream must be seekable, so its
	/// position can be restored after hashing.
	/// </summary>
	protected internal long AQ() {
		if (P == null) {
			return-1;
		}else {
			if (! P.im()) throw new GFF(612, "Upload stream must support seeking.");
			return P.p.Position;
		}
	}

	protected internal void Pt(bool limit) {
		wt(limit ? qie : 0);
	}

	/// <summary>
	/// Hashes the first source present, in this order: data, the file path, the upload stream, the
	/// local file, and then defaultData. The result is written to result as hex text or as raw
	/// bytes. An instance is reused and re-initialized while the algorithm name stays the same.
	/// </summary>
	protected internal void E(String algorithm, String file, Gzw data, Gzw defaultData, bool closeStream, bool hex, GFk result) {

		try {

			if (this.hashAlgorithm == null || ! algorithm.Equals(hashName)) {
				// Provider mode 2 when GFe.paa is set, 3 when UsePlatformHash (V) is on, and 1
				// otherwise.
				if (GFe.paa) {
					hashAlgorithm = Gej.r(algorithm, 2);
				}
				
				else if (this.V) {
					hashAlgorithm = Gej.r(algorithm, 3);
				} else {
					hashAlgorithm = Gej.r(algorithm, 1);
				}
				
				hashName = algorithm;
			} else {
				hashAlgorithm.Initialize();
			}
		}catch (CryptographicException cryptoError) {
			throw new GFF(2801, cryptoError.Message);
		}

		byte[] hash;
		aed fileStream = null;
		try {
		
		if (data != null) {
			hash = hashAlgorithm.ComputeHash(data.Y(), 0, data.o());

		}else if (file.Length > 0) {
			fileStream = new aex(file);
			hash = hashAlgorithm.ComputeHash((Stream)fileStream);

		}else if (P != null) {
                        // The stream is hashed from its current position and then seeked back, so
                        // a later upload still sends the same bytes. It is closed only if
                        // closeStream is true.
                        long position = AQ();
                        hash = hashAlgorithm.ComputeHash((Stream)P);
                        PE(position);
                        if (closeStream) {
                                P.@is(); 
                                P = null;
                        }

		}else if (qii.b() > 0) {
			fileStream = new aex(f());
			hash = hashAlgorithm.ComputeHash((Stream)fileStream);

		}else {
			hash = hashAlgorithm.ComputeHash(defaultData.Y(), 0, defaultData.o());
		}

		} catch (System.Exception error) {
			throw new GFF((System.Exception)error);
		} finally { 
			// Files opened here are always closed, and any error from the close is ignored so the
			// first exception is the one that surfaces.
			if (fileStream != null) {
				try {
					fileStream.@is ();
				} catch (System.Exception) {
				}
			}
		}

		if (hex) {
			result.f(GFh.CO(GFh.N(hash, false)));
		}else {
			result.E();
			result.wo (hash);
			result.f();
		}
	}

	/// <summary>
	/// True when any of the password, the IV or the key is non-empty; this is the test for whether
	/// encryption is active.
	/// </summary>
	protected internal bool Av() {
		return ! (U.I() <= 0 && d.I() <= 0) || X.I() > 0;
	}

	/// <summary>
	/// Creates the cipher for an algorithm index. RC2, RC4, 3DES and Blowfish get their key size in
	/// bits set here; the other ciphers keep what Gej.H gives them.
	/// </summary>
	protected internal SymmetricAlgorithm PW (int algorithm) {
		try {
			switch(algorithm) {
			case 0:
				return Gej.H("aes");
			case 3:
				return Gej.H("des");
			case 4:
				return Gej.H("idea");
			case 5:
				SymmetricAlgorithm rc2 = Gej.H("rc2");
				Gej.K(rc2, 128);
				return rc2;
			case 6:
                                SymmetricAlgorithm rc4 = Gej.H("rc4");
                                Gej.K(rc4, 2048);
                                return rc4;
			case 11:
				return Gej.H("chacha20");
			case 8:
				SymmetricAlgorithm tde = Gej.H("3des");
				Gej.K(tde, 192);
				return tde;
			case 1:
				SymmetricAlgorithm bf = Gej.H("blowfish");
				Gej.K(bf, 448);
				return bf;
			case 9:
				return Gej.H("twofish");
			case 2:
				return Gej.H("cast5");
			case 7:
				return Gej.H("xxtea");
			case 10:
				return Gej.H("Rijndael");
			case 12:
				return Gej.H("salsa20");
			default:
				throw new GFF(601, "Unsupported algorithm");
			}
		}catch (CryptographicException e) {
			throw new GFF(601, e.Message);
		}
	}

	/// <summary>
	/// IV length in bytes. ChaCha20 (11) gives 12 and Salsa20 (12) gives 24; any other cipher uses
	/// its block size, so a 128-bit block gives 16.
	/// </summary>
	internal int E(int algorithm, int blockBits) {
		if (algorithm == 11) { 
			return 12;
		} else if (algorithm == 12) {
			return 24;
		} else return blockBits / 8;
	}

	/// <summary>
	/// With encrypt true, reads from input, data or the local file and writes encrypted bytes to
	/// path. With encrypt false, reads path and writes plain bytes to the local file, or to memory
	/// that is copied into data. It needs either data or a local file.
	/// </summary>
	protected internal void N(String path, bool encrypt, Gzw data, aed input) {
		if (data == null && E(f()) == 0) throw new GFF(508, "Must provide either a file or data to encrypt/decrypt.");
		SymmetricAlgorithm cipher = PW(qif);
		Gej.W(cipher, CipherMode.CBC);
		Gej.x(cipher, PaddingMode.PKCS7);
		aed source, target;
		// A caller's input stream is closed only when PX() is true; streams opened here are always
		// closed.
		bool closeSource = true, closeTarget = true;
		bool streamCipher = qif == 6 || qif == 11 || qif == 12;
		GFk key, iv;
		byte[] buffer;
		int read;
		Gzw output, pending;
		ICryptoTransform transform;
		byte[] block;
		int state;
		if (encrypt) {
			try {
				target = new aeq(path);
			}catch (FileNotFoundException targetError) {
				throw new GFF(306, "An I/O exception has occurred: " + GFF.j(targetError));
			}
			if (input != null) {
				closeSource = PX();
				source = input;
			}else if (data != null && data.o() > 0) {
				source = new aew(data.l());
			}else {
				try {
		    			source = new aex(f());
				}catch (FileNotFoundException sourceError) {
					throw new GFF(305, "An I/O exception has occurred: " + GFF.j(sourceError));
				}
			}
		}else {
			try {
				source = new aex(path);
			}catch (FileNotFoundException sourceError) {
				throw new GFF(305, "An I/O exception has occurred: " + GFF.j(sourceError));
			}
			if (E(f()) > 0) {
				try {
					target = new aeq(f());
				}catch (FileNotFoundException targetError) {
					throw new GFF(306, "An I/O exception has occurred: " + GFF.j(targetError));
				}
			}else {
				target = new aeM();
			}
		}

		key = new GFk();
		iv = new GFk();
		// The key and IV come from I: the explicit values when both are set, otherwise values
		// derived from the password.
		I(key, iv);
		try {
			Gej.l(cipher, iv.K());
			Gej.H(cipher, key.K());
		}catch (CryptographicException) {
			throw new GFF(2801, "Error when generating Key and IV.");
		}

		buffer = new byte[262144];
		read = 0;
		output = new Gzw();
		pending = new Gzw();
		state = 0;
		try {
			if (encrypt) {
				transform = cipher.CreateEncryptor();
			}else {
				transform = cipher.CreateDecryptor();
			}
		}catch (CryptographicException transformError) {
			throw new GFF((Exception)transformError);
		}

		try {
			while(true) {
				read = source.iP(buffer);
				if (read > 0) {
					output.v();
					int length = 0, written = 0;
					int blockSize = (int)Gej.E(cipher) / 8;
					state = encrypt ? 2 : 3;

					pending.M(buffer, read);
					if (streamCipher) {
						length = pending.o();
					}else {
						// Block ciphers keep at least one block back for TransformFinalBlock, so
						// PKCS7 padding is added or removed only at the end. With 16-byte blocks
						// and 40 bytes pending, (40/16 - 1)*16 = 16 bytes are transformed and 24
						// are kept.
						length = (pending.o()/ blockSize - 1) * blockSize;
					}
					if (length > 0) {
						try {
							block = new byte[length];
							written = transform.TransformBlock(pending.l(), 0, length, block, 0);
							output.M(block, written);
						}catch (Exception blockError) {
							throw new GFF(GFF.j(blockError));
						}
						// Drops the bytes just transformed from pending and keeps the remainder
						// for the next read.
						pending.t(length);
					}
					target.ii(output.l());
				}else {
					break;
				}
			}
			// state is still 0 only when nothing was read, so decrypting empty input throws,
			// except with algorithm 6.
			if (read <= 0 && !encrypt && state != 3 && qif != 6) {
				throw new GFF("Input cannot be empty.");
			}
			byte[] finalBlock;
			try {
				finalBlock = transform.TransformFinalBlock(pending.l(), 0, pending.o());
			}catch (Exception finalError) {
				int code = GFF.M(finalError);
				throw new GFF(code, GFF.j(finalError));
			}
			target.ii(finalBlock);
		}catch (System.IO.IOException ioError) {
			throw new GFF(305, "An I/O exception has occurred: " + GFF.j(ioError));
		}finally {
			try {
				if (closeSource && source != null) {
					source.@is();
					source = null;
				}
				if (closeTarget && target != null) {
					// The in-memory target is copied into data before it is closed, and only when
					// decrypting with no local file.
					if (target is aeM && ! encrypt && E(f()) == 0) {
						data.N(((aeM)target).M());
					}
					target.@is();
					target = null;
				}
			}catch (System.IO.IOException) {
				throw new GFF(304, "Error writing data.");
			}
		}
	}

	/// <summary>
	/// Finalizes a Gzq decrypting wrapper with iA(), unless PX() is true. Failures become error
	/// 2801.
	/// </summary>
	void CloseDecryptStream(aed stream) {
		if (stream != null && stream is Gzq && ! PX()) {
			try {
				stream.iA();
			}catch (Exception e) {
				throw new GFF(e, 2801, "Error during decryption.");
			}
		}
	}

	protected internal System.Security.Cryptography.ICryptoTransform Af() {
		GFk key = new GFk(), iv = new GFk();
		I(key, iv);

		if (GFe.paa && qif != 0 && qif != 8) {
			throw new GFF("FIPS does not support this algorithm.");
		}

		try {
			SymmetricAlgorithm cipher = PW(qif);
			Gej.W(cipher, CipherMode.CBC);
			Gej.x(cipher, PaddingMode.PKCS7);
			return cipher.CreateDecryptor(key.K(), iv.K());
		}catch (Exception e) {
			throw new GFF(e.Message);
		}
	}

	/// <summary>
	/// The explicit key and IV are used only when both are non-empty; if only one is set, the
	/// password path is taken. Every failure in the derivation becomes error 2801.
	/// </summary>
	protected internal void I(GFk key, GFk iv) {
		if (X.I() > 0 && d.I() > 0) {
			u(X.K(), key);
			u(d.K(), iv);
		}else {
			if (GFe.paa && qig == 0) {
				throw new GFF(601, "The specified EncryptionPasswordKDF is not FIPS compliant.");
			}
			try {
				SymmetricAlgorithm cipher = PW(qif);
				int keyLength = (int)Gej.K(cipher) / 8;
				int ivLength = E(qif, (int)Gej.E(cipher));
				byte[] keyBytes = new byte[keyLength];
				byte[] ivBytes = new byte[ivLength];
				if (qig == 0) {
					GjL kdf = new GjL();
					kdf.t(U.M());
					kdf.M(10, keyBytes, ivBytes, false);
				}else if (qig == 1) {
					// The salt is the SHA-256 of the password. One output of keyLength + ivLength
					// bytes is split in two. For example, with a 32-byte key and a 16-byte IV, 48
					// bytes are derived: the first 32 form the key and the last 16 form the IV.
					byte[] salt = Gej.p("sha256", U.K());
					byte[] derived = Gej.v(1000, "HMACSHA256", U.K(), salt, keyLength + ivLength);
					Array.Copy(derived, 0, keyBytes, 0, keyBytes.Length);
					Array.Copy(derived, keyBytes.Length, ivBytes, 0, ivBytes.Length);
				}
				key.E(keyBytes);
				iv.E(ivBytes);
			}catch (Exception) {
				throw new GFF(2801, "Error when generating Key and IV.");
			}
		}
	}

	/// <summary>
	/// Decodes key or IV text with GCj in mode 8. If decoding fails, result gets GFe.X instead of
	/// an exception.
	/// </summary>
	protected internal void u(byte[] data, GFk result) {
		GCj decoder = new GCj(null, pai);
		decoder.E(false);
		decoder.W(data);
		decoder.b(8);
		try {
			decoder.Y();
		}catch (GFF) {
			result.E(GFe.X);
			return;
		}
		result.E(decoder.v());
	}

	/// <summary>
	/// qac[1].k is the value UpdateProgress also uses as the download total. When it is zero,
	/// apL.l() is still applied to the local file.
	/// </summary>
	protected internal void AH() {
		if (qac[1].k == 0) {
			try {
				new apL(f()).l();
			}catch (IOException e) {
				throw new GFF(611, GFF.j(e));
			}
		}
	}

	/// <summary>
	/// Empty or null paths are skipped, and any exception from apL.N() is swallowed.
	/// </summary>
	protected internal void PQ(String path) {
		if (path == null || path.Length == 0) return;
		try {
			new apL(path).N();
		}catch (Exception) {
		}
	}

	/// <summary>
	/// Builds a temp file name under TempPath (qin) through apL.AA.
	/// </summary>
	protected internal void Pj(GFk result) {
		apL tempFile = apL.AA(qin.M());
		String name = tempFile.M();
		result.f(name);
	}

	protected internal long Pu(String path) {
		if (E(path) > 0) {
			return new apL(path).f();
		}else 
			return 0;
	}


	/// <summary>
	/// Bytes left to upload. Priority is the upload stream (length minus position), then the local
	/// file size, then the data length, otherwise 0.
	/// </summary>
	protected internal long PY(Gzw data) {
		if (P != null) {
			return P.p.Length - P.p.Position;
		} else if (qii.b() != 0) {
			return new apL(f()).f();
		} else if (data.o() != 0)
			return data.o();
		else return 0;
	}

	protected internal void wM() {
		if (qii.b() > 0) {
			if (! new apL(f()).a()) throw new GFF(611, "Cannot open file \"" + f() + "\" for reading.");
		}
	}

	/// <summary>
	/// Throws error 608 when Overwrite is off, the file exists and no resume is requested. No
	/// resume means StartByte is 0 and there is either no counted Range or a Range that starts with
	/// "0-".
	/// </summary>
	protected internal void wK() {
		if (qii.b() > 0) {
			bool exists = new apL(f()).a();
			if (! O & exists && (qim == 0 && (! (! qiu && qik.I() != 0) || qik.wL ("0-"))))
				throw new GFF(608, "LocalFile exists and Overwrite is set to False.");
		}
	}

	/// <summary>
	/// Builds the Range header value. With qim 0 and Range "100-200" it gives "bytes=100-200". With
	/// qim 50 and the same Range it gives "bytes=150-200". With qim 50 and no Range it gives
	/// "bytes=50-".
	/// </summary>
	protected internal void PG(GFk range) {
		range.E();
		if (qim <= 0 && qik.I() > 0) {
			range.f ("bytes=");
			range.M (qik.M());
		}else if (qim > 0) {
			long start = qim, end = -1;
			if (qik.I() > 0) {
				int dash = qik.wY ('-');
				// A Range with no start, such as "-500", cannot be offset by StartByte and is
				// rejected.
				if (! (dash > 0)) throw new GFF(202, "The Range property's value is not formatted correctly.");
				range.wI(qik);
				range.E(0, dash);
				start += range.AX();
				if (qik.I() > dash + 1) {
					range.f(qik.wE(dash + 1));
					end = range.AX();
					// The shifted start must stay before the end. For example, qim 150 with Range
					// "100-200" gives start 250 and fails.
					if (! (start < end)) throw new GFF(202, "The StartByte property must be less than the size of the byte range specified by the Range property.");
				}
			}
			range.f("bytes=");
			range.t(start);
			range.N('-');
			if (end > -1){
				range.t(end);
			}
		}
	}

	/// <summary>
	/// Resume check matching M and wK. For an encrypted download, p(true) applies to the temp file,
	/// and resuming into a stream is refused.
	/// </summary>
	protected internal void PK(bool decrypt) {
		if (qim > 0 || ! qiu && qik.I() > 0 && ! qik.wL ("0-")) {
			if (! decrypt || ! Av()) {
				if (qii.b() > 0) {
					p(true);
				}
			}else {
				if (qip != null)
					throw new GFF(609, "Resuming a download of an encrypted file to a stream is not supported.");
				if (qid.I() > 0) {
					p(true);
				}
			}
		}
	}

	protected internal void PN(bool decrypt) {
		Q(decrypt, -1);
	}

	protected internal void Q(bool decrypt, long total) {
		M(decrypt, total, true);
	}

	/// <summary>
	/// Prepares a download. It checks Overwrite, applies the data limit and then chooses the
	/// target. An encrypted body goes to a Gzq decrypt wrapper around qip, or to the temp file (a
	/// new one if it is unset and this is not a resume). A plain body goes to qip or the local
	/// file. Progress is then armed with total.
	/// </summary>
	protected internal void M(bool decrypt, long total, bool startProgress) {
		if (qip == null && qii.b() > 0) {
			wK();
		}
		Pt(true);
		if (decrypt && Av()) {
			if (qip != null) t(new Gzq(qip, Af()));
			else {
				if (qid.I() == 0) {
					if (qim > 0 || ! qiu && qik.I() > 0 && ! qik.wL ("0-"))
						throw new GFF(610, "DownloadTempFile must be specified when resuming download of an encrypted file.");
					Pj(qid);
				}
				base.G(qid.M());
			}
		}else {
			if (qip != null) {
				t(qip);
			} else if (qii.b() > 0) {
				base.G(v());
			}
		}
		if (startProgress) PH(total);
	}

	/// <summary>
	/// Ends a transfer: it releases progress, calls p(false), removes the data limit and runs Aq.
	/// </summary>
	protected internal void wE() {
		wu();
		p(false);
		Pt(false);
		Aq();
	}

	/// <summary>
	/// Finishes a download. The body is stored in data, or AH runs for the local file, unless it
	/// went to a stream or the temp file. The temp file is then decrypted, and the finally block
	/// always runs PQ on it and clears qid, even if decryption fails.
	/// </summary>
	protected internal void v(Gzw data, bool decrypt) {
		if ((! decrypt || qid.I() == 0) && qip == null) {
			if (qii.b() == 0) {
				sc(data);
			}else {
				AH();
			}
		}
		if (decrypt && qid.I() > 0) {
			try {
				N(qid.M(), false, data, null);
			}finally {
				PQ(qid.M());
				qid.E();
			}
		}
	}

	/// <summary>
	/// Chooses the upload body: the path, then the upload stream, then the local file. It returns
	/// true when none is set, so the caller uses its in-memory data.
	/// </summary>
	protected internal bool Po(String path) {
		if (E(path) > 0) N(path);
		else if (P != null) l(P);
		else if (qii.b() > 0) N(f());
		else return true;
		return false;
	}

	/// <summary>
	/// Fills fragment with min(qih, total - qim) bytes, read from qim on. For example, total 25
	/// MiB, qih 10 MiB and qim 20 MiB give 5 MiB. Short reads are repeated until the fragment is
	/// full.
	/// </summary>
	void ReadFragment(aed source, Gzw data, bool fromFile, long total, Gzw fragment) {
		int length = (int)(total - qim > qih ? qih : total - qim);
		if (P != null | fromFile) {
			fragment.a(length);
			int remaining = length;
			while(remaining > 0) {
				try {
					remaining -= source.cA(fragment.Y(), length - remaining, remaining);
				}catch (IOException e) {
					fragment.v();
					if (fromFile) throw new GFF(611, "Error when reading file: " + GFF.j(e));
					else throw new GFF(612, "Error when reading stream: " + GFF.j(e));
				}
			}
		}else {
			// Without a stream or file, the fragment is copied from data at offset qim.
			fragment.K(data.Q((int)qim), length);
		}
	}

	/// <summary>
	/// Uploads total bytes in fragments. K's loop advances only through qim, which this class never
	/// changes inside the loop; the default Oy returns without changing it. A zero total just fires
	/// progress at 0% and 100%, ignoring handler errors.
	/// </summary>
	protected internal void K(long total, Gzw data, String path) {
		if (total == 0) {
			try {
				FireProgress(0, 0, 0, 0);
			}catch (Exception) {
			}
			try {
				FireProgress(0, 0, 0, 100);
			}catch (Exception) {
			}
		}else {
			bool fromFile = false;
			aex file = null;
			if (E(path) > 0|| P == null && qii.b() > 0) {
				String fileName = E(path) > 0 ? path : f();
				try {
					file = new aex(fileName);
					if (qim > 0) file.ie(qim);
				}catch (Exception) {
					if (file != null) {
						try {
							file.@is();
						}catch (IOException) {}
					}
					throw new GFF(611, "Cannot open file \"" + fileName + "\" for reading.");
				}
				fromFile = true;
			}else if (P != null && qim > 0) {
				try {
					P.ie(qim);
				}catch (Exception) {
					throw new GFF(612, "Could not seek upload stream to StartByte.");
				}
			}

			// Ceiling division: 25 MiB in 10 MiB fragments gives 2 + 1 = 3.
			fragmentCount = (int)(total / qih) + (total % qih == 0 ? 0 : 1);
			// When resuming, counting starts from the fragment that holds qim; for example, qim 20
			// MiB gives index 2.
			fragmentIndex = (int)(qim / qih);
			if (qim < total) {
				PZ(total); 
				try {
					Gzw fragment = new Gzw();
					while(qim < total) {
						ReadFragment((! fromFile ? P : file), data, fromFile, total, fragment);
						Oy(fragment, total);
						fragmentIndex++;
						// A handler sets abort[0] to stop the upload with error 606.
						bool[] abort = new bool[1]; FireFragmentComplete(fragmentIndex, fragmentCount, abort);
						if (abort[0]) {
							throw new GFF(606, "Upload was aborted by user.");
						}
					}
				}catch (GFF) {
					if (fromFile) {
						try {
							file.@is();
						}catch (IOException) {
						}
					}
					throw;
				}finally {
					// The finally block balances the PZ above, so progress depth is released on
					// both success and failure.
					wu();
				}
			}
			// StartByte applies to a single upload only, so it is cleared once the upload
			// finishes.
			qim = 0;
			fragmentIndex = fragmentCount = 0;
			if (P != null && PX()) {
				try {
					P.@is();
				}catch (Exception e) {
					throw new GFF(612, "Error when closing stream: " + GFF.j(e));
				}
			}
			if (fromFile) {
				try {
					file.@is();
				}catch (IOException e) {
					throw new GFF(611, "Error when closing file: " + GFF.j(e));
				}
			}
		}
	}

	protected internal virtual void Oy(Gzw fragment, long total) {
        return;
    }

	 /// <summary>
	 /// Returns -1 when the total is unknown. A zero-byte transfer with a zero total counts as 100
	 /// once running. Otherwise it returns a truncated percentage, so 1 of 3 bytes gives 33.
	 /// </summary>
	 int ComputePercent() {
                long done = progressBase + progressCurrent;
                if (progressTotal == -1) return -1;
                else if (done == 0) {
                        if (progressTotal == 0 && (progressState == 2 || progressState == 4)) return 100;
                        else return 0;
                }else
                        if (done == progressTotal) return 100;
                        else return (int)((double)done / (double)progressTotal * 100);
        }

	/// <summary>
	/// Arms download progress. With B off and qim 100 of 1000, the base is 0 and the total is 900.
	/// With B on, the base is 100 and the total stays 1000. A negative total is resolved when the
	/// transfer starts (state 3).
	/// </summary>
	protected internal void PH(long total) {
                wu();
                progressBase = B ? qim : 0;
                progressCurrent = 0;
                if (! (total < 0)) {
                        progressTotal = total;
                        if (! B) progressTotal -= qim;
                }
                progressState = 3;
        }

	/// <summary>
	/// Only the outermost call resets and arms upload progress; nested calls just raise the depth.
	/// </summary>
	protected internal void PZ (long total) {
                if (progressDepth == 0) {
                        wu();
                        progressDepth++;
                        progressBase = B ? qim : 0;
                        progressCurrent = 0;
                        progressTotal = total;
                        if (! B) progressTotal -= qim;
                        progressState = 1;
                }else progressDepth++;
        }

	/// <summary>
	/// Fires on an unknown total, on completion, or on a rise of at least ProgressStep. lastPercent
	/// starts at -1, so the first 0% event fires when the step is 1 or less.
	/// </summary>
	private void ReportProgress(int direction) {
                int percent = ComputePercent();
                if (percent == -1 || percent == 100 || percent - lastPercent >= qij) {
                        lastPercent = percent;
                        FireProgress(direction, progressBase + progressCurrent, progressTotal, lastPercent);
                }
        }

	protected internal void wu() {
                ResetProgress(false);
        }

	/// <summary>
	/// Each call releases one nesting level. A full reset happens when force is set or the depth
	/// reaches zero, and it puts the totals back to -1.
	/// </summary>
	void ResetProgress(bool force) {
                progressDepth--;
                if (force || progressDepth <= 0) {
                	progressDepth = 0;
                	progressState = 0;
                	progressTotal = progressCurrent = progressBase = -1;
                	lastPercent = -1;
                }
        }


	/// <summary>
	/// bytes is -1 from FireStartTransfer, -2 from FireEndTransfer, or the running count that Ac()
	/// returns.
	/// </summary>
	private void UpdateProgress(int direction, long bytes) {
                if (! (progressState != 0 && (progressState > 2 || direction == 0) && (progressState < 3 || direction == 1))) return;
                switch(progressState) {
                case 1:
                        try {
                                ReportProgress(direction);
                        }finally {
                                progressState = 2;
                        }
                        break;
                case 2:
                        if (bytes == -1) return;
                        if (bytes == -2) {
                                if (progressBase + progressCurrent == progressTotal) bytes = 0;
                                else {
                                        // An upload request ended before the total was reached, so
                                        // its bytes are folded into the base and the next
                                        // request's count adds on.
                                        progressBase += progressCurrent;
                                        progressCurrent = 0;
                                        break;
                                }
                        }else if (progressBase + bytes > progressTotal) bytes = progressTotal - progressBase;
                        if (! (bytes < 0)) progressCurrent = bytes;
                        try {
                                ReportProgress(direction);
                        }finally {
                                if (progressBase + progressCurrent == progressTotal) ResetProgress(true);
                        }
                        break;
                case 3:
                        if (progressTotal < 0) {
                                // The total stays unknown (-1) when Ag() and AX() both return 2;
                                // otherwise it is taken from qac[1].k, plus qim in absolute mode.
                                if (Ag() == 2 && AX() == 2) {
                                	progressTotal = -1;
                                }else {
                                	progressTotal = qac[1].k;
                                	if (B) progressTotal += qim;
                                }
                        }
                        try {
                                ReportProgress(direction);
                        }finally {
                                progressState = 4;
                        }
                        break;
                case 4:
                        if (bytes == -2) {
                                if (progressBase + progressCurrent == progressTotal) bytes = 0;
                                else if (progressTotal == -1) {
                                        ResetProgress(true);
                                        break;
                                }
                        }
                        if (! (bytes < 0)) progressCurrent = bytes;
                        try {
                                ReportProgress(direction);
                        }finally {
                                if (progressBase + progressCurrent == progressTotal) ResetProgress(true);
                        }
                        break;
                }
        }

	protected internal void E(String name, int kind, String text) {
		l(name, kind, text, true);
	}

	/// <summary>
	/// Text is encoded with pae.ig and passed with length -1.
	/// </summary>
	protected internal void l(String name, int kind, String text, bool flag) {
		ce(name, kind, pae.ig(text), -1, flag);
	}

	/// <summary>
	/// The base stream is taken before it is detached, so CloseDecryptStream can still finalize a
	/// Gzq wrapper.
	/// </summary>
	protected internal virtual void Aq() {
		qiq.Clear();
		qir.Clear();
		G("");
		N("");
		aed stream = base.K();
		base.t(null);
		l((aed)null);
		CloseDecryptStream(stream);
	}

	/// <summary>
	/// Decodes the response body into result, skipping the three-byte prefix n when the body starts
	/// with it.
	/// </summary>
	protected internal void ss(GFk result) {
		byte[] body = Jg();
		if (GFd.cR(body, n)) result.f(pae.K(body, n.Length, body.Length - n.Length));
		else result.f(pae.iV(body));
	}

	protected internal virtual void Am() {
	}


	protected internal void sc(Gzw data) {
		data.N(Jg());
	}

	/// <summary>
	/// PATCH (7) and MOVE (8) are sent as action 5, with the method name set through wx; the name
	/// is always cleared afterwards. On failure, a non-empty body goes to AB unless the code is 301
	/// or 201. In those two cases, or with an empty body, the error is rethrown, after calling Am
	/// for HEAD (3).
	/// </summary>
	protected internal void H(int action, bool parse) {
		GFF error = null;
		GFk response;
		try {

			if (action == 7) {
				wx("PATCH") ;
				action = 5;
			} else if(action == 8){
				wx("MOVE");
				action = 5 ;
			}
				
			Uo(action);
		}catch(GFF e) {
			error = e;
		}finally {
			wx(""); 
		}
		response = new GFk();	
		if (error != null) {
			ss(response);	
			if (response.I() > 0 && error.C() != 301 && error.C() != 201) {
				AB(response);
			}else {
				if (action == 3) {
					Am();
				}
				throw error;
			}
		}
		// When an error body has already gone to AB and parse is true, AV also receives the body.
		if (parse) {
			ss(response);
			AV(response);
		}
	}

	void AppendRawRequest(GFk result) {
		if (! ss()) throw new GFF(602, "You must set TransferredRequest to ON first.");
		result.M((pyk != null ? GFh.Cg(pyk) : "") + GFh.Cg(pyl.S()));
	}

	void AppendRawResponse(GFk result) {
		if (! ss()) throw new GFF(602, "You must set TransferredRequest to ON first.");
		result.M(sz() + "\r\n" + JX() + "\r\n" + GFh.CO(Jg()));
	}

	/// <summary>
	/// Returns the value of the first header whose name matches through iB, or "" when none
	/// matches.
	/// </summary>
	protected internal String st(String name) {
		aet headers = JV();
		for (int index = 0; index < headers.Count; index++) {
			GCa header = (GCa)headers[index];
			if (header.iB(name)) return header.p();
		}
		return "";
	}

	/// <summary>
	/// Each call adds to w and qil until wv clears them. Failures are swallowed so that logging
	/// never breaks a transfer.
	/// </summary>
	protected internal void wQ() {
		if (! ss()) return;
		try {
			if (qis) w.M("*********BEGIN REQUEST*********\r\n");
			AppendRawRequest(w);
			if (qis) {
				w.M("\r\n*********END REQUEST*********\r\n");
				qil.M("*********BEGIN RESPONSE*********\r\n");
			}

			AppendRawResponse(qil);
			if (qis) qil.M("\r\n*********END RESPONSE*********\r\n");
		}catch (Exception ) {
		}
	}

	protected internal void wv() {
		w.E();
		qil.E();
	}

	protected internal void AX(String name, String value) {
		Y(qiq, name, value, true);
	}

	protected internal void AA(String name, int value) {
		Gzo param = new Gzo();
		param.E(name);
		param.W(value);
		AddParameter(qiq, param, true);
	}

	protected internal void Aw(String name, long value) {
		Gzo param = new Gzo();
		param.E(name);
		param.b(value);
		AddParameter(qiq, param, true);
	}

	protected internal void AM(String name, String value) {
		if (value != null && E(value) > 0) AX(name, value);
	}


	protected internal void AK(String name, int value) {
		Gzo param = new Gzo();
		param.E(name);
		param.W(value);
		AddParameter(qir, param, false);
	}

	protected internal void AB(String name, long value) {
		Gzo param = new Gzo();
		param.E(name);
		param.b(value);
		AddParameter(qir, param, false);
	}

	protected internal void As(String name, String value) {
		Y(qir, name, value, false);
	}

	protected internal void Y(aet list, String name, String value, bool append) {
		Gzo param = new Gzo();
		param.E(name);
		param.t(value);
		AddParameter(list, param, append);
	}

	/// <summary>
	/// Names that are null or empty are dropped. In replace mode, the first entry with the same
	/// name gets the new value; otherwise the parameter is added.
	/// </summary>
	void AddParameter(aet list, Gzo param, bool append) {
		if (E(param.b()) == 0) return;
		int index = append ? -1 : AI(list, param.b());
		if (index >= 0) ((Gzo)list[index]).t(param.p());
		else list.Add(param);
	}

	protected internal void u(bool condition, String name, int value) {
		if (condition) AK(name, value);
	}

	protected internal void Q(bool condition, String name, String value) {
		if (condition) As(name, value);
	}

	protected internal void AE(String name, String value) {
		Q(value != null && E(value) > 0, name, value);
	}

	protected internal bool An(aet list, String name) {
		return AI(list, name) >= 0;
	}
	/// <summary>
	/// Returns the first index whose name compares equal to name through S, or -1.
	/// </summary>
	protected internal int AI(aet list, String name) {
		for (int index = 0; index < list.Count; index++) {
			Gzo param = (Gzo)list[index];
			if (S(name, param.b()) == 0) {
				return index;
			}
		}
		return -1;
	}

	/// <summary>
	/// True only when every bit of flag is set: flags 6 with flag 2 gives true, and with flag 3
	/// gives false.
	/// </summary>
	protected internal bool Ag(int flags, int flag) {
		return (flags & flag) == flag;
	}

	protected internal void sW(GFk result) {
		result.f(GFh.Xd());
	}

	protected internal void v(GFN items, String separator, GFk result) {
		result.E();
		if (items.M() == 0) return;
		for (int index = 0; index < items.M(); index++) {
			if (index > 0) {
				result.M(separator);
			}
			result.M(items.E(index));
		}
	}

	protected internal void f(String text, String separator, GFN items) {
		h(text, separator, items, true, false, false);
	}

	/// <summary>
	/// Empty text returns at once and leaves items untouched; otherwise items is cleared first.
	/// Trimmed tokens that end up empty are skipped unless keepEmpty is true. Repeats are skipped
	/// unless allowDuplicates is true.
	/// </summary>
	protected internal void h(String text, String separator, GFN items, bool trim, bool keepEmpty, bool allowDuplicates) {
		if (E(text) == 0) return;
		Gzx tokenizer = new Gzx(text, separator, false);
		tokenizer.C(! keepEmpty);
		items.K();
		GFk item = new GFk();
		while(tokenizer.a()) {
			item.f(tokenizer.v());
			if (trim) {
				item.Q();
				if (! keepEmpty && item.I() == 0) {
					continue;
				}
			}
			if (allowDuplicates || items.j(item.M()) < 0) items.t(item.M());
		}
	}

	/// <summary>
	/// Normalizes a list by splitting, trimming and de-duplicating it, then joining it again. For
	/// example, "a, b,,a" with "," becomes "a,b".
	/// </summary>
	protected internal void H(String text, String separator, GFk result) {
		if (E(text) == 0) return;
		GFN items = new GFN();
		f(text, separator, items);
		v(items, separator, result);
	}


	/// <summary>
	/// With fromStart true, a leading slash is removed before the search. name is set only when
	/// text follows the slash, and parent keeps the part before it. With no slash and fromStart
	/// false, the whole path becomes name and parent is "".
	/// </summary>
	public static void v(String path, GFk parent, GFk name, bool fromStart) {
		parent.f(path);
		if (fromStart && parent.wL ("/")) {
			parent.o(1);
		}
		int slash = fromStart ? parent.wK("/") : parent.wb("/");
		if (slash > -1) {
			if (slash < parent.I()-1) {
				name.f(parent.wE(slash + 1));
			}
			parent.E(0, slash);
		}else if (! fromStart) {
			name.f(parent.M());
			parent.f("");
		}
	}

	protected internal void Au(String value, String message) {
		AX(value, message, false) ;
	}

	/// <summary>
	/// Missing values throw error 604 when required and 202 otherwise.
	/// </summary>
	protected internal void AX(String value, String message, bool required) {
		if (value == null || E(value) == 0) throw new GFF(required ? 604 : 202, message);
	}

	/// <summary>
	/// The event is forwarded first, then -2 tells UpdateProgress the request has ended.
	/// </summary>
	public override void FireEndTransfer(int direction) {
		if (owner != null) owner.FireEndTransfer(direction);
		UpdateProgress(direction, -2);
	}

	public override void FireError(int code, String description) {
		if (owner != null) owner.FireError(code, description);
	}

	public virtual void FireFragmentComplete(int fragment, int fragmentTotal, bool[] abort) {
	}

	public override void FireHeader(String field, String value) {
		if (owner != null) owner.FireHeader(field, value);
	}

	public override void FireLog(int level, String message, String logType) {
		if (owner != null) owner.FireLog(level, message, logType);
	}

	public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone) {
		if (owner != null) owner.FireProgress(direction, bytesTransferred, totalBytes, percentDone);
	}

	public override void FireStartTransfer(int direction) {
		if (owner != null) owner.FireStartTransfer(direction);
		UpdateProgress(direction, -1);
	}

	/// <summary>
	/// Ac() supplies the running byte count that becomes progressCurrent.
	/// </summary>
	public override void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
		if (allowTransferEventOnly) JP();
		if (owner != null) owner.FireTransfer(direction, bytesTransferred, percentDone, text);
		UpdateProgress(direction, Ac());
	}

	/// <summary>
	/// The prefix that ss(GFk) removes from the start of a response body.
	/// </summary>
	public static byte[] n = { 0xEF, 0xBB, 0xBF };

}
}
#pragma warning restore  0168, 0219
