/*
 * Wraps a socket and keeps received bytes in a ring buffer, handing them to the owner as CR/LF
 * lines, delimiter-framed records or size-capped chunks. Subclasses supply connect, close, receive
 * restart and raw send by overriding the virtual methods that throw NotSupportedException here.
 * Incoming bytes enter through W(int) or sw, and both call Ly, which runs ProcessReceived to cut
 * the buffer into pieces and pass each to sy. An optional layer object (ovi) can be installed with
 * LD to take sent and received data, and released with Lx or mq, which keep its state in
 * layerState. N holds the connection state: sx waits for 1, a zero-length read turns any nonzero
 * state into 2, and ProcessReceived ignores data while it is 0.
 */
using cs220J;
using System;
using System.Collections;
using System.Net.Sockets;
using System.Threading;

namespace cs220J
{
    internal abstract class Xsd : XOh, XVK
    {
        /// <summary>
        /// 0 for a synchronous connect and 1 for an asynchronous one, as set by sx; p and b only
        /// signal omw in mode 0.
        /// </summary>
        private int connectMode;
        private bool settingC;

        //Connection to the owner of this socket.
        protected XCK m = null;

        // The blocking socket that this instance owns.
        protected Socket ouc = null;

        // The active socket.
        protected Socket L = null;

        /// <summary>
        /// Cleared on each connect and send; while false, a send with sync false calls z and throws
        /// "Operation would block".
        /// </summary>
        protected bool oud = false;

        /// <summary>
        /// Used as the sync flag by sC and as the Blocking value restored on the socket by mq.
        /// </summary>
        protected bool oue = true;
        /// <summary>
        /// Value recorded by sE and later passed to sZ by Lh.
        /// </summary>
        protected int ouf = 0;

        /// <summary>
        /// Gate for event delivery; ProcessReceived stops dispatching while false, and setters only
        /// reprocess buffered data while true.
        /// </summary>
        protected bool oug = true;
        /// <summary>
        /// Ring buffer of received bytes; ouj is the first unread byte, oul the next free slot and
        /// ouk the scan cursor, all wrapped by V.
        /// </summary>
        protected byte[] ouh = null;
        /// <summary>
        /// Optional reusable output buffer; when set, extractors return it and store the real
        /// length in m.oqz instead of allocating.
        /// </summary>
        protected byte[] oui = null;
        protected int ouj = 0;
        protected int ouk = 0;
        protected int oul = 0;
        /// <summary>
        /// See the overview for the meaning of 0, 1 and 2.
        /// </summary>
        protected int N = 0;
        /// <summary>
        /// Set once received bytes have been stored; LD uses it to decide how the layer gets its
        /// first data.
        /// </summary>
        protected bool oum = false;
        protected bool oun = false;

        protected Thread ouo = null;
        /// <summary>
        /// Error passed to Lg when the connection is torn down.
        /// </summary>
        protected XOr oup = null;
        /// <summary>
        /// Together with our, requests a disconnect once ProcessReceived has drained the buffer.
        /// </summary>
        protected bool ouq = false;
        protected bool our = false;
        protected bool ous = false;
        protected bool ouu = true;
        private bool settingA = false;
        private bool settingB = false;
        private bool lineMode = false;
        /// <summary>
        /// Largest piece handed out before it is cut, used by X and k.
        /// </summary>
        private int maxLineLength = 2048;
        /// <summary>
        /// When above zero, lowers the cut size below maxLineLength.
        /// </summary>
        private int maxReadLength = 0;
        /// <summary>
        /// Terminator (10 or 13) of the last line returned by W, or -1; used to skip the LF of a
        /// CRLF pair.
        /// </summary>
        private int lastLineEnd = -1;
        /// <summary>
        /// Byte counter for the current rate window; CurrentRate resets it to 0 when the window
        /// restarts.
        /// </summary>
        protected long ova = 0;
        /// <summary>
        /// Running total of bytes reported to W(int).
        /// </summary>
        protected long ovb = 0;
        /// <summary>
        /// Bytes-per-second limit enforced by e; zero or below disables throttling.
        /// </summary>
        private long maxRate = 0;
        private long rateStart = 0;
        /// <summary>
        /// Start of the 60-second window after which CurrentRate resets its counters.
        /// </summary>
        protected long ovd = 0;
        /// <summary>
        /// Guard that keeps ProcessReceived from running again while it is already dispatching.
        /// </summary>
        private bool receiving = false;
        /// <summary>
        /// An empty delimiter makes k deliver everything buffered instead of waiting for a
        /// terminator.
        /// </summary>
        private byte[] lineDelimiter = XOh.v;
        private bool closeOnRelease = false;
        private bool abortLayerOnRelease = false;
        /// <summary>
        /// When true, the next W(count) passes the layer bytes at ouh[ouj] rather than from ovj.
        /// </summary>
        protected bool ovg = false;
        /// <summary>
        /// Set when the layer is released; the next W(count) copies leftover ovj bytes into the
        /// ring buffer and clears the layer.
        /// </summary>
        protected bool ovh = false;
        protected XVU ovi = null;
        protected byte[] ovj = null;
        private Hashtable layerState = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="Xsd"/> class. 
        /// </summary>
        /// <param name="m">This socket's owner.</param>
        /// 
        public Xsd(XCK m, Socket s, object lockObj)
            : base(lockObj)
        {
            this.m = m;
            L = s;
            // One slot always stays empty so that ouj == oul means empty, leaving 65536 usable
            // bytes.
            ouh = new byte[65537];
        }

        public override void FD(bool d)
        {
            // References to the owner and socket are dropped before the base disposal runs.
            m = null;
            L = null;
            base.FD(d);
        }

        /// <summary>
        /// Disconnects and replaces the active socket.
        /// </summary>
        public void tA(object s)
        {
            // Disconnects first so the old connection is closed before ouc is cleared and s
            // becomes the active socket.
            sx(false, false);
            ouc = null;
            L = (Socket)s;
        }

        /// <summary>
        /// Accessor for the raw blocking socket.
        /// </summary>
        public object tD()
        {
            return ouc;
        }

        /// <summary>
        /// Enables or disables asynchronous event notifications.
        /// </summary>
        public void LR(bool b)
        {
            lock (omw)
            {
                oug = b;

                // Re-enabling events at once dispatches any data buffered while they were off.
                if (b)
                    Ly();
            }
        }

        public bool ty()
        {
            return settingA;
        }

        public void tR(bool b)
        {
            settingA = b;
        }

        public bool Lt()
        {
            return settingB;
        }

        public void ty(bool b)
        {
            settingB = b;
        }

        public bool LE()
        {
            return lineMode;
        }

        public void tI(bool b)
        {
            lock (omw)
            {
                lineMode = b;
                // Reprocessing lets data already buffered be split again under the new mode.
                if (oug)
                    Ly();
            }
        }

        public byte[] Lu()
        {
            lock (omw)
            {
                return lineDelimiter;
            }
        }

        public void LL(byte[] b)
        {
            lock (omw)
            {
                lineDelimiter = b;
                if (oug)
                    Ly();
            }
        }

        public int LF()
        {
            lock (omw)
            {
                return maxLineLength;
            }
        }

        public void tx(int i)
        {
            lock (omw)
            {
                // The buffer must hold at least one more byte than the limit because one slot
                // stays empty; a limit of 65537 grows it to 65538.
                if (i >= ouh.Length)
                    ouh = new byte[i + 1];
                maxLineLength = i;

                if (oug)
                    Ly();
            }
        }

        public int LD()
        {
            lock (omw)
            {
                return maxReadLength;
            }
        }

        public void Lm(int i)
        {
            lock (omw)
            {
                maxReadLength = i;
                if (oug)
                    Ly();
            }
        }

        public bool Lv()
        {
            return ouq;
        }

        /// <summary>
        /// Every new value of ouq also clears our, so a drain-close needs our to be set again.
        /// </summary>
        public void LA(bool b)
        {
            our = false;
            ouq = b;
        }

        public bool Lg()
        {
            return ous;
        }

        public void LN(bool b)
        {
            ous = b;
        }

        public int LZ()
        {
            return ouf;
        }

        public bool Lo()
        {
            return settingC;
        }

        public void tv(bool b)
        {
            settingC = b;
        }

        public long Lq()
        {
            return maxRate;
        }

        public void tu(long ms)
        {
            maxRate = ms;
        }

        public bool Ls()
        {
            return ouu;
        }

        public void tD(bool b)
        {
            ouu = b;
        }

        public Hashtable b()
        {
            // With a layer attached its current state is fetched fresh; otherwise the value saved
            // at release is returned.
            if (ovi != null)
                layerState = ovi.AK();
            return layerState;
        }
        #region public methods

        /// <summary>
        /// Processes the data that has been received.
        /// </summary>
        public void Ly()
        {
            ProcessReceived(true);
        }

        /// <summary>
        /// Connects (if on=true) or disconnects (if on=false) this socket.
        /// </summary>
        public void sx(bool on, bool synchronous)
        {
            if (on)
            {
                // p and b check this mode to decide whether to signal waiters and record the error
                // in m.oms.
                connectMode = synchronous ? 0 : 1;
                oud = false;
                try
                {
                    mP();
                    if (connectMode == 0)
                        while (!j())
                        {
                            if (ouc == null)
                                throw new XOr(1120, "Connection dropped by remote host.");
                            m.ts();
                        }
                }
                catch (XOr ex)
                {
                    // The close callback is only owed when the peer had already ended the stream
                    // and unread data was still buffered; S then runs in any case.
                    bool doClose = N == 2 && Q();
                    S();
                    if (doClose)
                        Lg(oup);
                    throw ex;
                }
            }
            else
            {
                // Disconnecting an unconnected socket does nothing, so Lg is not raised twice.
                if (ouc == null)
                    return;
                S();
                Lg(oup);
            }
        }

        /// <summary>
        /// Sends data to the connected socket.
        /// </summary>
        /// <param name="data">Data to send.</param>
        public void Lu(byte[] data)
        {
            sC(data, 0, data.Length);
        }

        /// <summary>
        /// Sends a portion of a <see cref="byte"/> array to the connected socket.
        /// </summary>
        /// <param name="data"><see cref="byte"/> array to send.</param>
        /// <param name="offset">Location in the array where the sending should start.</param>
        /// <param name="count">Number of bytes to send.</param>
        public void sC(byte[] data, int offset, int count)
        {
            // Only the connected check is locked; the send itself runs outside omw.
            lock (omw)
            {
                if (ouc == null)
                    throw new XOr(1117, "Action impossible while not connected.");
            }
            U(data, offset, count, 1, oue);
        }

        /// <summary>
        /// Sends a portion of a <see cref="byte"/> array to the connected socket.
        /// </summary>
        /// <param name="data"><see cref="byte"/> array to send.</param>
        /// <param name="offset">Location in the array where the sending should start.</param>
        /// <param name="count">Number of bytes to send.</param>
        /// <param name="opcode">Opcode to trace.</param>
        public void sP(byte[] data, int offset, int count, int opcode)
        {
            U(data, offset, count, opcode, true);
        }

        public void U(byte[] data, int offset, int count, int opcode, bool sync)
        {
            lock (omw)
            {
                // A send with sync false is refused unless the socket was marked writable since
                // the last send.
                if (!oud && !sync)
                {
                    z();
                    throw new XOr(135, "Operation would block.");
                }

                oud = false;
            }

            // Outgoing bytes are passed to m.i with 0 before sending, matching the 1 used for
            // incoming data.
            m.i(0, data, offset, count);

            // An attached layer takes the data instead of the subclass send.
            if (ovi != null)
                ovi.sL(data, offset, count, opcode);
            else
                sP(data, offset, count, opcode, sync);
        }

        /// <summary>
        /// Copies count bytes starting at ouj into data, in two parts when the range wraps; e.g.
        /// capacity 10, ouj 8, count 4 copies ouh[8..9] and then ouh[0..1].
        /// </summary>
        protected void T(byte[] data, int count)
        {
            if (oul > ouj)
            {
                Array.Copy(ouh, ouj, data, 0, count);
            } 
            else
            {
                if (ouj + count <= ouh.Length)
                {
                    Array.Copy(ouh, ouj, data, 0, count);
                } 
                else
                {
                    Array.Copy(ouh, ouj, data, 0, ouh.Length - ouj);
                    int len = count - (ouh.Length - ouj);
                    Array.Copy(ouh, 0, data, ouh.Length - ouj, len);
                }
            }
        }

        /// <summary>
        /// Moves ouk forward one byte at a time, testing at each spot whether the delimiter starts
        /// there and whether the piece has reached the limit. On a match it returns the bytes
        /// before the delimiter and leaves ouk past it: with ouj 0, data "ab\r\n" and delimiter
        /// "\r\n", the match is at 2, j becomes 4 and count is 4 - 0 - 2 = 2. It returns null when
        /// neither happens before the buffered data runs out, keeping ouk so the next call resumes
        /// there.
        /// </summary>
        protected byte[] X(byte[] delimiter, ref bool delimFound)
        {
            int pos = ouk;
            int iter = 0;
            int len = delimiter.Length;
            byte[] data = null;
            int limit = LF();

            if (LD() > 0)
                limit = Math.Min(LD(), limit);

            // The first pass tests ouk itself (offset 0); later passes step by one, and U stops
            // the loop once fewer than len bytes remain.
            for (; (pos = U(ouk, iter, len)) != -1; iter = 1)
            {
                ouk = pos;

                // The limit is tested before the delimiter, so a piece reaching the limit is cut
                // there with delimFound left false.
                if (limit > 0 && V(ouk, -ouj) == limit)
                {
                    if (oui != null)
                    {
                        data = oui;
                        m.oqz = limit;
                    }
                    else data = new byte[limit];
                    T(data, limit);

                    break;
                }
                int j = ouk;
                int k = 0;
                while (k < len && ouh[j] == delimiter[k])
                {
                    j = V(j, 1);
                    k++;
                }

                if (k == len)
                {
                    int count = V(j, -ouj) - len;
                    if (oui != null)
                    {
                        data = oui;
                        m.oqz = count;
                    }
                    else data = new byte[count];
                    T(data, count);
                    ouk = j;
                    delimFound = true;

                    break;
                }
            }
            return data;
        }

        /// <summary>
        /// Returns start + offset wrapped, or -1 when fewer than length bytes lie between that spot
        /// and oul; with length 0 it always returns the wrapped spot.
        /// </summary>
        protected int U(int start, int offset, int length)
        {
            int i = V(start, offset);
            return V(oul, -i) >= length ? i : -1;
        }

        /// <summary>
        /// Adds a signed offset and wraps into the ring once, so offsets must stay within one
        /// buffer length; V(a, -b) is the distance from b forward to a.
        /// </summary>
        protected int V(int start, int offset)
        {
            int i = start + offset;
            if (i < 0) i += ouh.Length;
            else if (i >= ouh.Length) i -= ouh.Length;
            return i;
        }

        /// <summary>
        /// Looks for the first CR or LF from ouk and returns the bytes before it: with ouj 0 and
        /// "ab\r", ouk stops at 2, moves to 3, and count is 3 - 0 - 1 = 2. The terminator is noted
        /// in lastLineEnd; null means no terminator has arrived yet.
        /// </summary>
        protected byte[] W()
        {
            int pos = ouk;
            int iter = 0;
            byte[] data = null;

            for (; (pos = U(ouk, iter, 1)) != -1; iter = 1)
            {
                ouk = pos;
                int b = (int)ouh[ouk];

                if (b == 10 || b == 13)
                {
                    ouk = V(ouk, 1);
                    int count = V(ouk, -ouj) - 1;
                    if (oui != null)
                    {
                        data = oui;
                        m.oqz = count;
                    }
                    else data = new byte[count];
                    T(data, count);
                    lastLineEnd = b;
                    break;
                }
            }
            return data;
        }

        /// <summary>
        /// Used when no line or delimiter piece was found: it returns a chunk of exactly limit
        /// bytes once that many are buffered, all buffered bytes when there is no delimiter, and
        /// otherwise null to wait for more data.
        /// </summary>
        protected byte[] k()
        {
            byte[] data;
            int limit = LF();

            if (LD() > 0)
                limit = Math.Min(LD(), limit);

            if (V(oul, -ouj) >= limit)
            {
                if (oui != null)
                {
                    data = oui;
                    m.oqz = limit;
                }
                else data = new byte[limit];
                T(data, limit);
                ouk = V(ouj, limit);

                return data;
            }
            else if (lineDelimiter.Length == 0)
            {
                int count = V(oul, -ouj);
                if (oui != null)
                {
                    data = oui;
                    m.oqz = count;
                }
                else data = new byte[count];
                T(data, count);
                ouk = oul;

                return data;
            }
            else return null;
        }

        /// <summary>
        /// Counts free bytes that can be written from oul without wrapping. With oul &gt;= ouj it
        /// runs to the buffer end, one less when ouj is 0 so the write cannot catch up with the
        /// reader; otherwise it stops one short of ouj.
        /// </summary>
        protected int i()
        {
            int i;
            
            if (oul >= ouj)
            {
                i = ouh.Length - oul;
                if (ouj == 0) i--;
            }
            else
                i = ouj - oul - 1;
            return i;
        }

        protected bool Q()
        {
            return ouj != oul;
        }

        protected bool j()
        {
            lock (omw)
            {
                return N == 1;
            }
        }

        protected void S()
        {
            lock (omw)
            {
                // A layer is stopped with AP only when N is neither 0 nor 2, but its state is kept
                // before it is dropped in any case.
                if (ovi != null)
                {
                    if (N != 0 && N != 2)
                        ovi.AP();
                    layerState = ovi.AK();
                    ovi = null;
                    ovj = null;
                    ovh = ovg = false;
                }
                // mE is the subclass close and runs even without a layer.
                mE();
            }
        }

        protected void p()
        {
            if (connectMode == 0)
                XOj.U(omw);
            m.O(0);
            Lv((XOr)null);

            if (ouc != null)
                mK();
        }

        protected void b(XOr err)
        {
            if (connectMode == 0)
            {
                // Only the first error is kept, so a later failure does not overwrite it.
                if (m.oms == null)
                    m.oms = err;
            }
            Lv(err);
            XOj.U(omw);
        }

        /// <summary>
        /// Throttles by calling m.ts() until CurrentRate falls to maxRate; it returns at once when
        /// throttling is off.
        /// </summary>
        protected void e()
        {
            long r = CurrentRate();

            if (r < 0)
                return;
            for (; r > maxRate; r = CurrentRate())
                m.ts();
        }

        /// <summary>
        /// Records count newly received bytes. With a layer attached the bytes go to the layer and
        /// count is zeroed so the ring buffer is not advanced. A zero or negative count marks a
        /// connected socket as closing (N = 2). Any exception is swallowed so receive handling
        /// carries on.
        /// </summary>
        protected void W(int count)
        {
            try
            {
                if (count > 0)
                {
                    ovb += count;
                    if (ovi != null)
                    {
                        if (ovg)
                        {
                            ovi.su(ouh, ouj, count);
                            ovg = false;
                        }
                        else
                            ovi.su(ovj, 0, count);
                        count = 0;
                    }
                    // After a layer release the next block is taken from ovj into the ring buffer,
                    // or dropped when ovj is null, and the layer fields are cleared.
                    if (ovh)
                    {
                        if (ovj != null)
                            Array.Copy(ovj, 0, ouh, oul, count);
                        else
                            count = 0;
                        ovh = false;
                        layerState = null;
                        ovi = null;
                        ovj = null;
                    }
                    if (ovi == null)
                        m.i(1, ouh, oul, count);
                    oul = V(oul, count);
                    oum = true;
                }
                else
                {
                    if (N != 0) N = 2;
                }

                Ly();

            }
            catch
            {
            }

        }

        /// <summary>
        /// Reads received data with the asynchronous machinery.
        /// </summary>
        /// <remarks>
        /// This function assumes that no receive is currently in progress.
        /// </remarks>
        private void ProcessReceived(bool d)
        {
            // With d false the call can run while N is 0, as LD's path through mo does not depend
            // on it.
            if (d && N == 0)
                return;
            // Reentrant calls and calls from a thread other than the owner's thread o only signal
            // omw and return, so dispatch never nests or runs on two threads.
            if (receiving || (((XCB)m).o != null && !Thread.CurrentThread.Equals(((XCB)m).o)))
            {
                XOj.U(omw);
                return;
            }
            receiving = true;
            try
            {
                Socket old = ouc;
                // Loop stops if a callback replaced ouc, so leftover bytes are not dispatched for
                // a different socket.
                while (old == ouc)
                {
                    if (lastLineEnd != -1)
                    {
                        if (!Q())
                            break;
                        // A line that ended in CR followed by LF makes the LF part of the same
                        // terminator; both ouj and ouk skip it.
                        if (lastLineEnd == '\r' && ouh[ouk] == 10)
                            ouj = ouk = U(ouk, 1, 0);
                        lastLineEnd = -1;
                    }
                    if (!oug)
                        break;
                    if (Q())
                    {
                        byte[] data;
                        if (LE())
                        {
                            data = W();

                            if (data != null)
                            {
                                ouj = ouk;
                                // Before dispatch the owner gets the piece length, from m.oqz when
                                // the shared buffer oui is used.
                                m.O(data == oui ? m.oqz : data.Length);
                                sy(data, true);
                                continue;
                            }
                        }

                        if (lineDelimiter.Length > 0)
                        {
                            bool delimFound = false;
                            data = X(lineDelimiter, ref delimFound);

                            if (data != null)
                            {
                                ouj = ouk;
                                m.O(data == oui ? m.oqz : data.Length);
                                sy(data, delimFound);
                                continue;
                            }
                        }

                        data = k();
                        if (data != null)
                        {
                            ouj = ouk;
                            m.O(data == oui ? m.oqz : data.Length);
                            sy(data, false);
                            continue;
                        }
                    }
                    // Once the peer has closed, bytes that form no complete piece are discarded,
                    // as no more data will complete them.
                    if (d && N == 2)
                        ouj = ouk = oul;
                    break;
                }
            }
            finally
            {
                receiving = false;
                // A requested drain-close happens only after dispatch ends and the buffer is
                // empty.
                if (ouq && our && !Q())
                {
                    our = false;
                    sx(false, false);
                }
            }
            // Teardown after the peer closed waits until every buffered byte has been delivered.
            if (d && N == 2 && !Q())
            {
                S();
                Lg(oup);
                oup = null;
            }

            if (d && N == 1)
                mo();

        }

        /// <summary>
        /// Returns bytes per second over the current window, or -1 when maxRate is off; e.g. ova
        /// 5000 after 2500 ms gives 5000 / 2.5 = 2000.
        /// </summary>
        private long CurrentRate()
        {
            lock (omw)
            {
                long now = Ytd.U();
                if (now - ovd > 60000L) {
                    ovd = rateStart = now;
                    ova = 0L;
                }

                if (maxRate <= 0L)
                    return -1L;

                // Zero elapsed time returns 0 rather than dividing by zero.
                if (now - rateStart <= 0L)
                    return 0L;

                if(ova < 0)
                    ova = 0;

                return (long)(ova / ((now - rateStart) / 1000.0));
            }

        }

        #endregion

        #region protected Methods

        protected virtual bool d() { throw new NotSupportedException(); }

        protected virtual void mP() { throw new NotSupportedException(); }

        protected virtual void mE() { throw new NotSupportedException(); }

        public virtual void mo() { throw new NotSupportedException(); }

        public virtual void sP(byte[] data, int offset, int count, int opcode, bool sync) { throw new NotSupportedException(); }

        public virtual void Lv(XOr err)
        {
            m.HH(err);
        }

        public virtual void Lg(XOr err)
        {
            if (m != null)
                m.HA(err);
        }

        public virtual void sy(byte[] data, bool t)
        {
            m.d(data, t);
        }

        public virtual void FI(XOr err)
        {
            m.Hb(err);
        }

        public virtual void mK()
        {
            m.nF();
        }

        public virtual void z()
        {
            m.nD();
        }

        public virtual void sZ(int opcode, byte[] endpoint)
        {
            m.sh(opcode, endpoint);
        }

        #endregion

        /// <summary>
        /// Pushes bytes into the ring buffer as if received, up to the contiguous free space i(),
        /// and returns how many were taken; with capacity 65537, ouj 0 and oul 65530 only 6 fit, so
        /// callers must resend the rest.
        /// </summary>
        public int sw(byte[] buf, int offset, int count)
        {
            int num = Math.Min(count, i());
            Array.Copy(buf, offset, ouh, oul, num);
            m.i(1, buf, offset, num);
            oul = V(oul, num);
            Ly();
            return num;
        }

        public void sE(byte[] data, int offset, int count, int opcode, int active)
        {
            sP(data, offset, count, opcode, true);
            ouf = active;
        }

        public void Lh(byte[] endpoint)
        {
            sZ(ouf, endpoint);
        }

        public void LI(XOr err)
        {
        }

        public void mF()
        {
        }

        /// <summary>
        /// Called when the layer lets go: the ovh flag makes the next W(count) move leftover ovj
        /// bytes into the ring buffer, and the layer state is saved before the layer is dropped.
        /// </summary>
        public void Lx(bool c)
        {
            lock (omw)
            {
                ovh = true;
                ovg = false;
                if (ovi != null)
                {
                    layerState = ovi.AK();
                    ovi = null;
                }
                XOj.U(omw);
            }
            // With c set and closeOnRelease on, the connection is marked closing after release.
            if (c && closeOnRelease)
                N = 2;
        }

        public void mt()
        {
            m.ts();
        }

        public XVU ms()
        {
            return ovi;
        }

        public void LC(bool s)
        {
            closeOnRelease = s;
        }

        public bool LI()
        {
            return closeOnRelease;
        }

        public void LJ(bool s)
        {
            abortLayerOnRelease = s;
        }

        public bool Lh()
        {
            return abortLayerOnRelease;
        }

        /// <summary>
        /// Installs a layer on a blocking socket with a 20480-byte scratch buffer ovj. If data has
        /// already arrived, receiving is cleared and mo is called at once.
        /// </summary>
        public void LD(XVU p)
        {
            ouc.Blocking = true;
            ovj = new byte[20480];
            ovg = !oum;
            ovh = false;
            ovi = p;
            ovi.mx(this);
            if (oum)
            {
                receiving = false;
                mo();
            }
        }

        public void mq()
        {
            lock (omw)
            {
                if (ovi != null)
                {
                    // With abortLayerOnRelease the layer is stopped with AP; otherwise it is
                    // detached here and its state saved.
                    if (abortLayerOnRelease)
                        ovi.AP();
                    else
                    {
                        layerState = ovi.AK();
                        ovi = null;
                        ovh = true;
                        ovg = false;
                    }
                }
                // Spins on m.ts() while still holding omw until ovi is cleared.
                while (ovi != null)
                    m.ts();
            }
            // The socket is given back the blocking mode held in oue, which LD had forced to
            // blocking.
            if (ouc != null)
                ouc.Blocking = oue;
        }

        public bool Lx()
        {
            return oum;
        }

        public void Lw(bool b)
        {
            oum = b;
        }

    }
}
