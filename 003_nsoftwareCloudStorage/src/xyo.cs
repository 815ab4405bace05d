/*
 * Tracks numbered streams and gives out new stream ids, with per-kind open limits and a record of
 * closed ids. Alongside it are a doubly linked list and a key-sorted list built on it, which back
 * a byte queue and a reassembler that turns data arriving at arbitrary offsets into one in-order
 * run. A JSON component feeds text or a stream into a parser and writes JSON token by token, using
 * a stack of object/array frames to place commas, indentation and the end of output. The last
 * classes decode length-prefixed binary records from an encoded blob, look them up by id and
 * optional name, and hold plain data.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;

namespace cs220J
{
    internal sealed partial class XFm
    {
        /// <summary>
        /// Open streams keyed by their long id, with XFj values; CountOpen casts the enumerated
        /// keys back to long, so only long keys may be stored.
        /// </summary>
        private Hashtable streams;
        /// <summary>
        /// One sequence counter per id kind, indexed by the same value as the id's low two bits
        /// (bit 0 set for non-client-initiated, bit 1 set for unidirectional).
        /// </summary>
        private long[] nextSequence;
        /// <summary>
        /// Ids removed through V or M are appended here and never taken out, so H can still answer
        /// for them later.
        /// </summary>
        private YtB closedIds;
        /// <summary>
        /// All four limits start at 0, and CanOpen needs the open count to be strictly below a
        /// limit, so no stream of any kind can be opened until the matching setter has been called.
        /// </summary>
        private long localBidiLimit;
        private long localUniLimit;
        private long remoteBidiLimit;
        private long remoteUniLimit;

        public XFm(Xjm owner)
        {
            this.streams = new Hashtable();
            this.nextSequence = new long[4];
            this.prx = null;
            this.closedIds = new YtB();
            this.localBidiLimit = 0L;
            this.localUniLimit = 0L;
            this.remoteBidiLimit = 0L;
            this.remoteUniLimit = 0L;
            this.prx = owner;
        }
        /// <summary>
        /// The sequence for this kind is advanced inside NextId before U checks the limit, so when
        /// U refuses with null that id is still used up and the next call returns a higher one.
        /// </summary>
        public XFj b(bool bidirectional, bool clientInitiated)
        {
            long id = this.NextId(bidirectional, clientInitiated);
            return this.U(id);
        }
        /// <summary>
        /// Returns null when CanOpen finds the kind of this id already at its limit, and otherwise
        /// creates the stream and registers it under the id so that W and Q can find it.
        /// </summary>
        public XFj U(long id)
        {
            if (!this.CanOpen(id))
            {
                return null;
            }
            XFj stream = new XFj(this.prx, id);
            XOj.U(this.streams, id, stream);
            return stream;
        }
        public XFj W(long id)
        {
            return (XFj)XOj.i(this.streams, id);
        }
        /// <summary>
        /// Builds a new list of the open stream objects by walking the table's keys, so callers may
        /// close streams while iterating the result.
        /// </summary>
        public YtB Q()
        {
            YtB list = new YtB();
            IEnumerator enumerator = XOj.H(this.streams);
            while (enumerator.MoveNext())
            {
                list.Add(XOj.i(this.streams, enumerator.Current));
            }
            return list;
        }
        /// <summary>
        /// Closing an id that was never open still records it, and closing it twice records it
        /// twice, which is harmless to H.
        /// </summary>
        public void V(long id)
        {
            this.streams.Remove(id);
            this.closedIds.Add(id);
        }
        /// <summary>
        /// Every open id is recorded as closed before the table is emptied, so H reports true for
        /// all of them afterwards.
        /// </summary>
        public void M()
        {
            IEnumerator enumerator = XOj.H(this.streams);
            while (enumerator.MoveNext())
            {
                this.closedIds.Add(enumerator.Current);
            }
            this.streams.Clear();
        }
        /// <summary>
        /// Linear scan over every id ever closed, so the cost grows with the number of closes.
        /// </summary>
        public bool H(long id)
        {
            for (int i = 0; i < this.closedIds.Count; i++)
            {
                long closedId = (long)this.closedIds[i];
                if (closedId == id)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Getters and setters for the four limits; CanOpen decides which one applies to a given id
        /// kind, depending on prx.T().
        /// </summary>
        public long U()
        {
            return this.localBidiLimit;
        }
        public void p(long value)
        {
            this.localBidiLimit = value;
        }
        public long O()
        {
            return this.localUniLimit;
        }
        public void Q(long value)
        {
            this.localUniLimit = value;
        }
        public long f()
        {
            return this.remoteBidiLimit;
        }
        public void O(long value)
        {
            this.remoteBidiLimit = value;
        }
        public long c()
        {
            return this.remoteUniLimit;
        }
        public void i(long value)
        {
            this.remoteUniLimit = value;
        }
        /// <summary>
        /// Picks the limit from the id's low two bits. With prx.T() true, kinds 0 and 2 use the
        /// remote bidirectional and unidirectional limits and kinds 1 and 3 use the local ones;
        /// with it false the pairing is reversed. Example: id 7 has kind 3; with T() true and
        /// localUniLimit 2, two open kind-3 streams make 2 &lt; 2 false, so the open is refused.
        /// </summary>
        private bool CanOpen(long id)
        {
            int kind = (int)(id & 3L);
            int count = this.CountOpen(kind);
            long limit = 0L;
            if (kind == 0)
            {
                limit = this.prx.T() ? this.f() : this.U();
            }
            else if (kind == 1)
            {
                limit = this.prx.T() ? this.U() : this.f();
            }
            else if (kind == 2)
            {
                limit = this.prx.T() ? this.c() : this.O();
            }
            else
            {
                limit = this.prx.T() ? this.O() : this.c();
            }
            return count < limit;
        }
        /// <summary>
        /// Counts open ids that share the given low two bits; it scans the whole table on each
        /// call.
        /// </summary>
        private int CountOpen(int kind)
        {
            int count = 0;
            IEnumerator enumerator = XOj.H(this.streams);
            while (enumerator.MoveNext())
            {
                long id = (long)enumerator.Current;
                if ((id & 3L) == kind)
                {
                    count++;
                }
            }
            return count;
        }
        /// <summary>
        /// Builds the id as sequence times four plus the kind bits. Example: the third non-client
        /// unidirectional stream has type 3 and sequence 2, so 2 &lt;&lt; 2 = 8, then +1 and +2
        /// give 11, whose low bits are 3 again.
        /// </summary>
        private long NextId(bool bidirectional, bool clientInitiated)
        {
            int type = (clientInitiated ? 0 : 1) + (bidirectional ? 0 : 2);
            // Masking with long.MaxValue clears the sign bit, so a shift that overflows into it
            // still produces a non-negative id.
            long id = this.nextSequence[type] << 2 & long.MaxValue;
            if (!clientInitiated)
            {
                id += 1L;
            }
            if (!bidirectional)
            {
                id += 2L;
            }
            this.nextSequence[type] += 1L;
            return id;
        }
    }
    /// <summary>
    /// Static helpers sharing one Random instance: a bounded random integer and an uppercase hex
    /// encoder.
    /// </summary>
    internal sealed class XFF
    {
        public static int b(int max)
        {
            return XFF.random.Next(0, max);
        }
        /// <summary>
        /// Each byte becomes two uppercase digits, high nibble first. Example: bytes 0x0A and 0xFF
        /// give "0AFF"; an empty array gives an empty string.
        /// </summary>
        public static string W(byte[] data)
        {
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < data.Length; i++)
            {
                stringBuilder.Append(XFF.hexDigits[(data[i] & 255) >> 4]);
                stringBuilder.Append(XFF.hexDigits[data[i] & 15]);
            }
            return stringBuilder.ToString();
        }
        private static char[] hexDigits = new char[]
        {
            '0', '1', '2', '3', '4', '5', '6', '7', '8', '9',
            'A', 'B', 'C', 'D', 'E', 'F'
        };
        private static Random random = new Random();
    }
    internal sealed class XFq
    {
        public XFq.rIo U()
        {
            return this.head;
        }
        public XFq.rIo W()
        {
            return this.tail;
        }
        public bool V()
        {
            return this.head == null;
        }
        /// <summary>
        /// Appends at the tail. When the list is empty the new node becomes both head and tail;
        /// otherwise this delegates to X after the current tail.
        /// </summary>
        public XFq.rIo W(object value)
        {
            if (this.tail == null)
            {
                this.head = new XFq.rIo(value);
                this.tail = this.head;
                return this.head;
            }
            return this.X(this.tail, value);
        }
        /// <summary>
        /// Inserts a new node before the given node, which must already be in a non-empty list. On
        /// an empty list head and tail are null, so the head branch would dereference a null tail,
        /// which is why XFz uses W for its first node.
        /// </summary>
        public XFq.rIo f(XFq.rIo node, object value)
        {
            XFq.rIo added = new XFq.rIo(value);
            if (node == this.head)
            {
                if (this.head == this.tail)
                {
                    this.head = added;
                    this.head.R = this.tail;
                    this.tail.F = this.head;
                }
                else
                {
                    this.head.F = added;
                    added.R = this.head;
                    this.head = added;
                }
            }
            else
            {
                // Middle case: the node has a previous neighbour, and the new node is linked
                // between that neighbour and the node in both directions.
                XFq.rIo previous = node.F;
                added.R = node;
                node.F = added;
                previous.R = added;
                added.F = previous;
            }
            return added;
        }
        /// <summary>
        /// Inserts a new node after the given node, which must be in the list. The single-node case
        /// relinks head and tail; a middle node gets its R neighbour's back link updated.
        /// </summary>
        public XFq.rIo X(XFq.rIo node, object value)
        {
            XFq.rIo added = new XFq.rIo(value);
            if (node == this.tail)
            {
                if (this.head == this.tail)
                {
                    this.tail = added;
                    this.head.R = this.tail;
                    this.tail.F = this.head;
                }
                else
                {
                    this.tail.R = added;
                    added.F = this.tail;
                    this.tail = added;
                }
            }
            else
            {
                XFq.rIo next = node.R;
                node.R = added;
                added.F = node;
                added.R = next;
                next.F = added;
            }
            return added;
        }
        /// <summary>
        /// Unlinks the node, fixing head or tail when the node is at an end (emptying the list when
        /// it was the only node), and returns its stored value.
        /// </summary>
        public object i(XFq.rIo node)
        {
            if (node == this.head)
            {
                this.head = this.head.R;
                if (this.head == null)
                {
                    this.tail = null;
                }
                else
                {
                    this.head.F = null;
                }
            }
            else if (node == this.tail)
            {
                this.tail = node.F;
                if (this.tail == null)
                {
                    this.head = null;
                }
                else
                {
                    this.tail.R = null;
                }
            }
            else
            {
                XFq.rIo previous = node.F;
                XFq.rIo next = node.R;
                previous.R = next;
                next.F = previous;
            }
            // The removed node's links are cleared so it no longer points back into the list.
            node.F = node.R = null;
            return node.B;
        }
        /// <summary>
        /// Removes nodes from the front until the given node is the head. If the node is not in the
        /// list, every node is removed.
        /// </summary>
        public void a(XFq.rIo node)
        {
            while (this.head != null && this.head != node)
            {
                this.i(this.head);
            }
        }
        /// <summary>
        /// Splices out the range from first to last in one step, relinking the neighbours on each
        /// side. The removed nodes keep their own F and R links, and when the range is the whole
        /// list, head and tail both become null.
        /// </summary>
        public void d(XFq.rIo first, XFq.rIo last)
        {
            if (this.head == first)
            {
                this.head = last.R;
            }
            if (this.tail == last)
            {
                this.tail = first.F;
            }
            if (first.F != null)
            {
                first.F.R = last.R;
            }
            if (last.R != null)
            {
                last.R.F = first.F;
            }
        }
        public void H()
        {
            this.head = null;
            this.tail = null;
        }
        public YtB p()
        {
            YtB list = new YtB();
            for (XFq.rIo node = this.head; node != null; node = node.R)
            {
                list.Add(node.B);
            }
            return list;
        }
        private XFq.rIo head = null;
        private XFq.rIo tail = null;
        /// <summary>
        /// List node: F is the previous node, R the next, B the stored value, and G an extra slot
        /// that XFz uses for the sort key.
        /// </summary>
        internal sealed class rIo
        {
            public rIo(object value)
            {
                this.B = value;
            }
            public XFq.rIo F = null;
            public XFq.rIo R = null;
            public object B = null;
            public object G = null;
        }
    }
    /// <summary>
    /// A list kept in ascending order of the long key held in each node's G slot, built on XFq.
    /// </summary>
    internal sealed class XFz
    {
        public XFq.rIo G()
        {
            return this.list.U();
        }
        public bool V()
        {
            return this.list.V();
        }
        /// <summary>
        /// Walks back from the tail to the last node with a smaller key and inserts after it, so a
        /// new key sorts in front of existing equal keys. Example: keys 10, 20, 30 and a new 20:
        /// the walk passes 30 and 20, stops at 10, and gives 10, 20(new), 20, 30.
        /// </summary>
        public XFq.rIo M(long key, object value)
        {
            XFq.rIo node = this.list.W();
            while (node != null)
            {
                long nodeKey = (long)node.G;
                if (nodeKey < key)
                {
                    break;
                }
                node = node.F;
            }
            XFq.rIo result;
            if (node == null)
            {
                // No smaller key exists: an empty list is started with W, since f needs an
                // existing head; otherwise the node goes before the head.
                result = this.list.V() ? this.list.W(value) : this.list.f(this.list.U(), value);
            }
            else
            {
                result = this.list.X(node, value);
            }
            result.G = key;
            return result;
        }
        public object M(XFq.rIo node)
        {
            return this.list.i(node);
        }
        public void l(XFq.rIo node)
        {
            this.list.a(node);
        }
        public void l(XFq.rIo first, XFq.rIo last)
        {
            this.list.d(first, last);
        }
        public void f()
        {
            this.list.H();
        }
        public YtB d()
        {
            return this.list.p();
        }
        private XFq list = new XFq();
    }
    /// <summary>
    /// FIFO byte queue kept as a list of copied chunks, each with its own read position, plus a
    /// running count of unread bytes.
    /// </summary>
    internal sealed class XqE
    {
        public int a()
        {
            return this.available;
        }
        /// <summary>
        /// Takes up to count bytes from the front, removing chunks as they are used up. Example:
        /// chunks of 5 and 3 unread bytes and count 6: all 5 bytes are taken and the first chunk
        /// removed, then 1 byte from the second chunk moves its position to 1, and available drops
        /// from 8 to 2.
        /// </summary>
        public byte[] G(int count)
        {
            int remaining = count;
            this.buffer.W();
            XFq.rIo node = this.chunks.U();
            while (remaining > 0 && node != null)
            {
                XqE.rIe chunk = (XqE.rIe)node.B;
                int taken = Math.Min(chunk.T.Length - chunk.W, remaining);
                this.buffer.V(chunk.T, chunk.W, chunk.W + taken);
                chunk.W += taken;
                remaining -= taken;
                if (chunk.W == chunk.T.Length)
                {
                    XFq.rIo consumed = node;
                    node = node.R;
                    this.chunks.i(consumed);
                }
                else
                {
                    // A chunk that is not used up means this read already took all the bytes still
                    // needed, so the loop can stop.
                    break;
                }
            }
            this.available -= this.buffer.U();
            // When the assembled length matches the request, k() is returned as is; otherwise Q()
            // produces the result.
            if (this.buffer.k().Length == count)
            {
                return this.buffer.k();
            }
            return this.buffer.Q();
        }
        /// <summary>
        /// Copies the given range into a new chunk, so the caller may reuse its array afterwards.
        /// </summary>
        public void G(byte[] data, int offset, int length)
        {
            XqE.rIe chunk = new XqE.rIe();
            chunk.T = new byte[length];
            Ytd.U(data, offset, chunk.T, 0, length);
            this.chunks.W(chunk);
            this.available += length;
        }
        private XFq chunks = new XFq();
        private int available = 0;
        private XOq buffer = new XOq();
        internal sealed class rIe
        {
            public byte[] T;

            /// <summary>
            /// Read position within T; bytes before it have already been returned by G(int).
            /// </summary>
            public int W;
        }
    }
    /// <summary>
    /// Reassembles data that arrives at arbitrary offsets into one contiguous run. Position is the
    /// next expected offset, and segments that arrive ahead of it wait in a key-sorted list until
    /// the gap before them is filled.
    /// </summary>
    internal sealed class XqX
    {
        public long b()
        {
            return this.position;
        }
        public byte[] W()
        {
            return this.lastData;
        }
        /// <summary>
        /// Returns -1 when the data lies wholly before the position, 0 when it extends the in-order
        /// run (the new bytes then sit in lastData), and 1 when it was stored for later. lastData
        /// is cleared first, so it is null after a -1 or 1 result.
        /// </summary>
        public int b(long offset, byte[] data)
        {
            this.lastData = null;
            long start = offset;
            long length = data.Length;
            if (start + length <= this.position)
            {
                return -1;
            }
            // Partial overlap with bytes already delivered: the leading part is cut away so that
            // only bytes from the position onward remain.
            if (start < this.position)
            {
                int skip = (int)(this.position - start);
                length -= skip;
                data = XOV.i(data, skip, (int)length);
                start = this.position;
            }
            if (start == this.position)
            {
                // Fast path when nothing is waiting, or the first waiting segment starts past the
                // end of this data. A segment that starts exactly at the end takes the merge path,
                // so adjacent data is joined.
                if (this.pending.V() || ((XqX.Segment)this.pending.G().B).Offset > start + length)
                {
                    this.position += length;
                    this.lastData = data;
                    return 0;
                }
                XOq buffer = new XOq();
                buffer.X(data);
                long end = start + length;
                XFq.rIo node = this.pending.G();
                // Walks the waiting segments in offset order, appending the part of each segment
                // past the current end. It stops at the first gap. Example: position 0, a waiting
                // segment at 10..15, and 10 bytes arriving at 0: end 10 falls inside 10..15, so
                // all 5 bytes are appended, end becomes 15, and 15 bytes are delivered.
                while (node != null)
                {
                    XqX.Segment segment = (XqX.Segment)node.B;
                    if (end < segment.Offset)
                    {
                        break;
                    }
                    // A segment that ends at or before the current end adds nothing and is passed
                    // over, although it is still discarded below.
                    if (end >= segment.Offset && end < segment.End())
                    {
                        int overlap = (int)(end - segment.Offset);
                        buffer.V(segment.Data, overlap, segment.Data.Length);
                        end = segment.End();
                    }
                    node = node.R;
                }
                // Segments before the stopping node have been merged or were already covered, so
                // they are dropped. When the walk ran past the last segment, the whole list is
                // cleared.
                if (node != null)
                {
                    this.pending.l(node);
                }
                else
                {
                    this.pending.f();
                }
                this.position = end;
                this.lastData = buffer.Q();
                return 0;
            }
            // Data beyond the position is stored as is, keyed by its start. Overlapping or
            // duplicate waiting segments are allowed and are resolved during a later merge.
            XqX.Segment added = new XqX.Segment(start, data);
            this.pending.M(start, added);
            return 1;
        }
        public void k()
        {
            this.position = 0L;
            this.pending.f();
            this.lastData = null;
        }
        private long position = 0L;
        private XFz pending = new XFz();
        private byte[] lastData = null;
        private sealed class Segment
        {
            public Segment(long offset, byte[] data)
            {
                this.Offset = offset;
                this.Data = data;
            }
            public long End()
            {
                // A null data array counts as zero length.
                return this.Offset + ((this.Data == null) ? 0 : this.Data.Length);
            }
            public long Offset = 0L;
            public byte[] Data = null;
        }
    }
    /// <summary>
    /// Wraps the Xnz parser for reading JSON from a string, a file or a stream, and writes JSON
    /// token by token to a string builder, file or stream. Listener callbacks go to an optional
    /// Xqt.
    /// </summary>
    internal sealed class XqY : XCB, XVp
    {
        private Xnz parser;
        private bool stateFlag;
        private Xqt listener;
        private string inputData = "";
        private StringBuilder output = new StringBuilder();
        private string inputFile = "";
        private string outputFile = "";
        private bool closeInput = false;
        private bool closeOutput = false;
        private YtF inputStream = null;
        private YtF outputStream = null;
        private bool closeInputAfterProcess = true;
        private bool closeOutputAfterProcess = true;
        private bool prettyPrint = false;
        private string xpath = "";
        private bool pendingFlag = true;
        private bool escape8BitAscii = true;
        private bool escapeForwardSlashes = true;
        private Xqd writeState = new Xqd();

        /// <summary>
        /// A listener that is not an Xqt is ignored, and every callback then becomes a no-op. Any
        /// XOr thrown by the initial reset is swallowed.
        /// </summary>
        public XqY(object listener, object owner) : base(owner)
        {
            if (listener is Xqt)
            {
                this.listener = (Xqt)listener;
            }
            this.parser = new Xnz(this, this.omw);
            ((XOh)this).f.d("UTF-8");
            try
            {
                this.c();
            }
            catch (XOr)
            {
            }
        }
        public bool e()
        {
            return this.parser.mZ();
        }
        public void b(bool value)
        {
            this.parser.d(value);
        }
        public void W(string value)
        {
            this.inputData = value;
        }
        public string r()
        {
            return this.output.ToString();
        }
        public YtB n()
        {
            return this.parser.AJ();
        }
        public int l()
        {
            return this.parser.AR();
        }
        public string j()
        {
            return this.parser.AC();
        }
        public XVd T()
        {
            return this.parser.J;
        }
        public string k()
        {
            return this.parser.Aw();
        }
        public string X()
        {
            return this.parser.AB();
        }
        public void k(string value)
        {
            this.parser.XY(value);
        }
        public string a()
        {
            return this.parser.AD();
        }
        public string G()
        {
            return this.parser.Av();
        }
        public int V()
        {
            return this.parser.As();
        }
        public bool S()
        {
            return this.parser.AL();
        }
        public void i(int value)
        {
            this.parser.U(value);
        }
        public void Q(bool value)
        {
            this.parser.z(value);
        }
        /// <summary>
        /// Clears input, output, xpath and flags and resets both the parser and the write-state
        /// stack. It does not touch inputStream or outputStream.
        /// </summary>
        public void c()
        {
            this.xpath = "";
            this.inputData = "";
            this.output = new StringBuilder();
            this.inputFile = "";
            this.outputFile = "";
            this.stateFlag = false;
            this.pendingFlag = true;
            this.closeInput = false;
            this.closeOutput = false;
            this.parser.mg();
            this.writeState.Q();
        }
        /// <summary>
        /// Feeds the parser from a file or stream when one is set and otherwise from inputData. A
        /// file opened here is always closed afterwards, while a stream supplied by the caller is
        /// closed only when closeInputAfterProcess is set. After parsing, a non-empty xpath is
        /// applied to the parser.
        /// </summary>
        public void Y()
        {
            if (this.parser.mI() != 0 && this.e())
            {
                // Validation happens before any input is read, so a bad combination of settings
                // fails without consuming the stream.
                throw new XOr(202, "When InputFormat is not SINGLE(0), BuildDOM should be set to false.");
            }
            if (this.inputStream != null || this.X(this.inputFile) > 0)
            {
                try
                {
                    this.parser.mg();
                    if (this.X(this.inputFile) > 0)
                    {
                        this.inputStream = new YgE(this.inputFile);
                        this.closeInput = true;
                    }
                    else
                    {
                        this.closeInput = this.closeInputAfterProcess;
                    }
                    TextReader textReader = XOj.j(this.inputStream, ((XOh)this).f.H());
                    // Input is decoded through the encoding from f.H() and passed to the parser in
                    // blocks of up to 131072 characters.
                    char[] array = new char[131072];
                    int num;
                    while ((num = textReader.Read(array, 0, array.Length)) > 0)
                    {
                        this.parser.T(array, 0, num);
                    }
                }
                catch (IOException ex)
                {
                    throw new XOr(305, "Can't read file \"" + this.inputFile + "\": " + XOr.i(ex));
                }
                finally
                {
                    if (this.closeInput && this.inputStream != null)
                    {
                        try
                        {
                            this.inputStream.tJ();
                        }
                        catch (IOException)
                        {
                        }
                        this.inputStream = null;
                    }
                }
            }
            else
            {
                this.parser.Xd(this.inputData);
            }
            if (this.xpath.Length > 0)
            {
                // When XX accepts the path, the path is also set through XY, and an XOr with code
                // 0 carrying the parser's Av() text is thrown.
                if (this.parser.XX(this.xpath))
                {
                    this.parser.XY(this.xpath);
                    throw new XOr(0, this.parser.Av());
                }
            }
        }
        public void eo()
        {
            this.WriteToken("{", 0);
        }
        public void ee()
        {
            this.WriteToken("}", 1);
        }
        public void er()
        {
            this.WriteToken("[", 2);
        }
        public void en()
        {
            this.WriteToken("]", 3);
        }
        public void j(string name)
        {
            this.WriteToken(name, 4);
        }
        /// <summary>
        /// Maps the caller's value type to a token kind: 2 becomes a quoted string, 3 goes through
        /// Xnz.Xh, 4 is a boolean (lowercased and trimmed before validation), 5 is null, and 0, 1,
        /// 6 and any other number are written raw.
        /// </summary>
        public void p(string value, int valueType)
        {
            int kind = 9;
            switch (valueType)
            {
                case 0:
                    {
                        kind = 9;
                        break;
                    }
                case 1:
                    {
                        kind = 9;
                        break;
                    }
                case 2:
                    {
                        kind = 5;
                        break;
                    }
                case 3:
                    {
                        kind = 6;
                        break;
                    }
                case 4:
                    {
                        kind = 7;
                        value = value.ToLower(CultureInfo.InvariantCulture).Trim();
                        break;
                    }
                case 5:
                    {
                        kind = 8;
                        break;
                    }
                case 6:
                    {
                        kind = 9;
                        break;
                    }
            }
            this.WriteToken(value, kind);
        }
        /// <summary>
        /// Writes a property name followed by its value, so it is only valid where a property name
        /// may appear.
        /// </summary>
        public void p(string name, string value, int valueType)
        {
            this.j(name);
            this.p(value, valueType);
        }
        public void S(string value)
        {
            this.p(value, 6);
        }
        public bool p(string path)
        {
            return this.parser.XX(path);
        }
        public bool e(string path)
        {
            return this.parser.Xp(path);
        }
        /// <summary>
        /// Reads or writes one named setting. When setting.U() is true the current value is
        /// returned as a string; otherwise the value is applied and an empty string is returned.
        /// Names not matched here are passed to the base class.
        /// </summary>
        protected internal override string Fh(XOi setting)
        {
            if (setting.d("CacheContent"))
            {
                if (setting.U())
                {
                    return this.parser.AA().ToString() ?? "";
                }
                this.parser.l(setting.e());
            }
            else if (setting.d("ReturnRawString"))
            {
                if (setting.U())
                {
                    // This setting is the inverse of the parser's Aq flag, both when read and when
                    // written.
                    return (!this.parser.Aq()).ToString() ?? "";
                }
                this.parser.O(!setting.e());
            }
            else if (setting.d("IgnoreExtraChars"))
            {
                if (setting.U())
                {
                    return this.parser.AK().ToString() ?? "";
                }
                this.parser.n(setting.e());
            }
            else if (setting.d("FireEventsOnBrackets"))
            {
                if (setting.U())
                {
                    return this.parser.AP().ToString() ?? "";
                }
                this.parser.V(setting.e());
            }
            else if (setting.d("XPathZeroBased"))
            {
                if (setting.U())
                {
                    return this.parser.AF().ToString() ?? "";
                }
                this.parser.r(setting.e());
            }
            else if (setting.d("TrackNameStackIndexes"))
            {
                if (setting.U())
                {
                    return this.parser.AE().ToString() ?? "";
                }
                this.parser.a(setting.e());
            }
            else if (setting.d("FireEndElementBeforeStackUpdate"))
            {
                if (setting.U())
                {
                    return this.parser.At().ToString() ?? "";
                }
                this.parser.j(setting.e());
            }
            else if (setting.d("StringProcessingOptions"))
            {
                if (setting.U())
                {
                    return this.V().ToString() ?? "";
                }
                this.i(setting.n());
            }
            else if (setting.d("XpathNotation"))
            {
                if (setting.U())
                {
                    return this.parser.Ao().ToString() ?? "";
                }
                this.parser.i(setting.n());
            }
            else if (setting.d("CloseInputStreamAfterProcess"))
            {
                if (setting.U())
                {
                    return this.closeInputAfterProcess.ToString() ?? "";
                }
                this.closeInputAfterProcess = setting.e();
            }
            else if (setting.d("CloseOutputStreamAfterProcess"))
            {
                if (setting.U())
                {
                    return this.closeOutputAfterProcess.ToString() ?? "";
                }
                this.closeOutputAfterProcess = setting.e();
            }
            else if (setting.d("Escape8BitASCII"))
            {
                if (setting.U())
                {
                    return this.escape8BitAscii.ToString() ?? "";
                }
                this.escape8BitAscii = setting.e();
            }
            else if (setting.d("ShowXTextForComplexElement"))
            {
                if (setting.U())
                {
                    return this.parser.AL().ToString() ?? "";
                }
                this.parser.z(setting.e());
            }
            else if (setting.d("RecordStartDelimiter"))
            {
                if (setting.U())
                {
                    return this.parser.mx();
                }
                this.parser.Y(setting.c());
            }
            else if (setting.d("RecordEndDelimiter"))
            {
                if (setting.U())
                {
                    return this.parser.my();
                }
                this.parser.p(setting.c());
            }
            else if (setting.d("InputFormat"))
            {
                if (setting.U())
                {
                    return this.parser.mI().ToString() ?? "";
                }
                this.parser.X(setting.n());
            }
            else if (setting.d("PrettyPrint"))
            {
                if (setting.U())
                {
                    return this.prettyPrint.ToString() ?? "";
                }
                this.prettyPrint = setting.e();
            }
            else if (setting.d("EscapeForwardSlashes"))
            {
                if (setting.U())
                {
                    return this.escapeForwardSlashes.ToString() ?? "";
                }
                this.escapeForwardSlashes = setting.e();
            }
            else
            {
                // ElementXPath can only be read. Writing it falls through to the base class
                // because the FireEventsForXML check does not match.
                if (setting.d("ElementXPath") && setting.U())
                {
                    return this.parser.Au();
                }
                if (setting.d("FireEventsForXML"))
                {
                    if (setting.U())
                    {
                        return this.parser.Am().ToString() ?? "";
                    }
                    // Writing FireEventsForXML sets the bracket-events flag (also reachable as
                    // FireEventsOnBrackets) and a second parser flag together.
                    this.parser.V(setting.e());
                    this.parser.XE(setting.e());
                }
                else
                {
                    return base.Fh(setting);
                }
            }
            return "";
        }
        public override void FD(bool disposing)
        {
            if (this.parser != null)
            {
                this.parser.Dispose();
            }
            base.FD(disposing);
        }
        public override void FireError(int code, string description)
        {
            if (this.listener != null)
            {
                this.listener.f(code, description);
            }
        }
        public void mR(string value)
        {
            if (this.listener != null)
            {
                this.listener.v(value);
            }
        }
        public void mB(string value)
        {
            if (this.listener != null)
            {
                this.listener.i(value);
            }
        }
        public void mu(string value)
        {
            if (this.listener != null)
            {
                this.listener.t(value);
            }
        }
        public void mD(string value)
        {
            if (this.listener != null)
            {
                this.listener.D(value);
            }
        }
        /// <summary>
        /// WriteOutput calls this for every fragment, so the listener sees each piece of JSON text
        /// before it reaches the output.
        /// </summary>
        public void M(string value)
        {
            if (this.listener != null)
            {
                this.listener.R(value);
            }
        }
        public void mv()
        {
            if (this.listener != null)
            {
                this.listener.o();
            }
        }
        public void mg()
        {
            if (this.listener != null)
            {
                this.listener.e();
            }
        }
        /// <summary>
        /// Writes one token after checking it against the state of the current frame. Kinds 0 to 3
        /// are the brackets, 4 is a property name and 5 to 9 are values. Example: "{" at state 0
        /// opens the output, pushes an object frame in state 1 and writes "{"; name "a" moves to
        /// state 2; a value returns to 1 and raises the count to 1; name "b" is then preceded by a
        /// comma; "}" pops the last frame, the root state becomes 4, and the output is flushed.
        /// </summary>
        private void WriteToken(string text, int kind)
        {
            bool isValue = kind >= 5 && kind <= 9;
            int state = this.writeState.O();
            this.CheckAction(state, kind);
            if (state == 0)
            {
                this.OpenOutput();
            }
            // A comma is needed before a property name in an object (state 1) or before a value or
            // container in an array (state 3), but only when that frame already holds at least one
            // item.
            bool needsComma = (state == 1 && kind == 4 && this.writeState.V() > 0) || (state == 3 && (isValue || kind == 0 || kind == 2) && this.writeState.V() > 0);
            if (needsComma)
            {
                this.WriteOutput(",");
            }
            switch (kind)
            {
                case 0:
                    {
                        // A container opened inside a frame counts as one item of the parent, so
                        // that its next sibling gets a comma.
                        if (this.writeState.p())
                        {
                            this.writeState.W();
                        }
                        this.writeState.b(0);
                        this.writeState.W(1);
                        break;
                    }
                case 1:
                    {
                        this.writeState.U();
                        break;
                    }
                case 2:
                    {
                        if (this.writeState.p())
                        {
                            this.writeState.W();
                        }
                        this.writeState.b(1);
                        break;
                    }
                case 3:
                    {
                        this.writeState.U();
                        break;
                    }
                case 4:
                    {
                        text = "\"" + Xnz.f(text, this.escape8BitAscii, this.escapeForwardSlashes) + "\":";
                        break;
                    }
                case 5:
                    {
                        text = "\"" + Xnz.f(text, this.escape8BitAscii, this.escapeForwardSlashes) + "\"";
                        break;
                    }
                case 6:
                    {
                        text = Xnz.Xh(text);
                        break;
                    }
                case 7:
                    {
                        if (!text.Equals("true") && !text.Equals("false"))
                        {
                            throw new XOr(10232, "Bool values must be either 'true' or 'false'.");
                        }
                        break;
                    }
                case 8:
                    {
                        text = "null";
                        break;
                    }
                case 9:
                    {
                        break;
                    }
            }
            // Indentation is two spaces per open frame. A token right after a property name (state
            // 2) gets a single space instead, and a newline goes before every token except the
            // very first and one that follows a name.
            if (this.prettyPrint)
            {
                if (state != 2)
                {
                    string indent = "";
                    int depth = this.writeState.H();
                    if (kind == 0 || kind == 2)
                    {
                        // The frame for "{" or "[" was already pushed in the switch above, so one
                        // level is taken off to indent the bracket at its parent's depth.
                        depth--;
                    }
                    for (int i = 0; i < depth; i++)
                    {
                        indent += "  ";
                    }
                    text = indent + text;
                }
                else
                {
                    text = " " + text;
                }
                if (state != 0 && state != 2)
                {
                    text = "\r\n" + text;
                }
            }
            this.WriteOutput(text);
            // After a value or a closing bracket: with no frame left the root becomes state 4
            // (done), and inside an object whose property was just given a value the frame returns
            // to state 1, ready for the next name.
            if (isValue || kind == 1 || kind == 3)
            {
                if (!this.writeState.p())
                {
                    this.writeState.W(4);
                }
                else if (this.writeState.O() == 2)
                {
                    this.writeState.W(1);
                }
            }
            if (kind == 4)
            {
                this.writeState.W(2);
            }
            if (this.writeState.p() && isValue)
            {
                this.writeState.W();
            }
            // State 4 means the top-level value is complete, so the output is flushed and closed
            // where required.
            if (this.writeState.O() == 4)
            {
                this.FlushOutput();
            }
        }
        /// <summary>
        /// State 0 (nothing written) and state 2 (after a name) accept only values or openers;
        /// state 1 (object) accepts only names or "}"; state 3 (array) rejects names and "}"; state
        /// 4 rejects everything.
        /// </summary>
        private void CheckAction(int state, int kind)
        {
            switch (state)
            {
                case 0:
                    if (kind == 1 || kind == 3 || kind == 4)
                    {
                        throw new XOr(10232, "Invalid Action: EndObject, EndArray and Property operations are not permitted in the current state.");
                    }
                    break;
                case 1:
                    if (kind != 4 && kind != 1)
                    {
                        throw new XOr(10232, "Invalid Action: Only properties may be written in the current state.");
                    }
                    break;
                case 2:
                    if (kind == 1 || kind == 3 || kind == 4)
                    {
                        throw new XOr(10232, "Invalid Action: EndObject, EndArray and Property operations are not allowed in the current state.");
                    }
                    break;
                case 3:
                    if (kind == 1 || kind == 4)
                    {
                        throw new XOr(10232, "Invalid Action: EndObject and Property operations are not allowed in the current state.");
                    }
                    break;
                case 4:
                    throw new XOr(10232, "Invalid Action: Data cannot be written in the current state.");
            }
        }
        /// <summary>
        /// Runs on the first token. A file named in outputFile is always opened here and closed
        /// when output completes, while a caller's stream is closed only when
        /// closeOutputAfterProcess is set. With neither, the string builder is emptied.
        /// </summary>
        private void OpenOutput()
        {
            if (this.outputStream != null || this.X(this.outputFile) > 0)
            {
                try
                {
                    if (this.X(this.outputFile) > 0)
                    {
                        this.outputStream = new YgX(this.outputFile);
                        this.closeOutput = true;
                    }
                    else
                    {
                        this.closeOutput = this.closeOutputAfterProcess;
                    }
                }
                catch (IOException ex)
                {
                    throw new XOr(305, "Cannot write file \"" + this.outputFile + "\": " + XOr.i(ex));
                }
            }
            else
            {
                this.output.Length = 0;
            }
        }
        /// <summary>
        /// Text is encoded with the encoding from f.X() for a stream; otherwise it is appended to
        /// the builder that r() returns.
        /// </summary>
        private void WriteOutput(string text)
        {
            this.M(text);
            if (this.outputStream != null)
            {
                try
                {
                    byte[] array = XOV.oB(text, ((XOh)this).f.X());
                    this.outputStream.sA(array, 0, array.Length);
                }
                catch (IOException ex)
                {
                    throw new XOr(305, "Cannot write file \"" + this.outputFile + "\": " + XOr.i(ex));
                }
            }
            else
            {
                this.output.Append(text);
            }
        }
        /// <summary>
        /// IOExceptions from flushing or closing are ignored. After closing, the stream reference
        /// is dropped so that a later document must supply output again.
        /// </summary>
        private void FlushOutput()
        {
            if (this.outputStream != null)
            {
                try
                {
                    this.outputStream.tN();
                }
                catch (IOException)
                {
                }
            }
            if (this.closeOutput && this.outputStream != null)
            {
                try
                {
                    this.outputStream.tJ();
                }
                catch (IOException)
                {
                }
                this.outputStream = null;
            }
        }
    }
    /// <summary>
    /// One open container frame: q is 0 for an object or 1 for an array, E counts its items, and K
    /// is its write state, which starts at 3 for arrays and 1 for objects.
    /// </summary>
    internal sealed class Xqp
    {
        public Xqp(int group)
        {
            this.q = group;
            if (group == 1)
            {
                this.K = 3;
            }
        }
        public int q = 0;
        public int E = 0;
        public int K = 1;
    }
    /// <summary>
    /// Stack of container frames used by WriteToken. When the stack is empty, O and W(int) read and
    /// write rootState instead of a frame.
    /// </summary>
    internal sealed class Xqd
    {
        /// <summary>
        /// Group values other than 0 and 1 are ignored, and nothing is pushed for them.
        /// </summary>
        public void b(int group)
        {
            if (group == 0 || group == 1)
            {
                this.groups.Add(new Xqp(group));
                this.current = (Xqp)this.groups[this.groups.Count - 1];
            }
        }
        /// <summary>
        /// Popping the last frame sets rootState to 4, which marks the document as complete.
        /// Popping an empty stack does nothing.
        /// </summary>
        public void U()
        {
            if (this.groups.Count > 0)
            {
                this.groups.r(this.groups.Count - 1);
                this.current = (this.groups.Count > 0) ? ((Xqp)this.groups[this.groups.Count - 1]) : null;
                if (this.current == null)
                {
                    this.rootState = 4;
                }
            }
        }
        /// <summary>
        /// W() and V() need a current frame and would dereference null on an empty stack, so
        /// WriteToken calls W() only after checking p().
        /// </summary>
        public void W()
        {
            this.current.E++;
        }
        public int V()
        {
            return this.current.E;
        }
        public int H()
        {
            return this.groups.Count;
        }
        public bool p()
        {
            return this.current != null;
        }
        public void Q()
        {
            this.groups.Clear();
            this.current = null;
            this.rootState = 0;
        }
        public int O()
        {
            if (this.current == null)
            {
                return this.rootState;
            }
            return this.current.K;
        }
        public void W(int state)
        {
            if (this.current != null)
            {
                this.current.K = state;
            }
            else
            {
                this.rootState = state;
            }
        }
        private YtB groups = new YtB();
        private Xqp current = null;
        private int rootState = 0;
    }
    internal sealed class Xqg
    {
        public Xqg()
        {
            this.V = 0;
            this.T = 0;
            this.g = 0;
            this.H = 0;
            this.I = 0;
            this.s = 0;
            this.F = 0;
        }
        /// <summary>
        /// Reads one record in order: V, a start marker from reader.r(), a name block, T path
        /// parts, g only when version is not 1, H, I, F, and a length-prefixed block for U. The
        /// trailing s is read only when V minus the distance reader.r() has moved since start is
        /// still at least 4.
        /// </summary>
        public void p(int version, XCE reader)
        {
            this.V = reader.S();
            int start = reader.r();
            this.T = reader.G();
            this.v.e(reader.MJ(reader.G()));
            int length;
            for (int i = 0; i < this.T; i++)
            {
                this.M.i(XOV.JQ(reader.MJ(reader.G())));
            }
            if (version != 1)
            {
                this.g = reader.S();
            }
            this.H = reader.S();
            this.I = reader.a();
            this.F = reader.G();
            length = reader.G();
            this.U.d(reader.MJ(length), length);
            // Example: V = 40 with 36 units consumed since start leaves 4, so s is read. With 38
            // consumed only 2 remain, and s keeps 0.
            if (this.V - reader.r() + start >= 4)
            {
                this.s = reader.S();
            }
        }
        public int V;
        public int T;
        public int g;
        public int H;
        public int I;
        public int s;
        public int F;
        public XOs v = new XOs();
        public XOK M = new XOK();
        public Xqq U = new Xqq();
    }
    internal sealed class Xqw
    {
        public int L;
        public int C;
        /// <summary>
        /// Decodes v.f() through Xsz.AD, reads two header integers, and then parses records until
        /// the reader reports nothing left. C is passed to each record as its version.
        /// </summary>
        public void G()
        {
            byte[] data = Xsz.AD(this.v.f());
            XCE reader = new XCE(data);
            this.L = reader.a();
            this.C = reader.a();
            while (reader.l() > 0)
            {
                Xqg entry = new Xqg();
                entry.p(this.C, reader);
                this.u.Add(entry);
            }
        }
        /// <summary>
        /// Finds records whose F equals id. With several matches and a name for which XOV.JZ is
        /// false, candidates failing bC(name) are removed from the end, but never the last
        /// remaining one. The first survivor fills i, t and D, with its path parts joined by "/".
        /// </summary>
        public bool T(int id, string name)
        {
            if (this.v.V() > 0)
            {
                YtB matches = new YtB();
                for (int index = 0; index < this.u.Count; index++)
                {
                    Xqg entry = (Xqg)this.u[index];
                    if (id == entry.F)
                    {
                        matches.Add(index);
                    }
                }
                if (matches.Count > 1 && !XOV.JZ(name))
                {
                    // Example: matches at 2, 5 and 7 with only 5 matching the name: 7 and then 2
                    // are removed, leaving 5. If none match, 7 and 5 are removed and the loop
                    // stops with 2.
                    for (int index = matches.Count - 1; index >= 0 && matches.Count > 1; index--)
                    {
                        Xqg candidate = (Xqg)this.u.H((int)matches[index]);
                        if (!candidate.v.bC(name))
                        {
                            matches.r(index);
                        }
                    }
                }
                if (matches.Count > 0)
                {
                    Xqg found = (Xqg)this.u.H((int)matches[0]);
                    this.i.Q(found.U.M(), found.U.f());
                    this.t.bN(found.v);
                    this.D.d();
                    for (int index = 0; index < found.T; index++)
                    {
                        if (index != 0)
                        {
                            this.D.b("/");
                        }
                        this.D.b(found.M.p(index));
                    }
                    return true;
                }
            }
            return false;
        }
        public YtB u = new YtB();
        public XOs v = new XOs();
        public XOs i = new XOs();
        public XOs t = new XOs();
        public XOs D = new XOs();
    }
    internal sealed class XqB
    {
        public YtB u = new YtB();
    }
    internal sealed class Xql
    {
        public int u;

        public byte[] pse;

        public byte[] b;
    }
    /// <summary>
    /// Clone uses MemberwiseClone, so the copy shares the same YtB lists and byte arrays with the
    /// original rather than holding its own.
    /// </summary>
    internal sealed class XqO : XOC
    {
        public override object Clone()
        {
            return base.MemberwiseClone();
        }
        public string U = "";
        public string J = "";
        public int o = 0;
        public byte[] B = XOn.o;
        public long g = 0L;
        public long c = 0L;
        public long W = 0L;
        public long e = 0L;
        public YtB psf = new YtB();
        public YtB G = new YtB();
        public bool a = false;
        public int psg = 0;
        public byte[] psh = XOn.o;
        public byte[] V = XOn.o;
    }
}
