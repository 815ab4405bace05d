/*
 * Builds and parses HTTP/2 HEADERS frame payloads, compressing header lists with HPACK. Serialize
 * writes optional pad-length and priority fields, the block from EncodeHeaders and zero padding,
 * and Deserialize reads them back and fills headers through DecodeHeaders. Both header paths
 * update a table object taken from the connection, so frames must be handled in the order they
 * travel.
 */
namespace BlobStorage {
	using System;
	using System.Text;

	sealed class HeadersFrame : Http2Frame2 {
		private static readonly string[] ConnectionHeaders = {
			"connection",
			"keep-alive",
			"proxy-connection",
			"transfer-encoding",
			"upgrade"
		};

		private bool useHuffman = true;
		private int padLength = 0;
		private int weight = 0;
		private int streamDependency = 0;
		private ObjectList headers = new ObjectList();
		private WX connection = null;

		/// <summary>
		/// The value is kept in useHuffman, which Serialize passes to EncodeHeaders to choose
		/// Huffman or plain literals.
		/// </summary>
		public void SetEndStream(bool value) {
			useHuffman = value;
		}

		public ObjectList Length() {
			return headers;
		}

		/// <summary>
		/// Tests bit 1 of base.Type(); Type and StreamId test bits 4 and 32, and the priority
		/// fields are read or written only when bit 32 is set.
		/// </summary>
		public bool Flags() {
			return (base.Type() & 1) == 1;
		}

		public bool Type() {
			return (base.Type() & 4) == 4;
		}

		public bool StreamId() {
			return (base.Type() & 32) == 32;
		}

		public void Payload() {
			SetType(base.Type() | 1);
		}

		public void MarkEndHeaders() {
			SetType(base.Type() | 4);
		}

		public HeadersFrame(WX connection) {
			this.connection = connection;
		}

		/// <summary>
		/// Matches the five listed names, plus te with any value but trailers: te with trailers
		/// gives false, te with gzip gives true.
		/// </summary>
		public static bool IsConnectionSpecificHeader(string name, string value) {
			for (int index = 0; index < ConnectionHeaders.Length; index++) {
				if (StringUtil.Xd(name, ConnectionHeaders[index])) {
					return true;
				}
				if (StringUtil.Xd(name, "te") && !StringUtil.Xd(value, "trailers")) {
					return true;
				}
			}
			return false;
		}

		public override byte[] Serialize() {
			MessageBuffer buffer = new MessageBuffer();
			// Padding sets bit 8, writes one pad-length byte first and appends that many zero
			// bytes after the header block.
			if (padLength > 0) {
				buffer.iN(padLength);
				SetType(base.Type() | 8);
			}
			if (StreamId()) {
				buffer.iY(streamDependency);
				buffer.iN(weight);
			}
			buffer.T(EncodeHeaders(useHuffman, connection.gfm, connection.H().P(), connection.H().r()));
			if (padLength > 0) {
				buffer.T(new byte[padLength]);
			}
			SetFlags(1);
			SetPayload(buffer.e());
			return base.Serialize();
		}

		public override void Deserialize(byte[] data) {
			base.Deserialize(data);
			MessageBuffer buffer = new MessageBuffer(base.Payload());
			if ((base.Type() & 8) == 8) {
				padLength = buffer.S() & 255;
				if (!(padLength < base.Length())) {
					throw new MailException(1, "PROTOCOL_ERROR: Received HeadersFrame has padLength greater than dataLength");
				}
			}
			if (StreamId()) {
				streamDependency = buffer.tj();
				weight = buffer.S() & 255;
			}
			byte[] block = buffer.W();
			// Padding trails the header block, so its last padLength bytes are left out of
			// decoding.
			headers = DecodeHeaders(block, 0, block.Length - padLength, connection);
		}

		/// <summary>
		/// Values below the mask fit in one byte; larger ones write the mask, then the excess seven
		/// bits at a time, low group first, with bit 128 marking continuation. With prefixBits 5,
		/// 1337 gives [31, 154, 10], since 1306 = 10*128 + 26.
		/// </summary>
		public static byte[] EncodeInteger(int value, int prefixBits) {
			ByteBuffer3 output = new ByteBuffer3();
			int mask = (1 << prefixBits) - 1;
			if (value < mask) {
				output.AppendByte((byte)(value & 255));
			} else {
				output.AppendByte((byte)(mask & 255));
				value -= mask;
				while (!(value < 128)) {
					output.AppendByte((byte)((value % 128) + 128 & 255));
					value /= 128;
				}
				output.AppendByte((byte)(value & 255));
			}
			return output.GetBytes();
		}

		/// <summary>
		/// Flag bits above the prefix are masked off, and a full mask reads continuation bytes
		/// until one lacks bit 128: [31, 154, 10] with prefix 5 gives 31 + 26 + 1280 = 1337.
		/// </summary>
		public static int DecodeInteger(MessageBuffer buffer, int prefixBits) {
			int mask = (1 << prefixBits) - 1;
			int value = (buffer.S() & 255) & mask;
			if (value < mask) {
				return value;
			}
			int shift = 0;
			int next;
			do {
				next = buffer.S() & 255;
				value += (next & 127) * (1 << shift);
				shift += 7;
			} while ((next & 128) == 128);
			return value;
		}

		/// <summary>
		/// neverIndexed is a comma-separated list; a lowercased name in it is written with a 4-bit
		/// prefix and clear top bits and never passed to table.a.
		/// </summary>
		public static byte[] EncodeHeaders(bool huffman, ObjectList headerList, WZ table, string neverIndexed) {
			string[] neverIndexedNames = neverIndexed.Length > 0 ? StringUtil.m(neverIndexed, ",", true) : new string[0];
			MessageBuffer output = new MessageBuffer();
			for (int index = 0; index < headerList.Count; index++) {
				bool sensitive = false;
				string name = ((Wo)headerList[index]).I().ToLower(System.Globalization.CultureInfo.InvariantCulture);
				string value = ((Wo)headerList[index]).V();
				for (int n = 0; n < neverIndexedNames.Length; n++) {
					if (StringUtil.Xd(name, neverIndexedNames[n])) {
						sensitive = true;
						break;
					}
				}
				int tableIndex = table.L(new Wo(name, value));
				// A hit from table.L is emitted alone as a 7-bit index with bit 128 set; otherwise
				// table.H decides between a name index and a literal name.
				if (!(tableIndex == -1)) {
					byte[] indexed = EncodeInteger(tableIndex, 7);
					indexed[0] |= 128;
					output.T(indexed);
				} else {
					tableIndex = table.H(name);
					if (!(tableIndex == -1)) {
						byte[] nameRef = null;
						if (sensitive) {
							nameRef = EncodeInteger(tableIndex, 4);
							nameRef[0] &= 15;
						} else {
							nameRef = EncodeInteger(tableIndex, 6);
							nameRef[0] |= 64;
						}
						output.T(nameRef);
					} else {
						if (sensitive) {
							output.ii(0);
						} else {
							output.ii(64);
						}
						if (huffman) {
							byte[] encodedName = Jr.P(name);
							int encodedNameLength = encodedName.Length;
							byte[] nameLength = EncodeInteger(encodedNameLength, 7);
							nameLength[0] |= 128;
							output.T(nameLength);
							output.T(encodedName, 0, encodedNameLength);
						} else {
							byte[] nameLength = EncodeInteger(name.Length, 7);
							output.T(nameLength);
							output.T(StringUtil.PA(name));
						}
					}
					if (huffman) {
						byte[] encodedValue = Jr.P(value);
						int encodedValueLength = encodedValue.Length;
						byte[] valueLength = EncodeInteger(encodedValueLength, 7);
						valueLength[0] |= 128;
						output.T(valueLength);
						output.T(encodedValue, 0, encodedValueLength);
					} else {
						byte[] valueLength = EncodeInteger(value.Length, 7);
						output.T(valueLength);
						output.T(StringUtil.PA(value));
					}
					if (!sensitive) {
						table.a(name, value);
						table.n(4096);
					}
				}
			}
			return output.e();
		}

		private static string ReadString(MessageBuffer buffer) {
			// Bit 128 of the first length byte selects Huffman decoding; DecodeInteger masks it
			// off.
			int prefix = buffer.J(buffer.U());
			bool huffman = ((prefix & 128) == 128);
			int length = DecodeInteger(buffer, 7);
			if (huffman) {
				return Jr.c(buffer.ix(length));
			} else {
				return StringUtil.Pe(buffer.ix(length));
			}
		}

		public static ObjectList DecodeHeaders(byte[] data, int offset, int length, WX connection) {
			WZ table = connection.H().o();
			ObjectList result = new ObjectList();
			MessageBuffer buffer = new MessageBuffer(data);
			while (buffer.U() + offset < length) {
				int index = 0;
				string name = "";
				string value = "";
				// The first byte's high bits pick the form, tested in order: 128 indexed pair, 64
				// literal added to the table, 0001xxxx and 0000xxxx literals kept out of it, then
				// 001xxxxx a size update.
				int prefix = buffer.J(buffer.U());
				if ((prefix & 128) == 128) {
					index = DecodeInteger(buffer, 7);
					name = table.T(index).I();
					value = table.T(index).V();
				} else if ((prefix & 64) == 64) {
					// A prefix of exactly 64, 16 or 0 means index 0, so that byte is skipped and a
					// literal name follows.
					if (!(prefix == 64)) {
						index = DecodeInteger(buffer, 6);
						name = table.T(index).I();
					} else {
						buffer.S();
						name = ReadString(buffer);
					}
					value = ReadString(buffer);
					table.a(name, value);
					table.n(connection.H().c());
				} else if ((prefix & 240) == 16) {
					if (!(prefix == 16)) {
						index = DecodeInteger(buffer, 4);
						name = table.T(index).I();
					} else {
						buffer.S();
						name = ReadString(buffer);
					}
					value = ReadString(buffer);
				} else if ((prefix & 15) == prefix) {
					if (!(prefix == 0)) {
						index = DecodeInteger(buffer, 4);
						name = table.T(index).I();
					} else {
						buffer.S();
						name = ReadString(buffer);
					}
					value = ReadString(buffer);
				} else if ((prefix & 32) == 32) {
					int size = DecodeInteger(buffer, 5);
					connection.H().o(size);
					table.n(size);
					connection.H().L("HTTP/2 Headers frame received. SETTINGS_HEADER_TABLE_SIZE : " + size + ".", "Info");
					// A size update changes the table but yields no header.
					continue;
				}
				result.Add(new Wo(name, value));
			}
			return result;
		}
	}
}
