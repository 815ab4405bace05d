/*
 * Provides the shared machinery for HTTP-based cloud transfer components built on XrO. It holds
 * transfer configuration: encryption key, IV and password, fragment size, the local file or
 * upload/download streams, the byte range and start offset, and progress options; Fh reads and
 * writes these by setting name. Subclasses use its helpers to upload in fragments (W), prepare and
 * finish downloads (b, c, bQ), hash payloads, encrypt or decrypt through temporary files, build
 * Range values and parameter lists, and send requests (U), with response text passed to the
 * abstract NP or NF. Progress is a small state machine: JQ or Jx arm it, FireStartTransfer,
 * FireTransfer and FireEndTransfer drive UpdateProgress, and bF resets it. Reset restores every
 * default and runs from both the constructor and to().
 */
using System;

namespace cs220J
{
    internal abstract class Xzq : XrO
    {
        /// <summary>
        /// AccumulatePages setting; only read and written through Fh here.
        /// </summary>
        protected internal bool qbj;

        /// <summary>
        /// When set, FireTransfer calls UK() before relaying each transfer event.
        /// </summary>
        private bool allowTransferEventOnly;

        /// <summary>
        /// TransferredDataLimit; JE(true) hands it to the base through iw during a download, and
        /// JE(false) sets the limit back to 0.
        /// </summary>
        protected internal long qbk;

        /// <summary>
        /// Encryption algorithm index, 0 to 12, as validated by U(int) and mapped to a cipher by
        /// JW.
        /// </summary>
        protected internal int T;

        /// <summary>
        /// DownloadTempFile path: encrypted downloads are written here first, then decrypted by c()
        /// into the local file or data.
        /// </summary>
        protected internal XOs v = new XOs();

        /// <summary>
        /// Encryption IV text; used, together with t, only when both are non-empty (see O).
        /// </summary>
        protected internal XOs qbl = new XOs();

        /// <summary>
        /// Encryption key text; paired with qbl in O.
        /// </summary>
        protected internal XOs t = new XOs();

        /// <summary>
        /// Encryption password, from which O derives the key and IV when an explicit key and IV are
        /// not both set.
        /// </summary>
        protected internal XOs D = new XOs();

        /// <summary>
        /// Local file path holder; qbm.p() non-zero is treated throughout as "a local file is set",
        /// and p() returns the path.
        /// </summary>
        protected internal XOU qbm = new XOU();

        /// <summary>
        /// Password KDF choice: 0 uses the XBw deriver, 1 uses 1000 rounds of HMACSHA256 (see O).
        /// </summary>
        protected internal int X;

        /// <summary>
        /// Fragment size in bytes for W's fragmented upload; Reset sets 10485760 (10 MiB).
        /// </summary>
        protected internal int y;

        /// <summary>
        /// Overwrite flag; when false, bv and i refuse to replace an existing local file (error
        /// 608).
        /// </summary>
        protected internal bool qbn;

        /// <summary>
        /// ProgressAbsolute: when true, progress counts include the qbq bytes already transferred
        /// before a resume.
        /// </summary>
        protected internal bool qbo;

        /// <summary>
        /// ProgressStep: minimum change in percent between two progress events, 0 to 99.
        /// </summary>
        protected internal int I;

        /// <summary>
        /// Start byte offset for resuming; b(long) clamps it at 0 and W sets it back to 0 after a
        /// fragmented upload.
        /// </summary>
        protected internal long qbq;

        /// <summary>
        /// Range text such as "100-499"; JH turns it into a Range header value.
        /// </summary>
        protected internal XOs R = new XOs();

        /// <summary>
        /// Accumulated raw request text, appended by bj and returned for RawRequest/FullRequest.
        /// </summary>
        protected internal XOs qbp = new XOs();

        /// <summary>
        /// Accumulated raw response text, appended by bj and returned for RawResponse/FullResponse.
        /// </summary>
        protected internal XOs P = new XOs();

        /// <summary>
        /// UsePlatformHash; chooses the hash provider mode in M and is changed only through
        /// a(bool), which also drops the cached hash.
        /// </summary>
        protected internal bool n;

        protected internal bool q;

        /// <summary>
        /// TempPath: the directory JV uses to create a DownloadTempFile name.
        /// </summary>
        protected internal XOs qbr = new XOs();

        /// <summary>
        /// Receives a named code and text already converted to bytes; W(name, code, text, notify)
        /// always passes -1 as p3.
        /// </summary>
        protected internal abstract void sm ( System.String p0, int p1, byte[] p2, int p3, bool p4 );

        /// <summary>
        /// Handles the response body when the request threw but still returned a body (see U).
        /// </summary>
        protected internal abstract void NP ( XOs p0 );

        /// <summary>
        /// Handles the response body of a completed request when U is asked to parse it.
        /// </summary>
        protected internal abstract void NF ( XOs p0 );

        /// <summary>
        /// Number of fragments W will send, ceil(total / y); reset to 0 after the upload.
        /// </summary>
        private int fragmentCount;

        private int fragmentIndex;

        /// <summary>
        /// Set by FZ and consumed by bb, which then throws error 301 once.
        /// </summary>
        private bool interrupted;

        /// <summary>
        /// When set, bj wraps each recorded request and response in BEGIN/END banner lines.
        /// </summary>
        protected internal bool qbw;

        /// <summary>
        /// When set, a non-empty Range alone is not treated as a resume by bv, Jy and b; only qbq
        /// &gt; 0 is.
        /// </summary>
        protected internal bool qca;

        /// <summary>
        /// Progress state: 0 idle, 1 upload armed, 2 upload running, 3 download armed, 4 download
        /// running.
        /// </summary>
        private int progressState;

        /// <summary>
        /// Bytes counted before the current transfer segment; added to progressCurrent to get the
        /// reported position.
        /// </summary>
        private long progressBase;

        /// <summary>
        /// Last percent fired, used by ReportProgress to throttle events; -1 after a reset.
        /// </summary>
        private int lastProgressPercent;

        private long progressCurrent;

        /// <summary>
        /// Nesting count for Jx, so nested arm and reset pairs only reset progress at the outermost
        /// level.
        /// </summary>
        private int progressDepth;

        /// <summary>
        /// Expected byte total for the percentage; -1 means unknown.
        /// </summary>
        private long progressTotal;

        /// <summary>
        /// Owner that receives relayed events; null when the owner is not a YEK, and then the Fire
        /// methods relay nothing.
        /// </summary>
        private YEK eventSink = null;

        /// <summary>
        /// Name of the algorithm held in hashAlgorithm, used by M to decide whether to reuse it.
        /// </summary>
        private string hashAlgorithmName;

        /// <summary>
        /// Download target stream; setting one through M(YtF) clears the local file path.
        /// </summary>
        protected internal YtF qbt = null;

        /// <summary>
        /// Upload source stream; setting one through JU clears the local file path.
        /// </summary>
        protected internal YtF qbu = null;

        /// <summary>
        /// Parameter list where AddParameter allows repeated names.
        /// </summary>
        protected internal YtB g = new YtB();

        /// <summary>
        /// Parameter list where a repeated name replaces the earlier value.
        /// </summary>
        protected internal YtB qbv = new YtB();

        /// <summary>
        /// Cleared in Reset; not otherwise touched here.
        /// </summary>
        protected internal XOs N = new XOs();

        public Xzq ( System.Object owner, System.Object config )
            : base(owner, config)
        {
            // Events are relayed only when the owner also implements YEK.
            if (owner is YEK) eventSink=( YEK ) owner;
            Reset();
        }

        /// <summary>
        /// Restores every default. The progress depth is zeroed before bF so the reset inside bF
        /// always completes, and a(true) runs before the hash name is cleared so any cached hash
        /// object is dropped.
        /// </summary>
        private void Reset (  )
        {
            qbj = true;
            qbw = false;
            qbt = null;
            qbk = 0;
            T = 0;
            this.X = 0;
            fragmentCount = 0;
            fragmentIndex = 0;
            y = (int) 10485760;
            interrupted = false;
            qbn = false;
            qbo = true;
            progressDepth = 0;
            I = 1;
            qca = false;
            qbq = 0;
            qbu = null;
            // Enables UsePlatformHash by default; a() also discards the cached hash whenever the
            // value changes.
            this.a(true);
            q = false;
            // Sets the progress state to idle with unknown totals before the raw request and
            // response buffers are cleared by bS.
            bF();
            bS();
            this.@is(1048576);
            hashAlgorithmName = "";
            v.d();
            qbl.d();
            t.d();
            D.d();
            qbm.i();
            g.Clear();
            qbv.Clear();
            R.d();
            N.d();
            qbr.d();
            // Passes this name=value setting to the base configuration handler; the progress state
            // machine below advances on FireStartTransfer calls.
            base.Fh("AlwaysFireStartTransfer=True");
            this.allowTransferEventOnly = false;
            ((XOh)this).f.b("utf-8");
            ((XOh)this).f.M("utf-8");
        }

        public int W (  )
        {
            return T;
        }

        public void U ( int value )
        {
            // The accepted range 0..12 matches exactly the cases JW maps to ciphers; anything else
            // is error 202.
            if ((( value < 0 ) || ( value > 12 )))
                throw new XOr(202, ( "Invalid encryption algorithm." ));
            T=value;
        }

        public System.String k (  )
        {
            return qbl.f();
        }

        public void W ( System.String value )
        {
            qbl.p(value);
        }

        public System.String i (  )
        {
            return t.f();
        }

        public void V ( System.String value )
        {
            t.p(value);
        }

        public System.String Q (  )
        {
            return D.f();
        }

        public void H ( System.String value )
        {
            D.p(value);
        }

        public int j (  )
        {
            return this.X;
        }

        public void p ( int value )
        {
            // Only KDF 0 (XBw) and 1 (HMACSHA256) exist in O.
            if ((( value < 0 ) || ( value > 1 )))
                throw new XOr(202, ( "Invalid KDF algorithm." ));
            this.X=value;
        }

        public virtual int Ng (  )
        {
            return y;
        }

        public virtual void NK ( int value )
        {
            // The setting is an int, so the upper bound is the largest int; 0 and negatives are
            // rejected with 202.
            if ((( value < 1 ) || ( value > 2147483647 )))
                throw new XOr(202, ( "Valid values for FragmentSize are 1 to 2147483647, inclusive." ));
            y=value;
        }

        public System.String S (  )
        {
            return p();
        }

        /// <summary>
        /// Sets the local file path. A non-empty path detaches both the download and the upload
        /// stream, so a file and a stream are never used together.
        /// </summary>
        public void Q ( System.String value )
        {
            qbm.i(value);
            if (( qbm.p() != 0 )) {
                M(( ( YtF ) null ) );
                JU(( ( YtF ) null ) );
            }
        }

        public System.String p (  )
        {
            return qbm.H();
        }

        public XOU e (  )
        {
            return qbm;
        }

        /// <summary>
        /// Copies another path holder in, with the same stream-clearing rule as Q(string).
        /// </summary>
        public void O ( XOU value )
        {
            qbm.W(value);
            if (( qbm.p() != 0 )) {
                M(( ( YtF ) null ) );
                JU(( ( YtF ) null ) );
            }
        }

        protected internal virtual void NE ( XOU value )
        {
        }

        public bool M (  )
        {
            return qbn;
        }

        public void i ( bool value )
        {
            qbn=value;
        }

        public int d (  )
        {
            return I;
        }

        public void G ( int value )
        {
            // Example: with 10, ReportProgress fires only after the percent climbs by at least 10
            // since the last event, apart from the -1 and 100 cases.
            if ((( value < 0 ) || ( value > 99 )))
                throw new XOr(202, ( "Valid values for ProgressStep are 0 to 99, inclusive." ));
            I=value;
        }

        public long z (  )
        {
            return qbq;
        }

        public void b ( long value )
        {
            // Negative start offsets are clamped, e.g. -5 is stored as 0.
            qbq=( ( value < 0 ) ? ( ( long ) 0 ) : ( ( long ) value ) );
        }

        public bool bu (  )
        {
            return q;
        }

        public void k ( bool value )
        {
            q=value;
        }

        private System.Security.Cryptography.HashAlgorithm hashAlgorithm = null;

        /// <summary>
        /// A change of provider invalidates the cached hash object, so M builds a new one on its
        /// next call.
        /// </summary>
        public void a ( bool value )
        {
            if (( value != n )) {
                hashAlgorithm=null;
                n=value;
            }
        }

        /// <summary>
        /// Resets the base first, removes any data limit through iw(0), then restores this class's
        /// defaults.
        /// </summary>
        public override void to (  )
        {
            base.to();
            this.iw(0);
            Reset();
        }

        /// <summary>
        /// For each known name, setting.U() true means a query that returns the current value as
        /// text; otherwise the value is assigned and "" is returned. Unknown names go to the base
        /// handler.
        /// </summary>
        protected internal override System.String Fh ( XOi setting )
        {
            if (setting.d(("AccumulatePages")))
            {
                if (setting.U())
                    return ( qbj ? ("True") : ("False") );
                qbj=setting.e();
            }
            else if (setting.d(("AllowTransferEventOnly")))
            {
                if (setting.U())
                    return ( allowTransferEventOnly ? ("True") : ("False") );
                allowTransferEventOnly=setting.e();
            }
            else if (setting.d(("DownloadTempFile")))
            {
                if (setting.U())
                    return v.f();
                v.p(setting.f());
            }
            else if (setting.d(("EncryptionIV")))
            {
                if (setting.U())
                    return k();
                W(setting.f());
            }
            else if (setting.d(("EncryptionKey")))
            {
                if (setting.U())
                    return i();
                V(setting.f());
            }
            else if (setting.d(("EncryptionPasswordKDF")))
            {
                if (setting.U())
                    return ( ( this.j(  ) ).ToString() ?? "" );
                p(setting.n());
            }
            else if (setting.d(("FragmentSize")))
            {
                if (setting.U())
                    return ( ( this.Ng(  ) ).ToString() ?? "" );
                NK(setting.n());
            }
            else if (setting.d(("Interrupt")))
            {
                // Querying Interrupt calls the base FZ, not the override below, so the local
                // interrupted flag is left unchanged.
                if (setting.U())
                    base.FZ();
            }
            else if (setting.d(("ProgressAbsolute")))
            {
                if (setting.U())
                    return ( qbo ? ("True") : ("False") );
                qbo=setting.e();
            }
            else if (setting.d(("ProgressStep")))
            {
                if (setting.U())
                    return ( ( this.d(  ) ).ToString() ?? "" );
                G(setting.n());
            }
            else if (( setting.d(("RawRequest")) || setting.d(("FullRequest")) ))
            {
                // Raw request and response text exist only while Mf() is on; assigning these names
                // does nothing.
                if (!( Mf() ))
                    throw (new XOr(( 602 ), ( "You must set TransferredRequest to On first." )));
                if (setting.U())
                    return qbp.f();
            }
            else if (( setting.d(("RawResponse")) || setting.d(("FullResponse")) ))
            {
                if (!( Mf() ))
                    throw (new XOr(( 602 ), ( "You must set TransferredRequest to On first." )));
                if (setting.U())
                    return P.f();
            }
            else if (setting.d(("TempPath")))
            {
                if (setting.U())
                    return qbr.f();
                qbr.p(setting.f());
            }
            else if (setting.d(("TransferredDataLimit")))
            {
                if (setting.U())
                    return ( ( qbk ).ToString() ?? "" );
                // Stored directly; it takes effect only when JE(true) passes it to the base during
                // a download.
                qbk=setting.T();
            }
            else if (setting.d(("UsePlatformHash")))
            {
                if (setting.U())
                    return ( n ? ("True") : ("False") );
                // Goes through a() so the cached hash is dropped on change.
                this.a(setting.e());
            }
            else
            {
                return base.Fh(setting);
            }
            return "";
        }

        /// <summary>
        /// Marks the interruption locally so the next bb call throws 301, then lets the base stop
        /// its own work.
        /// </summary>
        public override void FZ (  )
        {
            interrupted=true;
            base.FZ();
        }

        public void M ( YtF stream )
        {
            qbt=stream;
            if (( qbt != null ))
                qbm.i();
        }

        public void JU ( YtF stream )
        {
            qbu=stream;
            if (( qbu != null ))
                qbm.i();
        }

        /// <summary>
        /// Throws once per interruption: the flag is cleared before the throw, so a later call
        /// passes unless FZ is called again.
        /// </summary>
        protected internal void bb (  )
        {
            if (interrupted) {
                interrupted=false;
                throw new XOr(301, ( "Interrupted." ));
            }
        }

        /// <summary>
        /// Maps an HTTP verb to an action code, with a match when e() returns 0, e.g. "PUT" gives 5
        /// and an unlisted verb gives defaultAction. Code 4 is never produced here.
        /// </summary>
        protected internal int a ( System.String method, int defaultAction )
        {
            if (0 == e(("GET"), method)) return 1;
            else if (0 == e(("POST"), method)) return 2;
            else if (0 == e(("HEAD"), method)) return 3;
            else if (0 == e(("PUT"), method)) return 5;
            else if (0 == e(("DELETE"), method)) return 6;
            else if (0 == e(("PATCH"), method)) return 7;
            else if (0 == e(("MOVE"), method)) return 8;
            else return defaultAction;
        }

        /// <summary>
        /// Inverse of a(method, default): writes the verb for an action code; 4 and any unlisted
        /// code throw 202.
        /// </summary>
        protected internal void W ( int action, XOs result )
        {
            switch (action)
            {
                case 1:
                    result.p(("GET"));
                    break;
                case 2:
                    result.p(("POST"));
                    break;
                case 3:
                    result.p(("HEAD"));
                    break;
                case 5:
                    result.p(("PUT"));
                    break;
                case 6:
                    result.p(("DELETE"));
                    break;
                case 7:
                    result.p(("PATCH"));
                    break;
                case 8:
                    result.p(("MOVE"));
                    break;
                default:
                    throw (new XOr(202, ( "Invalid HTTP action." )));
            }
        }

        protected internal bool bC (  )
        {
            return progressState!=0;
        }

        protected internal void JJ ( long position )
        {
            // A negative position means "no saved position", which is what bh returns when there
            // is no upload stream; the pair bh/JJ lets a caller read the stream and then rewind
            // it.
            if (( ( ( qbu == null ) || ( position < 0 ) ) ))
                return ;
            try
            {
                qbu.quk.Seek(position, System.IO.SeekOrigin.Begin);
            }
            catch (System.IO.IOException e)
            {
                // Seek I/O failures become stream error 612.
                throw (new XOr(612, XOr.i(e)));
            }
        }

        protected internal long bh (  )
        {
            if (( qbu == null ))
            {
                return ( ( long ) -1 );
            }
            else
            {
                // A non-seekable upload stream cannot be rewound by JJ, so it is rejected with 612
                // up front.
                if (( !( qbu.tR() ) ))
                    throw new XOr(612, ( "Upload stream must support seeking." ));
                return qbu.quk.Position;
            }
        }

        /// <summary>
        /// true applies the TransferredDataLimit (qbk) through iw; false sets the limit to 0.
        /// </summary>
        protected internal void JE ( bool limit )
        {
            this.iw(( limit ? qbk : 0 ));
        }

        /// <summary>
        /// Hashes the first available source in this order: data, filePath, the upload stream, the
        /// local file, then fallbackData. The hash object is cached by algorithm name and
        /// re-initialised on reuse. The result is either encoded text or raw bytes.
        /// </summary>
        protected internal void M ( System.String algorithm, System.String filePath, Xqq data, Xqq fallbackData, bool closeStream, bool encode, XOs result )
        {
            try
            {
                if (( hashAlgorithm == null || !( algorithm.Equals(hashAlgorithmName) ) ))
                {
                    // Provider mode depends first on XOh.E, the flag O and bk treat as FIPS mode,
                    // then on UsePlatformHash (n); XX receives 2, 3 or 1.
                    if (XOh.E)
                    {
                        hashAlgorithm=Xtn.XX(algorithm, 2);
                    }
                    else if (n)
                    {
                        hashAlgorithm=Xtn.XX(algorithm, 3);
                    }
                    else
                    {
                        hashAlgorithm=Xtn.XX(algorithm, 1);
                    }
                    hashAlgorithmName=algorithm;
                }
                else
                {
                    // Same algorithm as last time: reuse the cached object after clearing its
                    // running state.
                    hashAlgorithm.Initialize();
                }
            }
            catch (System.Security.Cryptography.CryptographicException e)
            {
                throw (new XOr(2801, e.Message));
            }
            byte[] hash = null;
            YtF fileStream = null;
            try
            {
                if (( data != null ))
                {
                    hash=hashAlgorithm.ComputeHash(data.U(  ), 0, data.f(  ));
                }
                else if (( filePath.Length > 0 ))
                {
                    fileStream=( new YgE(filePath) );
                    hash=hashAlgorithm.ComputeHash(( System.IO.Stream ) fileStream);
                }
                else if (( qbu != null ))
                {
                    // The upload stream's position is saved and restored around the hash, so a
                    // later upload still starts where it was. closeStream then closes and detaches
                    // it.
                    long position = bh(  );
                    hash=hashAlgorithm.ComputeHash(( System.IO.Stream ) qbu);
                    JJ(position);
                    if (closeStream)
                    {
                        qbu.tJ();
                        qbu=null;
                    }
                }
                else if (( qbm.p() > 0 ))
                {
                    fileStream=( new YgE(p()) );
                    hash=hashAlgorithm.ComputeHash(( System.IO.Stream ) fileStream);
                }
                else
                {
                    hash=hashAlgorithm.ComputeHash(fallbackData.U(  ), 0, fallbackData.f(  ));
                }
            }
            catch (System.Exception e)
            {
                // Any failure while hashing, including opening a file, is wrapped in XOr; the
                // finally block still closes any file opened here.
                throw (new XOr(e));
            }
            finally
            {
                if (( fileStream != null ))
                {
                    try
                    {
                        fileStream.tJ();
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }
            if (encode)
            {
                // encode gives the digest as text through XOV; otherwise the raw digest bytes
                // replace result's contents.
                result.p(XOV.Jx(XOV.sD(hash, false)));
            }
            else
            {
                result.d();
                result.bd(hash);
                result.H();
            }
        }

        /// <summary>
        /// Encryption is considered on as soon as any of password, IV or key is non-empty.
        /// </summary>
        protected internal bool bW (  )
        {
            return ( ( D.V() > 0 ) || ( qbl.V() > 0 ) || ( t.V() > 0 ) );
        }

        /// <summary>
        /// Builds the cipher object for an algorithm index. Unknown indexes and crypto provider
        /// failures both surface as error 601.
        /// </summary>
        protected internal System.Security.Cryptography.SymmetricAlgorithm JW ( int algorithm )
        {
            try
            {
                switch (algorithm)
                {
                    case 0:
                        return Xtn.a(("aes"));
                    case 3:
                        return Xtn.a(("des"));
                    case 4:
                        return Xtn.a(("idea"));
                    case 5:
                        return Xtn.a(("rc2"));
                    case 6:
                        return Xtn.a(("rc4"));
                    case 11:
                        return Xtn.a(("chacha20"));
                    case 8:
                        return Xtn.a(("3des"));
                    case 1:
                        return Xtn.a(("blowfish"));
                    case 9:
                        return Xtn.a(("twofish"));
                    case 2:
                        return Xtn.a(("cast5"));
                    case 7:
                        return Xtn.a(("xxtea"));
                    case 10:
                        return Xtn.a(("Rijndael"));
                    case 12:
                        return Xtn.a(("salsa20"));
                    default:
                        throw (new XOr(601, ( "Unsupported algorithm" )));
                }
            }
            catch (System.Security.Cryptography.CryptographicException e)
            {
                throw (new XOr(601, e.Message));
            }
        }

        /// <summary>
        /// IV length in bytes: algorithm 11 uses 12, algorithm 12 uses 24, and every other
        /// algorithm uses its block size, e.g. a 128-bit block gives 16.
        /// </summary>
        internal int l ( int algorithm, int blockSizeBits )
        {
            if (( algorithm == 11 ))
            {
                return 12;
            }
            else if (( algorithm == 12 ))
            {
                return 24;
            }
            else
                return ( ( blockSizeBits ) / 8 );
        }

        /// <summary>
        /// Encrypts a source (inputStream, else non-empty data, else the local file) into tempFile,
        /// or decrypts tempFile into the local file or, when no file is set, back into data. Block
        /// ciphers run in CBC mode with PKCS7 padding.
        /// </summary>
        protected internal void i ( System.String tempFile, bool encrypt, Xqq data, YtF inputStream )
        {
            // Without data, a local file is required, in both directions.
            if (( ( data == null && ((XOh)this).X(p()) == 0 ) ))
                throw (new XOr(508, ( "Must provide either a file or data to encrypt/decrypt." )));
            System.Security.Cryptography.SymmetricAlgorithm cipher = JW(T);
            Xtn.d(cipher, System.Security.Cryptography.CipherMode.CBC);
            Xtn.V(cipher, System.Security.Cryptography.PaddingMode.PKCS7);
            YtF input;
            YtF output;
            bool closeInput = true;
            bool closeOutput = true;
            // True for algorithms 6, 11 and 12, which are treated as stream ciphers: every read
            // byte is transformed at once, with no block held back.
            bool streamCipher = ( !( ( T != 6 ) && ( T != 11 ) ) || ( T == 12 ) );
            if (encrypt)
            {
                try
                {
                    output=( new YgX(tempFile) );
                }
                catch (System.IO.FileNotFoundException e)
                {
                    throw (new XOr(306, ( "An I/O exception has occurred: " + XOr.i(e) )));
                }
                if (( inputStream != null ))
                {
                    // eB() decides whether a caller-supplied stream is closed afterwards; streams
                    // and files opened here always are.
                    closeInput=eB();
                    input=inputStream;
                }
                else if (( data != null && data.f() > 0 ))
                {
                    input=( new Ytz(data.M()) );
                }
                else
                {
                    try
                    {
                        input=( new YgE(p()) );
                    }
                    catch (System.IO.FileNotFoundException e)
                    {
                        throw (new XOr(305, ( "An I/O exception has occurred: " + XOr.i(e) )));
                    }
                }
            }
            else
            {
                try
                {
                    input=( new YgE(tempFile) );
                }
                catch (System.IO.FileNotFoundException e)
                {
                    throw (new XOr(305, ( "An I/O exception has occurred: " + XOr.i(e) )));
                }
                if (((XOh)this).X(p()) > 0)
                {
                    // Decrypting over an existing local file requires Overwrite (qbn), else 608.
                    if (( ( new Ytg(p()) ).W(  ) && !( M(  ) ) ))
                    {
                        throw (new XOr(608, ( "LocalFile exists and Overwrite is set to False." )));
                    }
                    try
                    {
                        output=( new YgX(p()) );
                    }
                    catch (System.IO.FileNotFoundException e)
                    {
                        throw (new XOr(306, ( "An I/O exception has occurred: " + XOr.i(e) )));
                    }
                }
                else
                {
                    // No local file: plaintext goes to a memory stream that the finally block
                    // copies into data.
                    output=( new Ytq() );
                }
            }
            XOs key = new XOs();
            XOs iv = new XOs();
            // Key and IV come from explicit values or from the password, see O.
            O(key, iv);
            try
            {
                Xtn.p(cipher, iv.X(  ));
                Xtn.i(cipher, key.X(  ));
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                throw (new XOr(2801, ( "Error when generating Key and IV." )));
            }
            // Reads in 256 KiB chunks; pending carries over any bytes not yet transformed.
            byte[] buffer = new byte[262144];
            int bytesRead = 0;
            Xqq outputChunk = new Xqq();
            Xqq pending = new Xqq();
            int direction = 0;
            System.Security.Cryptography.ICryptoTransform transform;
            try
            {
                if (encrypt)
                {
                    transform=( ( cipher.CreateEncryptor(  ) ) );
                }
                else
                {
                    transform=( ( cipher.CreateDecryptor(  ) ) );
                }
            }
            catch (System.Security.Cryptography.CryptographicException e)
            {
                throw (new XOr(e));
            }
            try
            {
                do
                {
                    bytesRead=( input.tL(buffer) );
                    if (( bytesRead > 0 ))
                    {
                        int blockLength = 0;
                        int transformed = 0;
                        outputChunk.O(  );
                        int blockSize = ( ( ( Xtn.n(cipher) ) / 8 ) );
                        // direction becomes 3 only when at least one chunk is read while
                        // decrypting; the empty-input check below relies on this.
                        direction=( ( encrypt ) ? ( 2 ) : ( 3 ) );
                        pending.r(buffer, bytesRead);
                        if (( streamCipher ))
                        {
                            blockLength=( pending.f() );
                        }
                        else
                        {
                            // Block ciphers transform all but the last full block and keep any
                            // remainder, so TransformFinalBlock always gets the tail with the
                            // padding. Example: 100 pending bytes, 16-byte blocks: (6 - 1) * 16 =
                            // 80 transformed and 20 kept. Below 32 bytes nothing is transformed
                            // yet.
                            blockLength=( ( ( ( pending.f() ) / blockSize ) - 1 ) * blockSize );
                        }
                        if (( blockLength > 0 ))
                        {
                            try
                            {
                                byte[] transformedBytes = new byte[blockLength];
                                transformed=( transform.TransformBlock(pending.M(), 0, blockLength, transformedBytes, 0) );
                                outputChunk.r(transformedBytes, transformed);
                            }
                            catch (System.Exception e)
                            {
                                throw (new XOr(XOr.i(e)));
                            }
                            // Discards the transformed prefix from pending so the held-back tail
                            // starts the next round.
                            pending.f(blockLength);
                        }
                        output.tt(outputChunk.M(  ));
                    }
                } while (( bytesRead > 0 ));
                // Decrypting an input that yielded no bytes is rejected, except for algorithm 6.
                // Encryption of empty input still writes the final padded block.
                if (( bytesRead<=0 && !( encrypt ) && direction!=3 && !( T==6 ) ))
                {
                    throw (new XOr(( "Input cannot be empty." )));
                }
                else
                {
                    byte[] finalBlock;
                    try
                    {
                        finalBlock=( transform.TransformFinalBlock(pending.M(), 0, pending.f()) );
                    }
                    catch (System.Exception he)
                    {
                        int hk = XOr.W(he);
                        throw (new XOr(hk, XOr.i(he)));
                    }
                    output.tt(finalBlock);
                }
            }
            catch (System.IO.IOException e)
            {
                throw (new XOr(305, ( "An I/O exception has occurred: " + XOr.i(e) )));
            }
            finally
            {
                try
                {
                    if (( closeInput && input != null ))
                    {
                        input.tJ();
                        input=null;
                    }
                    if (( closeOutput && output != null ))
                    {
                        // Memory-stream output from decryption is handed back through data before
                        // the stream is closed.
                        if (( output is Ytq ) && !( encrypt ) && ( ((XOh)this).X(p()) == 0 ))
                            data.U(( ( Ytq ) output ).G(  ));
                        output.tJ();
                        output=null;
                    }
                }
                catch (System.IO.IOException)
                {
                    throw (new XOr(( 304 ), ( "Error writing data." )));
                }
            }
        }

        /// <summary>
        /// Completes a decrypting XzE wrapper left on the base by a streamed download, unless eB()
        /// is set; failures become 2801.
        /// </summary>
        private void FinishDecryptStream ( YtF stream )
        {
            if (( ( stream != null && ( stream is XzE ) && !( eB() ) ) ))
            {
                try
                {
                    stream.tN();
                }
                catch (System.Exception e)
                {
                    throw (new XOr(e, 2801, ( "Error during decryption." )));
                }
            }
        }

        /// <summary>
        /// Builds a CBC/PKCS7 decryptor for streaming downloads; in XOh.E mode only algorithms 0
        /// and 8 are allowed.
        /// </summary>
        protected internal System.Security.Cryptography.ICryptoTransform bk (  )
        {
            XOs key = new XOs();
            XOs iv = new XOs();
            O(key, iv);
            if (( ( ( XOh.E && T != 0 ) ) && !( ( T == 8 ) ) ))
            {
                throw (new XOr(( "FIPS does not support this algorithm." )));
            }
            try
            {
                System.Security.Cryptography.SymmetricAlgorithm cipher = JW(T);
                Xtn.d(cipher, System.Security.Cryptography.CipherMode.CBC);
                Xtn.V(cipher, System.Security.Cryptography.PaddingMode.PKCS7);
                return cipher.CreateDecryptor(key.X(  ), iv.X(  ));
            }
            catch (System.Exception e)
            {
                throw (new XOr(( e.Message )));
            }
        }

        /// <summary>
        /// Fills key and iv. When both key and IV text are set they are decoded directly; otherwise
        /// both are derived from the password D, with sizes taken from the cipher JW(T) builds.
        /// </summary>
        protected internal void O ( XOs key, XOs iv )
        {
            if (( t.V() > 0 && qbl.V() > 0 ))
            {
                i(t.X(  ), key);
                i(qbl.X(  ), iv);
            }
            else
            {
                // XOh.E mode rejects KDF 0, leaving only the HMACSHA256 path.
                if (( XOh.E && this.X==0 ))
                {
                    throw (new XOr(601, ( "The specified EncryptionPasswordKDF is not FIPS compliant." )));
                }
                try
                {
                    System.Security.Cryptography.SymmetricAlgorithm cipher = JW(T);
                    // Key size in bits to bytes; the IV size comes from l().
                    int keyLength = ( ( ( ( Xtn.r(cipher) ) / 8 ) ) );
                    int ivLength = ( l(T, Xtn.n(cipher)) );
                    byte[] keyBytes = new byte[keyLength];
                    byte[] ivBytes = new byte[ivLength];
                    if (( this.X == 0 ))
                    {
                        XBw deriver = new XBw();
                        deriver.V(D.f());
                        deriver.so(10, keyBytes, ivBytes, false);
                    }
                    else if (( this.X == 1 ))
                    {
                        // KDF 1: the salt is the SHA-256 of the password bytes, and one derived
                        // buffer of key length plus IV length is split, key first. Example: a
                        // 32-byte key and 16-byte IV need 48 bytes: 0..31 for the key, 32..47 for
                        // the IV.
                        byte[] salt = Xtn.XB(("sha256"), D.X(  ));
                        byte[] derived = Xtn.k(1000, ( "HMACSHA256" ), D.X(  ), salt, ( keyLength + ivLength ));
                        Ytd.U(derived, 0, keyBytes, 0, keyBytes.Length);
                        Ytd.U(derived, keyBytes.Length, ivBytes, 0, ivBytes.Length);
                    }
                    key.e(keyBytes);
                    iv.e(ivBytes);
                }
                catch (System.Exception)
                {
                    throw (new XOr(2801, ( "Error when generating Key and IV." )));
                }
            }
        }

        /// <summary>
        /// Decodes a key or IV text with XCn in mode 8. If decoding throws XOr, result first
        /// receives XOh.v; the decoder output is then written in either case.
        /// </summary>
        protected internal void i ( byte[] encoded, XOs result )
        {
            XCn decoder = new XCn(null, omw);
            decoder.T(false);
            decoder.V(encoded);
            decoder.c(8);
            try
            {
                decoder.Q(  );
            }
            catch (XOr)
            {
                result.e(XOh.v);
            }
            result.e(decoder.U(  ));
        }

        /// <summary>
        /// When pnr[1].u is zero, calls e() on the local file entry; I/O errors become 611.
        /// </summary>
        protected internal void bi (  )
        {
            if (( pnr[1].u == 0 ))
            {
                try
                {
                    ( new Ytg(p()) ).e(  );
                }
                catch (System.IO.IOException e)
                {
                    throw (new XOr(611, XOr.i(e)));
                }
            }
        }

        /// <summary>
        /// Calls Q() on the file entry at path, ignoring any failure; empty or null paths are
        /// skipped. c() uses it on the decryption temp file once that file has been consumed.
        /// </summary>
        protected internal void JF ( System.String path )
        {
            if (( path == null || path.Length == 0 ))
                return ;
            try
            {
                ( new Ytg(path) ).Q(  );
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Creates a temporary file name under TempPath (qbr) and writes its path into result.
        /// </summary>
        protected internal void JV ( XOs result )
        {
            Ytg tempFile = Ytg.r(qbr.f(  ));
            System.String tempPath = tempFile.b(  );
            result.p(tempPath);
        }

        /// <summary>
        /// Length of the file at path, or 0 when the path is empty.
        /// </summary>
        protected internal long Js ( System.String path )
        {
            if (( ((XOh)this).X(path) ) > 0)
            {
                return ( ( new Ytg(path) ).U(  ) );
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Size of the upload source: the bytes left after the upload stream's current position,
        /// else the local file length, else data's length. data must be non-null when neither a
        /// stream nor a file is set.
        /// </summary>
        protected internal long Jt ( Xqq data )
        {
            if (( qbu != null ))
            {
                return ( ( ( ( qbu.quk.Length ) - ( qbu.quk.Position ) ) ) );
            }
            else if (( qbm.p(  ) != 0 ))
            {
                return ( ( new Ytg(p()) ).U(  ) );
            }
            else if (( data.f(  ) != 0 ))
            {
                return data.f(  );
            }
            else
                return 0;
        }

        /// <summary>
        /// Upload precondition: a configured local file must exist, else 611.
        /// </summary>
        protected internal void bo (  )
        {
            if (( qbm.p( ) > 0 ))
            {
                if (( !( new Ytg(p()) ).W(  ) ))
                    throw (new XOr(611, ( "Cannot open file \"" + p() + "\" for reading." )));
            }
        }

        /// <summary>
        /// Download precondition. An existing local file without Overwrite throws 608 only for a
        /// fresh download: StartByte is 0 and either qca is set, Range is empty, or Range starts
        /// with "0-". A resume such as Range "100-" with qca unset is allowed to reuse the file.
        /// </summary>
        protected internal void bv (  )
        {
            if (( qbm.p(  ) > 0 ))
            {
                bool fileExists = ( new Ytg(p()) ).W(  );
                if (( !( qbn ) && fileExists && ( qbq == 0 && ( ( !( !( qca ) && R.V(  ) != 0 ) || R.bW(("0-")) ) ))  ))
                    throw (new XOr(608, ( "LocalFile exists and Overwrite is set to False." )));
            }
        }

        /// <summary>
        /// Builds the Range header value into result, or leaves it empty. Example: Range "100-499"
        /// and StartByte 50 give "bytes=150-499", and "100-" gives "bytes=150-". StartByte 50 with
        /// no Range gives "bytes=50-", and a Range alone is copied as "bytes=" plus the Range.
        /// </summary>
        protected internal void JH ( XOs result )
        {
            result.d(  );
            if (( ( qbq <= 0 && R.V() > 0 ) ))
            {
                result.p(("bytes="));
                result.b(R.f(  ));
            }
            else if (( qbq > 0 ))
            {
                long start = ( qbq );
                long end = ( -1 );
                if (R.V() > 0)
                {
                    int dashIndex = R.bi('-');
                    // The Range must have a start before the dash; "-500" or a Range with no dash
                    // is rejected with 202.
                    if (( ( dashIndex > 0 ) ))
                    {
                        result.bN(R);
                        result.e(0, dashIndex);
                        // The start byte is an offset inside the Range, so it is added to the
                        // Range's own start.
                        start=( start + result.l() );
                        if (( R.V() > dashIndex + 1 ))
                        {
                            result.p(R.be(( dashIndex + 1 )));
                            end=result.l();
                            // The shifted start must stay before the Range end, e.g. "100-120"
                            // with StartByte 30 gives 130 >= 120 and throws.
                            if (( start >= end ))
                                throw (new XOr(( 202 ), ( "The StartByte property must be less than the size of the byte range specified by the Range property." )));
                        }
                    }
                    else
                    {
                        throw (new XOr(( 202 ), ( "The Range property's value is not formatted correctly." )));
                    }
                }
                result.p(("bytes="));
                result.S(start);
                result.d('-');
                if (( end > ( -1 ) ))
                {
                    result.S(end);
                }
            }
        }

        /// <summary>
        /// On a resumed download, calls base.i(true), which bQ turns back off. This happens when
        /// plain data is written to a local file, or when encrypted data goes to a
        /// DownloadTempFile.
        /// </summary>
        protected internal void Jy ( bool decrypt )
        {
            if (( ( qbq > 0 || ( ( !( qca ) && R.V() > 0 && !( R.bW(("0-")) ) ) ) ) ))
            {
                if (( !( decrypt ) || !( bW() ) ))
                {
                    if (( qbm.p() > 0 ))
                    {
                        base.i(true);
                    }
                }
                else
                {
                    // Resuming an encrypted download to a stream is refused with 609.
                    if (( qbt != null ))
                        throw (new XOr(609, ( "Resuming a download of an encrypted file to a stream is not supported." )));
                    if (( v.V() > 0 ))
                    {
                        base.i(true);
                    }
                }
            }
        }

        /// <summary>
        /// Prepares a download target with an unknown total (-1) and arms progress.
        /// </summary>
        protected internal void JC ( bool decrypt )
        {
            k(decrypt, ( ( long ) -1 ));
        }

        protected internal void k ( bool decrypt, long expectedLength )
        {
            b(decrypt, expectedLength, true);
        }

        /// <summary>
        /// Sets up the download target. Decrypting to a stream wraps qbt in an XzE with bk()'s
        /// decryptor. Other encrypted downloads go to DownloadTempFile, which is generated when
        /// empty, though not on a resume (610). Plain downloads go to the stream or the local file.
        /// startProgress then arms download progress.
        /// </summary>
        protected internal void b ( bool decrypt, long expectedLength, bool startProgress )
        {
            if (( ( qbt == null && qbm.p() > 0 ) ))
            {
                bv();
            }
            JE(true);
            if (( decrypt && ( bW() ) ))
            {
                if (( qbt != null ))
                    base.r(( ( new XzE(qbt, bk()) ) ));
                else
                {
                    if (( v.V() == 0 ))
                    {
                        if (( ( qbq > 0 || ( ( !( qca ) && R.V() > 0 && !( R.bW(("0-")) ) ) ) ) ))
                            throw (new XOr(( 610 ), ( "DownloadTempFile must be specified when resuming download of an encrypted file." )));
                        JV(v);
                    }
                    base.W(v.f(  ));
                }
            }
            else
            {
                if (( qbt != null ))
                {
                    base.r(( ( YtF ) qbt ));
                }
                else if (( qbm.p() > 0 ))
                {
                    base.W(S());
                }
            }
            if (startProgress)
                JQ(expectedLength);
        }

        /// <summary>
        /// Post-transfer cleanup: idles progress, turns off base.i, removes the data limit, then
        /// detaches the targets through Nh.
        /// </summary>
        protected internal void bQ (  )
        {
            bF();
            base.i(false);
            JE(false);
            Nh();
        }

        /// <summary>
        /// Finishes a download. With no stream and no temp-file decryption, the body goes into
        /// data, or bi() runs when a local file is set. A temp-file decryption then decrypts into
        /// the local file or data, removes the temp file and clears its path.
        /// </summary>
        protected internal void c ( Xqq data, bool decrypt )
        {
            if (( ( ( !( decrypt ) || v.V() == 0 ) && qbt == null ) ))
            {
                if (( qbm.p() == 0 ))
                {
                    JG(data);
                }
                else
                {
                    bi();
                }
            }
            if (( decrypt && v.V() > 0 ))
            {
                i(v.f(), false, data, ( ( YtF ) null ));
                JF(v.f());
                v.d();
            }
        }

        /// <summary>
        /// Selects the upload source on the base: the explicit path, else the upload stream, else
        /// the local file. Returns true only when none is set, leaving the caller to send in-memory
        /// data.
        /// </summary>
        protected internal bool Jp ( System.String path )
        {
            if (( ((XOh)this).X(path) ) > 0)
            {
                this.U(path);
            }
            else if (( qbu != null ))
            {
                base.U(qbu);
            }
            else if (( qbm.p() > 0 ))
            {
                this.U(p());
            }
            else
                return ( true );
            return ( false );
        }

        /// <summary>
        /// Fills fragment with the next piece of the upload: min(y, total - qbq) bytes. Example:
        /// total 25 MiB, y 10 MiB, qbq 20 MiB gives 5 MiB. Streams and files are read in a loop
        /// until the piece is full; in-memory data is sliced from offset qbq.
        /// </summary>
        private void ReadFragment ( YtF source, Xqq data, bool fromFile, long totalLength, Xqq fragment )
        {
            int fragmentLength = ( ( ( int ) ( ( ( ( totalLength - qbq ) > y ) ? ( ( y ) ) : ( ( totalLength - qbq ) ) ) ) ) );
            if (( ( ( qbu != null ) || fromFile ) ))
            {
                fragment.M(fragmentLength);
                int remaining = fragmentLength;
                while (( remaining > 0 ))
                {
                    try
                    {
                        remaining=( remaining - source.sN(fragment.U(  ), ( ( fragmentLength ) - remaining ), remaining) );
                    }
                    catch (System.IO.IOException e)
                    {
                        // A failed read leaves fragment emptied, and the error code tells a file
                        // (611) from a stream (612).
                        fragment.O(  );
                        if (( fromFile ))
                            throw (new XOr(611, ( "Error when reading file: " + XOr.i(e) )));
                        throw (new XOr(612, ( "Error when reading stream: " + XOr.i(e) )));
                    }
                }
            }
            else
            {
                fragment.d(data.b(( ( int ) qbq )), fragmentLength);
            }
        }

        /// <summary>
        /// Fragmented upload of totalLength bytes. An empty upload only fires progress events for 0
        /// and 100 percent. Otherwise the source is positioned at StartByte, and each fragment is
        /// read, handed to og, counted and reported through FireFragmentComplete.
        /// </summary>
        protected internal void W ( long totalLength, Xqq data, System.String path )
        {
            if (( totalLength == 0 ))
            {
                try
                {
                    FireProgress(0, 0, 0, 0);
                }
                catch (System.Exception)
                {
                }
                try
                {
                    FireProgress(0, 0, 0, 100);
                }
                catch (System.Exception)
                {
                }
            }
            else
            {
                bool fromFile = false;
                YgE fileStream = null;
                // An explicit path wins; the local file is used only when there is no upload
                // stream.
                if (( ( ((XOh)this).X(path) ) > 0 ) || ( qbu == null && qbm.p() > 0 ))
                {
                    System.String fileName = ( ( ( ((XOh)this).X(path) ) > 0 ) ? ( ( path ) ) : ( p() ) );
                    try
                    {
                        fileStream=( new YgE(fileName) );
                        if (( qbq > 0 ))
                            fileStream.tm(qbq);
                    }
                    catch (System.Exception)
                    {
                        if (( fileStream != null ))
                        {
                            try
                            {
                                fileStream.tJ();
                            }
                            catch (System.IO.IOException)
                            {
                            }
                        }
                        throw (new XOr(611, ( "Cannot open file \"" + fileName + "\" for reading." )));
                    }
                    fromFile=true;
                }
                else if (( qbu != null && qbq > 0 ))
                {
                    try
                    {
                        qbu.tm(qbq);
                    }
                    catch (System.Exception)
                    {
                        throw (new XOr(612, ( "Could not seek upload stream to StartByte." )));
                    }
                }
                // Number of fragments, rounded up: 25 MiB with 10 MiB fragments gives 2 + 1 = 3.
                fragmentCount=( ( ( int ) ( ( totalLength / y ) ) ) + ( ( ( totalLength % y ) ) == 0 ? 0 : 1 ) );
                // On a resume the index starts at the fragment holding StartByte, e.g. qbq 20 MiB
                // gives index 2.
                fragmentIndex=( ( int ) ( qbq / y ) );
                if (( qbq < totalLength ))
                {
                    Jx(totalLength);
                    try
                    {
                        Xqq fragment = new Xqq();
                        // The loop ends only when qbq reaches totalLength; nothing in this method
                        // advances qbq, so og overrides are responsible for it.
                        while (( qbq < totalLength ))
                        {
                            ReadFragment(( !( fromFile ) ? ( qbu ) : ( fileStream ) ), data, fromFile, totalLength, fragment);
                            og(fragment, totalLength);
                            fragmentIndex++;
                            bool[] abort = new bool[1];
                            FireFragmentComplete(fragmentIndex, fragmentCount, abort);
                            // A handler that sets abort[0] stops the upload with 606; the file is
                            // closed by the catch below.
                            if (abort[0])
                            {
                                throw (new XOr(( 606 ), ( "Upload was aborted by user." )));
                            }
                        }
                    }
                    catch (XOr)
                    {
                        if (( fromFile ))
                        {
                            try
                            {
                                fileStream.tJ();
                            }
                            catch (System.IO.IOException)
                            {
                            }
                        }
                        throw;
                    }
                    finally
                    {
                        bF();
                    }
                }
                // After a full upload the start offset and counters return to 0, so the next
                // transfer starts fresh.
                qbq=0;
                fragmentIndex=( fragmentCount=0 );
                if (( qbu != null && eB() ))
                {
                    try
                    {
                        qbu.tJ();
                    }
                    catch (System.Exception e)
                    {
                        throw (new XOr(( 612 ), ( "Error when closing stream: " + XOr.i(e) )));
                    }
                }
                if (( fromFile ))
                {
                    try
                    {
                        fileStream.tJ();
                    }
                    catch (System.IO.IOException e)
                    {
                        throw (new XOr(611, ( "Error when closing file: " + XOr.i(e) )));
                    }
                }
            }
        }

        /// <summary>
        /// Hook that sends one fragment; empty here.
        /// </summary>
        protected internal virtual void og ( Xqq fragment, long totalLength )
        {
        }

        /// <summary>
        /// Returns -1 for an unknown total and 100 when the position equals the total. At zero
        /// bytes it returns 100 only for a zero total in a running state (2 or 4), else 0.
        /// Otherwise it gives the truncated percent, e.g. 150 of 400 gives 37.
        /// </summary>
        private int GetProgressPercent (  )
        {
            long transferred = this.progressBase + ( progressCurrent );
            if (( progressTotal == -1 ))
                return ( -1 );
            if (( transferred == 0 ))
            {
                if (( progressTotal == 0 && ( ( progressState == 2 ) || ( progressState == 4 ) ) ))
                    return ( 100 );
                else
                    return ( 0 );
            }
            else if (( transferred == progressTotal ))
                return ( 100 );
            else
            {
                return ( ( ( int ) ( ( ( ( transferred ) / ( ( double ) progressTotal ) ) * ( ( double ) 100 ) )) ) );
            }
        }

        /// <summary>
        /// Arms download progress (state 3). Example: qbq 1000 and total 5000 give base 1000 and
        /// total 5000 when ProgressAbsolute, else base 0 and total 4000. A negative total stays -1
        /// and is resolved in UpdateProgress.
        /// </summary>
        protected internal void JQ ( long total )
        {
            bF();
            this.progressBase=( ( qbo ) ? ( qbq ) : ( ( long ) 0 ) );
            progressCurrent=( ( ( long ) 0 ) );
            if (( total >= 0 ))
            {
                progressTotal=( total );
                if (( !( qbo ) ))
                    progressTotal=( progressTotal - qbq );
            }
            progressState=3;
        }

        /// <summary>
        /// Arms upload progress (state 1) only at the outermost call; nested calls just deepen
        /// progressDepth, so only the matching outermost bF fully resets.
        /// </summary>
        protected internal void Jx ( long total )
        {
            if (( progressDepth == 0 ))
            {
                bF();
                progressDepth++;
                this.progressBase=( ( ( qbo ) ? ( qbq ) : ( ( long ) 0 ) ) );
                progressCurrent=( ( ( long ) 0 ) );
                progressTotal=total;
                if (( !( qbo ) ))
                    progressTotal=( ( progressTotal ) - qbq );
                progressState=1;
            }
            else
                progressDepth++;
        }

        /// <summary>
        /// Throttles events: -1 and 100 always fire, others only after rising by at least
        /// ProgressStep. lastProgressPercent starts at -1, so with step 1 the first 0 percent
        /// fires.
        /// </summary>
        private void ReportProgress ( int direction )
        {
            int percent = GetProgressPercent(  );
            if (( percent != -1 && percent != 100 ))
            {
                if (( percent - lastProgressPercent >= I ))
                {
                    lastProgressPercent=percent;
                    FireProgress(direction, this.progressBase + progressCurrent, progressTotal, lastProgressPercent);
                }
            }
            else
            {
                lastProgressPercent=percent;
                FireProgress(direction, this.progressBase + progressCurrent, progressTotal, lastProgressPercent);
            }
        }

        protected internal void bF (  )
        {
            ResetProgress(false);
        }

        /// <summary>
        /// A forced reset, or the depth dropping to 0 or below, idles progress and marks every
        /// total and position as unknown.
        /// </summary>
        private void ResetProgress ( bool force )
        {
            progressDepth--;
            if (( ( force || !( progressDepth > 0 ) ) ))
            {
                progressDepth=0;
                progressState=0;
                progressTotal=progressCurrent=progressBase=( ( long ) -1 );
                lastProgressPercent=( ( int ) -1 );
            }
        }

        /// <summary>
        /// Advances progress. bytes is -1 from FireStartTransfer, -2 from FireEndTransfer, or the
        /// running count from FireTransfer. Upload states 1 and 2 accept only direction 0, and
        /// download states 3 and 4 only direction 1.
        /// </summary>
        private void UpdateProgress ( int direction, long bytes )
        {
            if (( progressState == 0 || !( progressState > 2 || direction == 0 ) || ( progressState >= 3 && direction != 1 ) ))
                return ;
            switch (progressState)
            {
                case 1:
                    try
                    {
                        ReportProgress(direction);
                    }
                    finally
                    {
                        progressState=2;
                    }
                    break;
                case 2:
                    if (( bytes == -1 ))
                        return ;
                    if (( bytes == -2 ))
                    {
                        if (( ( this.progressBase + progressCurrent == progressTotal ) ))
                        {
                            bytes=( ( ( long ) 0 ) );
                        }
                        else
                        {
                            // A partial end (one fragment finished) folds the count into the base,
                            // so the next fragment's counts, which restart at 0, add on top.
                            // Example: base 0 and current 10 MiB become base 10 MiB and current 0.
                            this.progressBase=( this.progressBase + progressCurrent );
                            progressCurrent=( ( ( long ) 0 ) );
                            break;
                        }
                    }
                    else if (( ( ( long ) ( this.progressBase + bytes ) > progressTotal ) ))
                    {
                        // Counts are clamped so base plus current never exceeds the total.
                        bytes=( ( progressTotal - this.progressBase ) );
                    }
                    if (( bytes >= 0 ))
                        progressCurrent=( bytes );
                    try
                    {
                        ReportProgress(direction);
                    }
                    finally
                    {
                        // Reaching the total ends tracking with a forced reset, whatever the
                        // nesting depth.
                        if (( ( this.progressBase + progressCurrent == progressTotal ) ))
                            ResetProgress(true);
                    }
                    break;
                case 3:
                    if (( progressTotal < 0 ))
                    {
                        // A total still unknown at download start is taken from pnr[1].u, shifted
                        // by StartByte when absolute, except when base.e() and base.n() are both
                        // 2, where it stays unknown.
                        if (( base.e() == 2 && base.n() == 2 ))
                        {
                            progressTotal=( ( long ) -1 );
                        }
                        else
                        {
                            progressTotal=pnr[1].u;
                            if (( qbo ))
                                progressTotal=( ( progressTotal + qbq ) );
                        }
                    }
                    try
                    {
                        ReportProgress(direction);
                    }
                    finally
                    {
                        progressState=4;
                    }
                    break;
                case 4:
                    if (( bytes == -2 ))
                    {
                        if (( ( this.progressBase + progressCurrent == progressTotal ) ))
                        {
                            bytes=( ( ( long ) 0 ) );
                        }
                        else if (( progressTotal == -1 ))
                        {
                            // Ending a download with an unknown total just stops tracking without
                            // a final event.
                            ResetProgress(true);
                            break;
                        }
                    }
                    if (( bytes >= 0 ))
                        progressCurrent=( bytes );
                    try
                    {
                        ReportProgress(direction);
                    }
                    finally
                    {
                        if (( ( this.progressBase + progressCurrent == progressTotal ) ))
                            ResetProgress(true);
                    }
                    break;
            }
        }

        protected internal void k ( System.String name, int code, System.String text )
        {
            W(name, code, text, true);
        }

        protected internal void W ( System.String name, int code, System.String text, bool notify )
        {
            // The text is converted by the f codec, which Reset sets to utf-8, and sent to sm with
            // -1 as p3.
            this.sm(name, code, ( ((XOh)this).f.W(text) ), -1, notify);
        }

        /// <summary>
        /// Clears both parameter lists and the base's targets. The base stream is detached before
        /// FinishDecryptStream completes it.
        /// </summary>
        protected internal virtual void Nh (  )
        {
            g.Clear();
            qbv.Clear();
            base.W((""));
            this.U((""));
            YtF stream = base.i(  );
            base.r(( ( YtF ) null ) );
            base.U(( ( YtF ) null ));
            FinishDecryptStream(stream);
        }

        protected internal void Ji ( XOs result )
        {
            byte[] body = Uv();
            // A leading UTF-8 byte order mark (E) is skipped before the body is converted to text.
            if (( ( ( XOq.S(body, E) ) ) ))
                result.p(( ((XOh)this).f.O(body, E.Length, ( body.Length - E.Length )) ));
            else
                result.p(( ((XOh)this).f.f(body) ));
        }

        protected internal virtual void NI (  )
        {
        }

        protected internal void JG ( Xqq data )
        {
            data.U(Uv());
        }

        /// <summary>
        /// Sends the request. PATCH and MOVE are sent as action 5 with the verb overridden through
        /// iU, which is always cleared afterwards. If the request throws but a body came back, and
        /// the error is neither 301 nor 201, NP handles the body instead of the throw.
        /// parseResponse then passes the body to NF.
        /// </summary>
        protected internal void U ( int action, bool parseResponse )
        {
            XOr error = null;
            try
            {
                try
                {
                    if (( action == 7 ))
                    {
                        iU(("PATCH"));
                        action=5;
                    }
                    else if (( action == 8 ))
                    {
                        iU(("MOVE"));
                        action=5;
                    }
                    pL(action);
                }
                catch (XOr e)
                {
                    error=e;
                }
            }
            finally
            {
                iU((""));
            }
            XOs response = new XOs();
            if (( error != null ))
            {
                Ji(response);
                if (( ( ( ( response.V() > 0 && ( ( error.i(  ) ) != 301 ) ) && !( ( error.i(  ) ) == 201 ) ) ) ))
                {
                    NP(response);
                }
                else
                {
                    // HEAD failures call the NI hook before the error is rethrown.
                    if (( action == 3 ))
                    {
                        NI();
                    }
                    throw ( error );
                }
            }
            if (( parseResponse ))
            {
                Ji(response);
                NF(response);
            }
        }

        private void AppendRawRequest ( XOs result )
        {
            if (( !( Mf() ) ))
                throw (new XOr(( 602 ), ( "You must set TransferredRequest to ON first." )));
            // Request text is plw, when present, followed by plx's content, both passed through
            // XOV.JQ.
            result.b(( ( ( plw != null ) ? ( XOV.JQ(plw) ) : ( "" ) ) + XOV.JQ(plx.Q()) ) );
        }

        private void AppendRawResponse ( XOs result )
        {
            if (( !( Mf() ) ))
                throw (new XOr(( 602 ), ( "You must set TransferredRequest to ON first." )));
            // Response text is the status line, a CRLF, the headers, another CRLF, then the body.
            result.b(( ( ( Mp() + "\r\n" ) + this.UO() + "\r\n" ) + XOV.Jx(Uv()) ) );
        }

        /// <summary>
        /// Returns the value of the first response header that matches name, or "" when none does.
        /// </summary>
        protected internal System.String JL ( System.String name )
        {
            YtB headers = UA();
            for (int index = 0; index < headers.Count; index++)
            {
                XCC header = ( ( XCC ) headers[index] );
                if (( header.b(name) ))
                    return ( header.Y(  ) );
            }
            return "";
        }

        /// <summary>
        /// Appends this exchange to the raw buffers only while Mf() is on. Text keeps building up
        /// until bS clears it, and any error while recording is ignored.
        /// </summary>
        protected internal void bj (  )
        {
            if (( !( Mf() ) ))
                return ;
            try
            {
                if(qbw) qbp.b(( "*********BEGIN REQUEST*********\r\n" ));
                AppendRawRequest(qbp);
                if(qbw) {
                    qbp.b(( "\r\n*********END REQUEST*********\r\n" ));
                    P.b(( "*********BEGIN RESPONSE*********\r\n" ));
                }
                AppendRawResponse(P);
                if(qbw) P.b(( "\r\n*********END RESPONSE*********\r\n" ));
            }
            catch (System.Exception)
            {
            }
        }

        protected internal void bS (  )
        {
            qbp.d();
            P.d();
        }

        protected internal void b ( System.String name, System.String value )
        {
            // Adds to g, where a repeated name adds another entry instead of replacing.
            Q(g, name, value, true);
        }

        protected internal void r ( System.String name, int value )
        {
            YEp param = new YEp();
            param.Q(name);
            param.U(value);
            AddParameter(g, param, true);
        }

        protected internal void e ( System.String name, long value )
        {
            YEp param = new YEp();
            param.Q(name);
            param.O(value);
            AddParameter(g, param, true);
        }

        /// <summary>
        /// Skips null or empty values, so only set values become parameters.
        /// </summary>
        protected internal void Q ( System.String name, System.String value )
        {
            if (( value != null && ( ( ((XOh)this).X(value) ) > 0 ) ))
            {
                b(name, value);
            }
        }

        protected internal void Y ( System.String name, int value )
        {
            YEp param = new YEp();
            param.Q(name);
            param.U(value);
            AddParameter(qbv, param, false);
        }

        protected internal void V ( System.String name, long value )
        {
            YEp param = new YEp();
            param.Q(name);
            param.O(value);
            AddParameter(qbv, param, false);
        }

        /// <summary>
        /// Adds to qbv, where a repeated name overwrites the earlier value.
        /// </summary>
        protected internal void M ( System.String name, System.String value )
        {
            Q(qbv, name, value, false);
        }

        protected internal void Q ( YtB list, System.String name, System.String value, bool allowDuplicate )
        {
            YEp param = new YEp();
            param.Q(name);
            param.M(value);
            AddParameter(list, param, allowDuplicate);
        }

        /// <summary>
        /// Parameters with an empty name are dropped. When duplicates are not allowed, an existing
        /// entry with the same name gets the new value in place, so list order is kept.
        /// </summary>
        private void AddParameter ( YtB list, YEp param, bool allowDuplicate )
        {
            if (( ( ((XOh)this).X(param.d(  )) ) == 0 ))
                return ;
            int index = ( ( allowDuplicate ) ? ( ( -1 ) ) : ( f(list, param.d(  )) ) );
            if (( index >= 0 ))
                ( ( YEp ) list[index] ).M(param.T(  ));
            else
                list.Add(param);
        }

        protected internal void Q ( bool condition, System.String name, int value )
        {
            if (( condition ))
                this.Y(name, value);
        }

        protected internal void j ( bool condition, System.String name, System.String value )
        {
            if (( condition ))
                M(name, value);
        }

        protected internal void p ( System.String name, System.String value )
        {
            // Adds to qbv only when the value is non-null and non-empty.
            j(( ( value!=null && ( ((XOh)this).X(value) ) > 0 ) ), name, value);
        }

        protected internal bool G ( YtB list, System.String name )
        {
            return ( f(list, name) ) >= 0;
        }

        /// <summary>
        /// Index of the first parameter whose name matches (r() returning 0), or -1.
        /// </summary>
        protected internal int f ( YtB list, System.String name )
        {
            for (int index = 0; index < list.Count; index++)
            {
                YEp param = ( ( YEp ) list[index] );
                if (( ( r(name, param.d()) ) == 0 ))
                {
                    return index;
                }
            }
            return -1;
        }

        /// <summary>
        /// True only when every bit of flag is set: flags 6 with flag 2 is true, with flag 3 false.
        /// </summary>
        protected internal bool Wa ( int flags, int flag )
        {
            return ( ( ( flags & flag ) ) == flag );
        }

        protected internal void Jk ( XOs result )
        {
            result.p(XOV.S());
        }

        /// <summary>
        /// Joins items with separator into result; an empty list leaves result empty.
        /// </summary>
        protected internal void S ( XOK items, System.String separator, XOs result )
        {
            result.d(  );
            if (( items.b(  ) == 0 ))
                return ;
            for (int index = 0; index < items.b(  ); index++)
            {
                if (( index > 0 ))
                {
                    result.b(separator);
                }
                result.b(items.p(index));
            }
        }

        protected internal void p ( System.String text, System.String separator, XOK items )
        {
            f(text, separator, items, true, false, false);
        }

        /// <summary>
        /// Splits text into items. With trim set, each piece is trimmed and then skipped if empty,
        /// unless keepEmpty. A piece already in items is skipped unless allowDuplicates. Example:
        /// "a, b,,a" split on "," with the p() defaults gives a and b.
        /// </summary>
        protected internal void f ( System.String text, System.String separator, XOK items, bool trim, bool keepEmpty, bool allowDuplicates )
        {
            if (( ( ((XOh)this).X(text) ) == 0 ))
                return ;
            Xqz tokenizer = new Xqz(text, separator, false);
            tokenizer.f(!( keepEmpty ));
            items.W(  );
            XOs item = new XOs();
            while (( tokenizer.H() ))
            {
                item.p(tokenizer.W(  ));
                if (( trim ))
                {
                    item.i(  );
                    if (( !( keepEmpty ) && ( item.V() == 0 ) ))
                    {
                        continue;
                    }
                }
                if (( ( ( allowDuplicates || ( ( items.M(item.f()) ) < 0 ) ) ) ))
                    items.i(item.f());
            }
        }

        /// <summary>
        /// Normalises a separated list: "a, b,,a" with "," becomes "a,b". Empty text leaves result
        /// untouched.
        /// </summary>
        protected internal void e ( System.String text, System.String separator, XOs result )
        {
            if (( ( ((XOh)this).X(text) ) == 0 ))
                return ;
            XOK items = new XOK();
            p(text, separator, items);
            S(items, separator, result);
        }

        /// <summary>
        /// Splits a path. With splitFirst a leading "/" is dropped and the split is at the first
        /// "/", so "/bucket/dir/file" gives folder "bucket" and name "dir/file". Otherwise it
        /// splits at the last "/", so "dir/sub/f.txt" gives "dir/sub" and "f.txt", and a path with
        /// no "/" becomes the name with an empty folder.
        /// </summary>
        public static void U ( System.String path, XOs folder, XOs name, bool splitFirst )
        {
            folder.p(path);
            if (( splitFirst && ( folder.bW(("/")) ) ))
            {
                folder.bu(1);
            }
            int index = ( splitFirst ? ( folder.bk(("/")) ) : ( folder.bo(("/")) ) );
            if (( index > -1 ))
            {
                // A trailing "/" leaves name unchanged and only trims the folder.
                if (( index < ( folder.V() - 1 ) ))
                {
                    name.p(folder.be(( index + 1 )));
                }
                folder.e(0, index);
            }
            else if (( !( splitFirst ) ))
            {
                name.p(folder.f());
                folder.p("");
            }
        }

        protected internal void WW ( System.String value, System.String message )
        {
            M(value, message, false);
        }

        /// <summary>
        /// Requires a non-empty value: missing gives error 604, otherwise 202.
        /// </summary>
        protected internal void M ( System.String value, System.String message, bool missing )
        {
            if (( ( value == null || ( ( ((XOh)this).X(value) ) == 0 ) ) ))
                throw (new XOr(( missing ? ( ( 604 ) ) : ( ( 202 ) ) ), message));
        }

        public override void FireEndTransfer ( int direction )
        {
            if (eventSink != null)
                eventSink.FireEndTransfer(direction);
            // -2 tells UpdateProgress a transfer segment ended.
            this.UpdateProgress(direction, -2);
        }

        public override void FireError ( int code, System.String description )
        {
            if (eventSink != null)
                eventSink.FireError(code, description);
        }

        public virtual void FireFragmentComplete ( int fragment, int fragmentTotal, bool[] interrupt )
        {
        }

        public override void FireHeader ( System.String field, System.String value )
        {
            if (eventSink != null)
                eventSink.FireHeader(field, value);
        }

        public override void FireLog ( int level, System.String message, System.String logType )
        {
            if (eventSink != null)
                eventSink.FireLog(level, message, logType);
        }

        public void FireProgress ( int direction, long bytesTransferred, long totalBytes, int percentDone )
        {
            if (eventSink != null)
                eventSink.FireProgress(direction, bytesTransferred, totalBytes, percentDone);
        }

        public override void FireStartTransfer ( int direction )
        {
            if (eventSink != null)
                eventSink.FireStartTransfer(direction);
            // -1 tells UpdateProgress a transfer started without a byte count.
            this.UpdateProgress(direction, -1);
        }

        public override void FireTransfer ( int direction, long bytesTransferred, int percentDone, byte[] text )
        {
            // With AllowTransferEventOnly set, UK() is called before the event is relayed.
            if (this.allowTransferEventOnly)
                this.UK();
            if (eventSink != null)
                eventSink.FireTransfer(direction, bytesTransferred, percentDone, text);
            // The base's running byte count, from U(), drives progress.
            this.UpdateProgress(direction, this.U());
        }

        /// <summary>
        /// UTF-8 byte order mark that Ji strips from response bodies.
        /// </summary>
        public static byte[] E = ( new byte[]{ 0xEF, 0xBB, 0xBF } );
    }
}
