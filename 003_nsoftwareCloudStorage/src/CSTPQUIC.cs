/*
 * Tracks QUIC acknowledgement and loss-recovery state, and also holds two codecs: a table of HTTP
 * header name/value pairs and the transport-parameter encoder/decoder. On the sending side,
 * LossDetector keeps one PacketNumberSpace per space (index 0 initial, 1 handshake, 2
 * application). Each space records sent packets, matches incoming ACK frames against them,
 * declares losses by packet count or by time, and reports results to the connection. LossDetector
 * then arms one timer from the earliest loss time or probe timeout. On the receiving side,
 * ReceiveManager routes each packet by its type code to an AckSender, which merges packet numbers
 * into an AckRangeSet of disjoint ranges and decides when an ACK frame is due. Both managers keep
 * the connection passed to their constructors and call back into it for logging, TLS updates and
 * sending.
 */
using System;
using System.Text;

namespace BlobStorage
{
	/// <summary>
	/// An ordered list of header name/value pairs looked up by position. A non-dynamic table is
	/// filled with a fixed list at construction. A dynamic one starts empty and grows only through
	/// AddEntry.
	/// </summary>
	internal sealed class HeaderTable
	{
		private bool isDynamicTable= false;

		private ObjectList2 entries= new ObjectList2();

		public long SizeLimit= 0L;

		/// <summary>
		/// Counts AddEntry calls only, so a static table reports 0 from CountEntries despite its
		/// preloaded pairs.
		/// </summary>
		private long entryCount= 0L;

		private long tableSize= 0L;

		/// <summary>
		/// Running sum of entry sizes from AddEntry, each counted as name length plus value length
		/// plus 32; preloaded static pairs are not counted.
		/// </summary>
		public long TotalEntrySize= 0L;

		public long EvictedSize= 0L;

		public HeaderTable(bool isDynamic)
		{
			this.isDynamicTable= isDynamic;
			// Only the non-dynamic table gets the fixed pairs; the dynamic one keeps the empty
			// list from the field initializer.
			if (!this.isDynamicTable)
			{
				this.LoadStaticTable();
			}
		}

		public long GetTableSize()
		{
			return this.tableSize;
		}

		public void SetTableSize(long size)
		{
			this.tableSize= size;
		}

		public long CountEntries()
		{
			return this.entryCount;
		}

		/// <summary>
		/// Scans from index 0 and returns the first entry whose name matches through ByteSlicer.gw
		/// and whose value is equal; -1 means no match. Because the first hit wins, the earliest
		/// position is returned when a pair appears more than once.
		/// </summary>
		public int FindPairIndex(string name, string value)
		{
			for (int index= 0; index< this.entries.Count; index++)
			{
				HeaderEntry entry= (HeaderEntry) this.entries[index];
				if (ByteSlicer.gw(entry.a(), name) && entry.T().Equals(value))
				{
					return index;
				}
			}
			return -1;
		}

		/// <summary>
		/// Returns the first position whose name matches, ignoring the value, or -1. With repeated
		/// names the lowest index wins: in the static table FindNameIndex(":method") returns 15,
		/// the CONNECT entry, never a later method.
		/// </summary>
		public int FindNameIndex(string name)
		{
			for (int index= 0; index< this.entries.Count; index++)
			{
				HeaderEntry entry= (HeaderEntry) this.entries[index];
				if (ByteSlicer.gw(entry.a(), name))
				{
					return index;
				}
			}
			return -1;
		}

		public HeaderEntry GetEntry(int index)
		{
			return (HeaderEntry) this.entries[index];
		}

		public bool ContainsPair(string name, string value)
		{
			return false;
		}

		/// <summary>
		/// Appends at the end, so earlier indices stay valid, and returns the new entry's position
		/// (Count - 1). Example: adding ("etag", "abc") to an empty dynamic table returns 0 and
		/// raises TotalEntrySize by 4 + 3 + 32 = 39.
		/// </summary>
		public int AddEntry(string name, string value)
		{
			this.entries.Add(new HeaderEntry(name, value));
			this.TotalEntrySize += (long)(name.Length+ value.Length+ 32);
			this.entryCount+= 1L;
			return this.entries.Count- 1;
		}

		/// <summary>
		/// Replaces the list with 99 fixed pairs at indices 0 to 98. The lookups return these
		/// positions directly, so inserting, removing or reordering any line changes the index
		/// every caller sees.
		/// </summary>
		private void LoadStaticTable()
		{
			this.entries= new ObjectList2();
			this.entries.Add(new HeaderEntry(":authority", ""));
			this.entries.Add(new HeaderEntry(":path", "/"));
			this.entries.Add(new HeaderEntry("age", "0"));
			this.entries.Add(new HeaderEntry("content-disposition", ""));
			this.entries.Add(new HeaderEntry("content-length", "0"));
			this.entries.Add(new HeaderEntry("cookie", ""));
			this.entries.Add(new HeaderEntry("date", ""));
			this.entries.Add(new HeaderEntry("etag", ""));
			this.entries.Add(new HeaderEntry("if-modified-since", ""));
			this.entries.Add(new HeaderEntry("if-none-match", ""));
			this.entries.Add(new HeaderEntry("last-modified", ""));
			this.entries.Add(new HeaderEntry("link", ""));
			this.entries.Add(new HeaderEntry("location", ""));
			this.entries.Add(new HeaderEntry("referer", ""));
			this.entries.Add(new HeaderEntry("set-cookie", ""));
			this.entries.Add(new HeaderEntry(":method", "CONNECT"));
			this.entries.Add(new HeaderEntry(":method", "DELETE"));
			this.entries.Add(new HeaderEntry(":method", "GET"));
			this.entries.Add(new HeaderEntry(":method", "HEAD"));
			this.entries.Add(new HeaderEntry(":method", "OPTIONS"));
			this.entries.Add(new HeaderEntry(":method", "POST"));
			this.entries.Add(new HeaderEntry(":method", "PUT"));
			this.entries.Add(new HeaderEntry(":scheme", "http"));
			this.entries.Add(new HeaderEntry(":scheme", "https"));
			this.entries.Add(new HeaderEntry(":status", "103"));
			this.entries.Add(new HeaderEntry(":status", "200"));
			this.entries.Add(new HeaderEntry(":status", "304"));
			this.entries.Add(new HeaderEntry(":status", "404"));
			this.entries.Add(new HeaderEntry(":status", "503"));
			this.entries.Add(new HeaderEntry("accept", "*/*"));
			this.entries.Add(new HeaderEntry("accept", "application/dns-message"));
			this.entries.Add(new HeaderEntry("accept-encoding", "gzip, deflate, br"));
			this.entries.Add(new HeaderEntry("accept-ranges", "bytes"));
			this.entries.Add(new HeaderEntry("access-control-allow-headers", "cache-control"));
			this.entries.Add(new HeaderEntry("access-control-allow-headers", "content-type"));
			this.entries.Add(new HeaderEntry("access-control-allow-origin", "*"));
			this.entries.Add(new HeaderEntry("cache-control", "max-age=0"));
			this.entries.Add(new HeaderEntry("cache-control", "max-age=2592000"));
			this.entries.Add(new HeaderEntry("cache-control", "max-age=604800"));
			this.entries.Add(new HeaderEntry("cache-control", "no-cache"));
			this.entries.Add(new HeaderEntry("cache-control", "no-store"));
			this.entries.Add(new HeaderEntry("cache-control", "public, max-age=31536000"));
			this.entries.Add(new HeaderEntry("content-encoding", "br"));
			this.entries.Add(new HeaderEntry("content-encoding", "gzip"));
			this.entries.Add(new HeaderEntry("content-type", "application/dns-message"));
			this.entries.Add(new HeaderEntry("content-type", "application/javascript"));
			this.entries.Add(new HeaderEntry("content-type", "application/json"));
			this.entries.Add(new HeaderEntry("content-type", "application/x-www-form-urlencoded"));
			this.entries.Add(new HeaderEntry("content-type", "image/gif"));
			this.entries.Add(new HeaderEntry("content-type", "image/jpeg"));
			this.entries.Add(new HeaderEntry("content-type", "image/png"));
			this.entries.Add(new HeaderEntry("content-type", "text/css"));
			this.entries.Add(new HeaderEntry("content-type", "text/html;charset=utf-8"));
			this.entries.Add(new HeaderEntry("content-type", "text/plain"));
			this.entries.Add(new HeaderEntry("content-type", "text/plain;charset=utf-8"));
			this.entries.Add(new HeaderEntry("range", "bytes=0-"));
			this.entries.Add(new HeaderEntry("strict-transport-security", "max-age=31536000"));
			this.entries.Add(new HeaderEntry("strict-transport-security", "max-age=31536000;includesubdomains"));
			this.entries.Add(new HeaderEntry("strict-transport-security", "max-age=31536000;includesubdomains;preload"));
			this.entries.Add(new HeaderEntry("vary", "accept-encoding"));
			this.entries.Add(new HeaderEntry("vary", "origin"));
			this.entries.Add(new HeaderEntry("x-content-type-options", "nosniff"));
			this.entries.Add(new HeaderEntry("x-xss-protection", "1; mode-block"));
			this.entries.Add(new HeaderEntry(":status", "100"));
			this.entries.Add(new HeaderEntry(":status", "204"));
			this.entries.Add(new HeaderEntry(":status", "206"));
			this.entries.Add(new HeaderEntry(":status", "302"));
			this.entries.Add(new HeaderEntry(":status", "400"));
			this.entries.Add(new HeaderEntry(":status", "403"));
			this.entries.Add(new HeaderEntry(":status", "421"));
			this.entries.Add(new HeaderEntry(":status", "425"));
			this.entries.Add(new HeaderEntry(":status", "500"));
			this.entries.Add(new HeaderEntry("accept-language", ""));
			this.entries.Add(new HeaderEntry("access-control-allow-credentials", "FALSE"));
			this.entries.Add(new HeaderEntry("access-control-allow-credentials", "TRUE"));
			this.entries.Add(new HeaderEntry("access-control-allow-headers", "*"));
			this.entries.Add(new HeaderEntry("access-control-allow-methods", "get"));
			this.entries.Add(new HeaderEntry("access-control-allow-methods", "get, post, options"));
			this.entries.Add(new HeaderEntry("access-control-allow-methods", "options"));
			this.entries.Add(new HeaderEntry("access-control-expose-headers", "content-length"));
			this.entries.Add(new HeaderEntry("access-control-request-headers", "content-type"));
			this.entries.Add(new HeaderEntry("access-control-request-method", "get"));
			this.entries.Add(new HeaderEntry("access-control-request-method", "post"));
			this.entries.Add(new HeaderEntry("alt-svc", "clear"));
			this.entries.Add(new HeaderEntry("authorization", ""));
			this.entries.Add(new HeaderEntry("content-security-policy", "script-src 'none';object-src 'none';base-uri 'none'"));
			this.entries.Add(new HeaderEntry("early-data", "1"));
			this.entries.Add(new HeaderEntry("expect-ct", ""));
			this.entries.Add(new HeaderEntry("forwarded", ""));
			this.entries.Add(new HeaderEntry("if-range", ""));
			this.entries.Add(new HeaderEntry("origin", ""));
			this.entries.Add(new HeaderEntry("purpose", "prefetch"));
			this.entries.Add(new HeaderEntry("server", ""));
			this.entries.Add(new HeaderEntry("timing-allow-origin", "*"));
			this.entries.Add(new HeaderEntry("upgrade-insecure-requests", "1"));
			this.entries.Add(new HeaderEntry("user-agent", ""));
			this.entries.Add(new HeaderEntry("x-forwarded-for", ""));
			this.entries.Add(new HeaderEntry("x-frame-options", "deny"));
			this.entries.Add(new HeaderEntry("x-frame-options", "sameorigin"));
		}
	}

	/// <summary>
	/// Holds QUIC transport parameters with local defaults. Encode serialises them for sending,
	/// Decode overwrites them from received bytes, and ToString renders each value under its
	/// parameter name for logging.
	/// </summary>
	internal sealed class TransportParameters2
	{
		public byte[] OriginalDestinationConnectionId= ProviderBase.EmptyBytes;

		public int MaxIdleTimeout= 30000;

		public byte[] StatelessResetToken= ProviderBase.EmptyBytes;

		public int MaxUdpPayloadSize= 1252;

		public int InitialMaxData= 786432;

		public int InitialMaxStreamDataBidiLocal= 524288;

		public int InitialMaxStreamDataBidiRemote= 524288;

		public int InitialMaxStreamDataUni= 524288;

		public int InitialMaxStreamsBidi= 100;

		public int InitialMaxStreamsUni= 100;

		public int AckDelayExponent= 3;

		public int MaxAckDelay= 26;

		public bool DisableActiveMigration= false;

		public int SpareValue= 0;

		public int ActiveConnectionIdLimit= 4;

		public byte[] InitialSourceConnectionId= ProviderBase.EmptyBytes;

		public byte[] RetrySourceConnectionId= ProviderBase.EmptyBytes;

		public byte[] Encode()
		{
			VarIntBuffer buffer= new VarIntBuffer();
			// The identifier has the form 31 * N + 27, a pattern QUIC reserves for parameters a
			// peer must ignore. Example: N = 2 gives 89.
			int reservedId = 27+ 31* RandomHelper.NextRandom(100);
			int reservedLength= RandomHelper.NextRandom(16);
			// The reserved parameter goes first as id, length and then the result of
			// HashHelper.XB(reservedLength). A peer must therefore skip an unknown id by its
			// length, as Decode's default case does.
			buffer.WriteVarInt(reservedId);
			buffer.WriteVarInt(reservedLength);
			buffer.WriteBytes(HashHelper.XB(reservedLength));
			// Numbered parameters follow as id/value pairs through WriteVarIntPair. Their order is
			// not significant to Decode, which dispatches on each id as it reads it.
			buffer.WriteVarIntPair(5L, (long)this.InitialMaxStreamDataBidiLocal);
			buffer.WriteVarIntPair(6L, (long)this.InitialMaxStreamDataBidiRemote);
			buffer.WriteVarIntPair(7L, (long)this.InitialMaxStreamDataUni);
			buffer.WriteVarIntPair(4L, (long)this.InitialMaxData);
			buffer.WriteVarIntPair(8L, (long)this.InitialMaxStreamsBidi);
			buffer.WriteVarIntPair(9L, (long)this.InitialMaxStreamsUni);
			buffer.WriteVarIntPair(1L, (long)this.MaxIdleTimeout);
			buffer.WriteVarIntPair(3L, (long)this.MaxUdpPayloadSize);
			// max_ack_delay is sent only when it differs from 25. With the field default of 26 it
			// is written; setting it to 25 omits it.
			if (!this.MaxAckDelay.Equals(25))
			{
				buffer.WriteVarIntPair(11L, (long)this.MaxAckDelay);
			}
			// ack_delay_exponent is omitted at 3, so the field's initial value produces no entry.
			if (!this.AckDelayExponent.Equals(3))
			{
				buffer.WriteVarIntPair(10L, (long)this.AckDelayExponent);
			}
			// disable_active_migration carries no value: id 12 followed by a zero length, which
			// Decode's case 12 requires.
			if (this.DisableActiveMigration)
			{
				buffer.WriteVarInt(12L);
				buffer.WriteVarInt(0L);
			}
			// The reset token is written only when it is exactly 16 bytes long; an empty token or
			// one of any other length is left out entirely.
			if (this.StatelessResetToken.Length == 16)
			{
				buffer.WriteVarInt(2L);
				buffer.WriteVarInt(16L);
				buffer.WriteBytes(this.StatelessResetToken);
			}
			// Connection ids are sent only when non-empty, each as its id followed by
			// WriteLengthPrefixedBytes2 of the bytes.
			if (this.OriginalDestinationConnectionId.Length != 0)
			{
				buffer.WriteVarInt(0L);
				buffer.WriteLengthPrefixedBytes2(this.OriginalDestinationConnectionId);
			}
			// active_connection_id_limit is written unconditionally, with 4 as its default.
			buffer.WriteVarIntPair(14L, (long)this.ActiveConnectionIdLimit);
			if (this.InitialSourceConnectionId.Length!= 0)
			{
				buffer.WriteVarInt(15L);
				buffer.WriteLengthPrefixedBytes2(this.InitialSourceConnectionId);
			}
			return buffer.ToArray();
		}

		/// <summary>
		/// Reads id-prefixed parameters until no data remains, stores each known one, and skips
		/// unknown ids by their length. Numeric fields are reset first, so an absent parameter
		/// reads as 0 and MaxUdpPayloadSize reads as 65527. AckDelayExponent, MaxAckDelay,
		/// DisableActiveMigration and the byte-array fields are not reset and keep their earlier
		/// values when missing.
		/// </summary>
		public void Decode(byte[] data)
		{
			VarIntBuffer reader= new VarIntBuffer(data);
			this.MaxIdleTimeout= 0;
			this.MaxUdpPayloadSize= 65527;
			this.InitialMaxData= 0;
			this.InitialMaxStreamDataBidiLocal= 0;
			this.InitialMaxStreamDataBidiRemote= 0;
			this.InitialMaxStreamDataUni= 0;
			this.InitialMaxStreamsBidi= 0;
			this.InitialMaxStreamsUni= 0;
			this.ActiveConnectionIdLimit= 0;
			while (reader.GetRemaining()> 0L)
			{
				// Each parameter starts with its id; the (int) cast maps the value from GetLength
				// onto the switch cases.
				int parameterId= (int)reader.GetLength();
				switch (parameterId)
				{
				case 0:
					// Byte-valued parameters take exactly the declared length, which
					// ReadParameterLength checks against the remaining data before ReadBytes runs.
					this.OriginalDestinationConnectionId= reader.ReadBytes(ReadParameterLength(reader));
					break;
				case 1:
					this.MaxIdleTimeout= ReadParameterValue(reader);
					break;
				case 2:
					this.StatelessResetToken= reader.ReadBytes(ReadParameterLength(reader));
					break;
				case 3:
					this.MaxUdpPayloadSize= ReadParameterValue(reader);
					break;
				case 4:
					this.InitialMaxData= ReadParameterValue(reader);
					break;
				case 5:
					this.InitialMaxStreamDataBidiLocal= ReadParameterValue(reader);
					break;
				case 6:
					this.InitialMaxStreamDataBidiRemote= ReadParameterValue(reader);
					break;
				case 7:
					this.InitialMaxStreamDataUni= ReadParameterValue(reader);
					break;
				case 8:
					this.InitialMaxStreamsBidi= ReadParameterValue(reader);
					break;
				case 9:
					this.InitialMaxStreamsUni= ReadParameterValue(reader);
					break;
				case 10:
					this.AckDelayExponent= ReadParameterValue(reader);
					// Exponents above 20 throw, which ends decoding and keeps whatever fields were
					// already set.
					if (this.AckDelayExponent > 20)
					{
						throw new MailProtocolException(-1, "invalid ack_delay_exponent");
					}
					break;
				case 11:
					this.MaxAckDelay= ReadParameterValue(reader);
					// Values of 16384 or more throw; 16383 is the largest accepted.
					if (this.MaxAckDelay >= 16384)
					{
						throw new MailProtocolException(-1, "invalid max_ack_delay");
					}
					break;
				case 12:
					// Here the parameter's length itself is read and must be 0; any payload makes
					// the parameter invalid.
					if (reader.GetLength()!= 0L)
					{
						throw new MailProtocolException(-1, "wrong length for disable_active_migration");
					}
					this.DisableActiveMigration= true;
					break;
				case 13:
					// Id 13 is consumed by length and discarded, so its content is not stored.
					reader.ReadBytes(ReadParameterLength(reader));
					break;
				case 14:
					this.ActiveConnectionIdLimit= ReadParameterValue(reader);
					break;
				case 15:
					this.InitialSourceConnectionId= reader.ReadBytes(ReadParameterLength(reader));
					break;
				case 16:
					this.RetrySourceConnectionId= reader.ReadBytes(ReadParameterLength(reader));
					break;
				// Unknown ids, including reserved ones like the one Encode emits, are skipped by
				// length so later parameters still decode.
				default:
					reader.ReadBytes(ReadParameterLength(reader));
					break;
				}
			}
		}

		/// <summary>
		/// Reads a length and rejects a negative one or one larger than the data left, so a later
		/// ReadBytes cannot run past the end. The cast to int happens only after that check.
		/// </summary>
		private static int ReadParameterLength(VarIntBuffer reader)
		{
			long length= reader.GetLength();
			if (length < 0L || length > reader.GetRemaining())
			{
				throw new MailProtocolException(-1, "transport parameter length exceeds remaining data");
			}
			return (int)length;
		}

		/// <summary>
		/// Reads and bounds-checks the length, then reads one integer as the value; the declared
		/// length is not compared with the bytes that integer used. Values above int.MaxValue are
		/// clamped (3000000000 becomes 2147483647), and negative values throw.
		/// </summary>
		private static int ReadParameterValue(VarIntBuffer reader)
		{
			ReadParameterLength(reader);
			long value= reader.GetLength();
			if (value < 0L)
			{
				throw new MailProtocolException(-1, "invalid transport parameter value");
			}
			return value > (long)int.MaxValue ? int.MaxValue : (int)value;
		}

		/// <summary>
		/// Prints every field in parameter-id order, with byte arrays as hex via
		/// RandomHelper.ToHexString. preferred_address appears only as a fixed placeholder because
		/// no field stores it.
		/// </summary>
		public override string ToString()
		{
			return string.Concat(new string[]
			{
				"original_destination_connection_id(",
				RandomHelper.ToHexString(this.OriginalDestinationConnectionId),
				") max_idle_timeout(",
				this.MaxIdleTimeout.ToString(),
				") stateless_reset_token(",
				RandomHelper.ToHexString(this.StatelessResetToken),
				") max_udp_payload_size(",
				this.MaxUdpPayloadSize.ToString(),
				") initial_max_data(",
				this.InitialMaxData.ToString(),
				") initial_max_stream_data_bidi_local(",
				this.InitialMaxStreamDataBidiLocal.ToString(),
				") initial_max_stream_data_bidi_remote(",
				this.InitialMaxStreamDataBidiRemote.ToString(),
				") initial_max_stream_data_uni(",
				this.InitialMaxStreamDataUni.ToString(),
				") initial_max_streams_bidi(",
				this.InitialMaxStreamsBidi.ToString(),
				") initial_max_streams_uni(",
				this.InitialMaxStreamsUni.ToString(),
				") ack_delay_exponent(",
				this.AckDelayExponent.ToString(),
				") max_ack_delay(",
				this.MaxAckDelay.ToString(),
				") disable_active_migration(",
				this.DisableActiveMigration.ToString(),
				") preferred_address(...) active_connection_id_limit(",
				this.ActiveConnectionIdLimit.ToString(),
				") initial_source_connection_id(",
				RandomHelper.ToHexString(this.InitialSourceConnectionId),
				") retry_source_connection_id(",
				RandomHelper.ToHexString(this.RetrySourceConnectionId),
				")"
			});
		}
	}

	/// <summary>
	/// Tracks a current secret, a next secret and the secret the next one replaced, plus a list of
	/// pending secrets ordered by packet number.
	/// </summary>
	internal sealed class KeySchedule
	{
		private ObjectList2 currentEntries= new ObjectList2();

		private ObjectList2 pendingEntries= new ObjectList2();

		private SecretEntry current= null;

		private SecretEntry next= null;

		private long sequence= 0L;

		private byte[] previousSecret= ProviderBase.EmptyBytes;

		/// <summary>
		/// Both starting entries come from CreateEntry with HashHelper.XB(8) and PacketNumber 0.
		/// current is the first item of currentEntries and next the first item of pendingEntries.
		/// </summary>
		public KeySchedule()
		{
			this.current= this.CreateEntry();
			this.next= this.CreateEntry();
			this.currentEntries.Add(this.current);
			this.pendingEntries.Add(this.next);
		}

		public byte[] GetCurrentSecret()
		{
			return this.current.Secret;
		}

		public byte[] GetNextSecret()
		{
			return this.next.Secret;
		}

		public byte[] GetPreviousSecret()
		{
			return this.previousSecret;
		}

		/// <summary>
		/// Replaces the next secret only when the bytes differ, moving the old next secret into
		/// previousSecret. Passing the same secret again changes nothing, so previousSecret keeps
		/// its value. The current secret is not touched here.
		/// </summary>
		public void RotateSecret(byte[] secret)
		{
			if (!ByteBuffer.BytesEqual(secret, this.next.Secret))
			{
				this.previousSecret= this.next.Secret;
				this.next.Secret= secret;
			}
		}

		/// <summary>
		/// Keeps pendingEntries in ascending PacketNumber order. The new entry goes to
		/// pendingEntries.D with the index of the first entry whose number is strictly greater, or
		/// is appended if there is none. Example: with numbers 0, 10, 20 and packetNumber 15 the
		/// index is 2; an equal number such as 10 lands after the existing 10.
		/// </summary>
		public void InsertPendingSecret(byte[] secret, long packetNumber)
		{
			for (int index= 0; index< this.pendingEntries.Count; index++)
			{
				SecretEntry entry= (SecretEntry) this.pendingEntries[index];
				if (entry.PacketNumber> packetNumber)
				{
					this.pendingEntries.D(new SecretEntry(secret, packetNumber), index);
					return;
				}
			}
			this.pendingEntries.Add(new SecretEntry(secret, packetNumber));
		}

		private SecretEntry CreateEntry()
		{
			return new SecretEntry(HashHelper.XB(8));
		}
	}

	/// <summary>
	/// Pairs a secret with a packet number; the one-argument constructor leaves PacketNumber at 0.
	/// </summary>
	internal sealed class SecretEntry
	{
		public byte[] Secret= null;

		public long PacketNumber= 0L;

		public int Flags= 0;

		public SecretEntry(byte[] secret)
		{
			this.Secret= secret;
		}

		public SecretEntry(byte[] secret, long packetNumber)
		{
			this.Secret= secret;
			this.PacketNumber= packetNumber;
		}
	}

	/// <summary>
	/// A doubly linked list of inclusive packet-number ranges, ascending from head to tail. The
	/// ranges are disjoint and never adjacent, because touching ranges are merged on insert; head
	/// == null means the set is empty.
	/// </summary>
	internal sealed class AckRangeSet
	{
		private PacketRange head= null;

		private PacketRange tail= null;

		public bool IsEmpty()
		{
			return this.head== null;
		}

		/// <summary>
		/// Returns the highest range, or null when the set is empty.
		/// </summary>
		public PacketRange GetTail()
		{
			if (this.IsEmpty())
			{
				return null;
			}
			return this.tail;
		}

		/// <summary>
		/// Builds a new list of the ranges from lowest to highest. The PacketRange objects
		/// themselves are shared, so changing them alters the set.
		/// </summary>
		public ObjectList2 GetRanges()
		{
			ObjectList2 ranges= new ObjectList2();
			for (PacketRange range= this.head; range!= null; range= range.Next)
			{
				ranges.Add(range);
			}
			return ranges;
		}

		/// <summary>
		/// Returns true when the number is new and false when it already lies inside a range. The
		/// search starts at the tail and walks Previous, so numbers at or near the top take few
		/// steps.
		/// </summary>
		public bool AddPacketNumber(long packetNumber)
		{
			if (this.tail== null)
			{
				this.tail= new PacketRange(packetNumber);
				this.head= this.tail;
				return true;
			}
			PacketRange inserted= null;
			PacketRange following= null;
			PacketRange range= this.tail;
			while (range!= null)
			{
				// The number is more than one below this range's Start, so it belongs further
				// down.
				if (packetNumber< range.Start- 1L)
				{
					range= range.Previous;
				}
				else
				{
					// A number directly below Start extends the range downward, after which the
					// lower neighbour may touch it and is merged. Example: ranges [1,3] and [5,8]
					// with 4 give [1,8].
					if (packetNumber== range.Start- 1L)
					{
						range.Start-= 1L;
						this.MergeWithPrevious(range);
						return true;
					}
					if (packetNumber>= range.Start && packetNumber<= range.End)
					{
						return false;
					}
					// A number directly above End extends the range upward, then the upper
					// neighbour is checked for a merge.
					if (packetNumber== range.End+ 1L)
					{
						range.End+= 1L;
						this.MergeWithNext(range);
						return true;
					}
					// Otherwise the number lies above End + 1 and below the next range's Start -
					// 1. It becomes a new single-number range after this one, and the new tail if
					// nothing follows. Example: [1,8] with 10 adds [10,10] as the tail.
					inserted= new PacketRange(packetNumber);
					following= range.Next;
					inserted.Previous= range;
					inserted.Next= following;
					range.Next= inserted;
					if (following!= null)
					{
						following.Previous= inserted;
					}
					else
					{
						this.tail= inserted;
					}
					return true;
				}
			}
			// Reached only when the number is more than one below every range, e.g. 0 with head
			// [2,5]; it becomes the new head. The list is non-empty here, so head is not null.
			inserted= new PacketRange(packetNumber);
			following= this.head;
			inserted.Next= following;
			following.Previous= inserted;
			this.head= inserted;
			return true;
		}

		/// <summary>
		/// Deletes the numbers covered by the [low, high] pairs in ackRanges, walking stored ranges
		/// from head and pairs from index 0 together. It returns a flat list of boxed start/end
		/// values. The array must hold whole pairs. A pair that reaches past a range's end stays
		/// current for the following ranges, so one wide pair can cut through several stored
		/// ranges.
		/// </summary>
		public ObjectList2 RemoveAckedRanges(long[] ackRanges)
		{
			ObjectList2 removed= new ObjectList2();
			PacketRange range= this.head;
			int index= 0;
			while (range!= null && index< ackRanges.Length)
			{
				long low= ackRanges[index];
				long high= ackRanges[index+ 1];
				if (low< range.Start)
				{
					// The pair lies wholly below this range, and later ranges are higher, so the
					// pair can touch none of them and is skipped.
					if (high< range.Start)
					{
						index+= 2;
					}
					else if (high< range.End)
					{
						removed.Add(range.Start);
						removed.Add(high);
						range.Start= high+ 1L;
						index+= 2;
					}
					else
					{
						removed.Add(range.Start);
						removed.Add(range.End);
						PacketRange unlinked= range;
						range= range.Next;
						this.Unlink(unlinked);
					}
				}
				else
				{
					// The pair starts above this range, so the walk moves to the next stored range
					// with the same pair.
					if (low> range.End)
					{
						range= range.Next;
						continue;
					}
					if (high< range.End)
					{
						if (low== range.Start)
						{
							removed.Add(range.Start);
							removed.Add(high);
							range.Start= high+ 1L;
							index+= 2;
						}
						else
						{
							removed.Add(low);
							removed.Add(high);
							PacketRange lowerPart= new PacketRange(range.Start, low- 1L);
							range.Start= high+ 1L;
							this.InsertBefore(range, lowerPart);
							index+= 2;
						}
					}
					else if (low== range.Start)
					{
						removed.Add(range.Start);
						removed.Add(range.End);
						PacketRange unlinked= range;
						range= range.Next;
						this.Unlink(unlinked);
					}
					else
					{
						// The pair starts inside the range and runs past End; the range is cut to
						// end at low - 1 and the walk moves on with the same pair.
						removed.Add(range.Start);
						removed.Add(low);
						range.End= low- 1L;
						range= range.Next;
					}
				}
			}
			return removed;
		}

		/// <summary>
		/// Detaches a range and fixes head, tail and neighbour links. Its own links are cleared
		/// afterward, so a caller must read Next before calling, as RemoveAckedRanges does.
		/// </summary>
		private void Unlink(PacketRange range)
		{
			if (this.head== range)
			{
				this.head= range.Next;
			}
			if (this.tail== range)
			{
				this.tail= range.Previous;
			}
			if (range.Previous!= null)
			{
				range.Previous.Next= range.Next;
			}
			if (range.Next!= null)
			{
				range.Next.Previous= range.Previous;
			}
			range.Previous= null;
			range.Next= null;
		}

		/// <summary>
		/// Links inserted directly before range; tail never changes because range still follows it.
		/// </summary>
		private void InsertBefore(PacketRange range, PacketRange inserted)
		{
			if (this.head== range)
			{
				this.head= inserted;
			}
			inserted.Previous= range.Previous;
			inserted.Next= range;
			if (range.Previous!= null)
			{
				range.Previous.Next= inserted;
			}
			range.Previous= inserted;
		}

		/// <summary>
		/// When the previous range ends right before this one starts, the previous range absorbs
		/// this one and this one is unlinked.
		/// </summary>
		private void MergeWithPrevious(PacketRange range)
		{
			if (range.Previous!= null && range.Previous.End+ 1L== range.Start)
			{
				range.Previous.End= range.End;
				this.Unlink(range);
			}
		}

		/// <summary>
		/// When this range ends right before the next one starts, the next range absorbs this one,
		/// keeping the later node in the list.
		/// </summary>
		private void MergeWithNext(PacketRange range)
		{
			if (range.Next!= null && range.End+ 1L== range.Next.Start)
			{
				range.Next.Start= range.Start;
				this.Unlink(range);
			}
		}
	}

	/// <summary>
	/// Node of AckRangeSet covering Start to End inclusive; AckRangeSet maintains Previous and
	/// Next.
	/// </summary>
	internal sealed class PacketRange
	{
		public long Start= -1L;

		public long End= -1L;

		public PacketRange Previous= null;

		public PacketRange Next= null;

		public PacketRange(long packetNumber)
		{
			this.Start= packetNumber;
			this.End= packetNumber;
		}

		public PacketRange(long start, long end)
		{
			this.Start= start;
			this.End= end;
		}

		/// <summary>
		/// Counts both ends: [4,6] gives 6 - 4 + 1 = 3, and a single number gives 1.
		/// </summary>
		public long Length()
		{
			return this.End- this.Start+ 1L;
		}
	}

	/// <summary>
	/// Captures a sent packet at construction: its number, the SentTime passed in, its payload
	/// length and flags, plus the packet itself for later frame inspection.
	/// </summary>
	internal sealed class SentPacketInfo
	{
		private QuicPacket packet;

		internal long PacketNumber;

		internal long SentTime;

		internal int PacketSize;

		internal bool IsInFlight;

		internal bool IsAckEliciting;

		public SentPacketInfo(QuicPacket packet, long sentTime)
		{
			this.packet= packet;
			this.PacketNumber= packet.GetPacketNumber();
			this.SentTime= sentTime;
			this.PacketSize= packet.GetPayloadLength();
			this.IsAckEliciting= packet.IsAckEliciting();
			// IsInFlight is set from HasTerminalFrame, the same test LossDetector.OnPacketSent
			// uses to decide whether a packet is tracked at all.
			this.IsInFlight= packet.HasTerminalFrame();
		}

		/// <summary>
		/// True only for ShortHeaderPacket instances; ProcessAckFrame uses it to decide whether the
		/// peer's ACK delay enters the RTT sample.
		/// </summary>
		public bool IsSpecialPacket()
		{
			return this.packet is ShortHeaderPacket;
		}

		public QuicPacket GetPacket()
		{
			return this.packet;
		}
	}

	/// <summary>
	/// Per-space record of unacknowledged packets, keyed by packet number in SentPackets. It also
	/// holds the largest acked and sent numbers, the pending time-threshold loss deadline
	/// (LossTime2, 0 when none) and the send time of the last in-flight ack-eliciting packet. The
	/// walks below start at SentPackets.B() and follow Previous, and their comparisons rely on that
	/// order visiting increasing packet numbers.
	/// </summary>
	internal sealed class PacketNumberSpace
	{
		internal SortedNodeList SentPackets= new SortedNodeList();

		internal long LargestAcked= -1L;

		internal long LargestSent= -1L;

		internal long LossTime2= 0L;

		internal long LastAckElicitingSent= 0L;

		private LossDetector lossDetector= null;

		/// <summary>
		/// GetAckedPackets reuses this list and DetectLostPackets reuses lostPackets. A list
		/// returned by one call is cleared by the next, so callers must finish with it first.
		/// </summary>
		private ObjectList2 ackedPackets= new ObjectList2();

		private ObjectList2 lostPackets= new ObjectList2();

		public PacketNumberSpace(LossDetector detector)
		{
			this.lossDetector= detector;
		}

		public void OnPacketSent(QuicPacket packet)
		{
			long packetNumber= packet.GetPacketNumber();
			SentPacketInfo info= new SentPacketInfo(packet, Clock2.J());
			this.SentPackets.InsertSorted(packetNumber, info);
			if (packetNumber> this.LargestSent)
			{
				this.LargestSent= packetNumber;
			}
			// Only ack-eliciting packets are reported to ApplyCongestionWindow on the connection
			// in lossDetector.t. They move LastAckElicitingSent only when they are also in flight.
			if (info.IsAckEliciting)
			{
				if (info.IsInFlight)
				{
					this.LastAckElicitingSent= info.SentTime;
				}
				this.lossDetector.t.ApplyCongestionWindow(info);
			}
		}

		/// <summary>
		/// Raises LargestAcked first, because DetectLostPackets judges losses against it. It then
		/// removes the acked packets, takes an RTT sample, declares losses, and reports lost and
		/// then acked packets to the connection. It returns false without loss detection when the
		/// frame acknowledges nothing still tracked, e.g. a repeated ACK.
		/// </summary>
		public bool ProcessAckFrame(AckFrame ack, long receiveTime)
		{
			long largest= ack.GetLargestAcked();
			if (largest > this.LargestAcked)
			{
				this.LargestAcked= largest;
			}
			ObjectList2 acked= this.GetAckedPackets(ack);
			if (acked.Count== 0)
			{
				return false;
			}
			// GetAckedPackets collects in ascending order, so the last element holds the highest
			// newly acked number.
			SentPacketInfo newest= (SentPacketInfo) acked[acked.Count- 1];
			// An RTT sample is taken only when the frame's largest acknowledged packet is itself
			// newly acked and at least one acked packet was in flight; otherwise the sample would
			// time an older packet.
			if (newest.PacketNumber== ack.GetLargestAcked() && this.ContainsInFlight(acked))
			{
				int ackDelay= 0;
				// For short-header packets, the peer's reported delay is converted through
				// AckFrame.EncodeAckDelay with the connection's G() value and capped at the peer's
				// max_ack_delay; other packets keep ackDelay at 0. Example: a converted 40 with
				// MaxAckDelay 26 gives 26.
				if (newest.IsSpecialPacket())
				{
					long peerAckDelay= AckFrame.EncodeAckDelay(ack.AckDelay, this.lossDetector.t.G());
					ackDelay= (int)System.Math.Min(peerAckDelay, (long)this.lossDetector.t.GetPeerTransportParameters().MaxAckDelay);
				}
				// The sample is receiveTime minus the stored SentTime, narrowed to int.
				this.lossDetector.RttStats.UpdateRtt((int)(receiveTime- newest.SentTime), ackDelay);
				if (this.lossDetector.t.ShouldLogRtt())
				{
					this.lossDetector.t.LogDebug(this.lossDetector.RttStats.ToString());
				}
			}
			// Runs after LargestAcked was raised and the acked packets were removed, so only
			// still-unacked packets can be declared lost.
			ObjectList2 lost= this.DetectLostPackets();
			if (lost.Count > 0)
			{
				this.lossDetector.t.ProcessLostPackets(lost);
			}
			this.lossDetector.t.ProcessAckedPackets(acked);
			this.LogPackets("On receive ACK", acked, lost);
			// Always true here, since the empty case returned earlier.
			return acked.Count > 0;
		}

		/// <summary>
		/// Returns the first in-flight packet met on the walk, handing its node to
		/// SentPackets.B(node), or returns null when none is in flight. Packets not in flight are
		/// passed over and left in place.
		/// </summary>
		public SentPacketInfo RemoveFirstInFlight()
		{
			DoublyLinkedList.Node node= this.SentPackets.B();
			while (node!= null)
			{
				SentPacketInfo info= (SentPacketInfo) node.Value;
				if (!info.IsInFlight)
				{
					node= node.Previous;
				}
				else
				{
					this.SentPackets.B(node);
					return info;
				}
			}
			return null;
		}

		/// <summary>
		/// Matches the frame's ranges against tracked packets in one forward pass. AckRanges holds
		/// [start, end] pairs from highest to lowest, so the walk begins with the last pair (the
		/// lowest range) and moves to earlier pairs as packet numbers rise. Example: tracked 1 to 6
		/// with AckRanges [5,6,1,2] collects 1, 2, 5 and 6 and leaves 3 and 4.
		/// </summary>
		public ObjectList2 GetAckedPackets(AckFrame ack)
		{
			this.ackedPackets.Clear();
			DoublyLinkedList.Node node= this.SentPackets.B();
			if (node == null)
			{
				return this.ackedPackets;
			}
			SentPacketInfo info= (SentPacketInfo) node.Value;
			int rangeIndex= ack.AckRanges.Length- 2;
			while (node!= null && rangeIndex>= 0)
			{
				long rangeStart= ack.AckRanges[rangeIndex];
				long rangeEnd= ack.AckRanges[rangeIndex+ 1];
				// The current packet lies inside the range: it and every following packet up to
				// rangeEnd are gathered as one run, and the run's first and last nodes are handed
				// to SentPackets.H.
				if (info.PacketNumber<= rangeEnd && info.PacketNumber>= rangeStart)
				{
					DoublyLinkedList.Node first= node;
					DoublyLinkedList.Node tail= node;
					while (node!= null && info.PacketNumber<= rangeEnd)
					{
						this.ackedPackets.Add(info);
						tail= node;
						node= node.Previous;
						if (node!= null)
						{
							info= (SentPacketInfo) node.Value;
						}
					}
					this.SentPackets.H(first, tail);
					rangeIndex-= 2;
				}
				else if (info.PacketNumber> rangeEnd)
				{
					rangeIndex-= 2;
				}
				else
				{
					// The packet lies below the range, so the walk skips forward past numbers this
					// range does not acknowledge.
					while (node!= null && info.PacketNumber< rangeStart)
					{
						node= node.Previous;
						if (node != null)
						{
							info= (SentPacketInfo)node.Value;
						}
					}
				}
			}
			return this.ackedPackets;
		}

		/// <summary>
		/// Multiplier for the time threshold: a packet counts as lost once it is older than 9/8 of
		/// the larger of the latest and smoothed RTT.
		/// </summary>
		public static double TimeThresholdFactor = 9.0 / 8.0;

		/// <summary>
		/// Scans tracked packets up to LargestAcked. A packet is lost when it was sent at or before
		/// Clock2.J() minus the threshold, or when LargestAcked is at least 3 above its number.
		/// Example: latest RTT 80 and smoothed 100 give a threshold of (long)(1.125 * 100) = 112;
		/// with LargestAcked 10, packet 7 is lost by count while packet 8 waits on the timer.
		/// </summary>
		public ObjectList2 DetectLostPackets()
		{
			this.lostPackets.Clear();
			this.LossTime2= 0L;
			long threshold = (long)(TimeThresholdFactor*System.Math.Max(lossDetector.RttStats.GetLatestRtt(), lossDetector.RttStats.GetSmoothedRtt()));
			// The floor of 1 keeps the threshold positive when both RTT values are 0.
			threshold = System.Math.Max(threshold, 1L);

			long lossTime = Clock2.J() - threshold;
			DoublyLinkedList.Node node= this.SentPackets.B();
			while (node != null)
			{
				DoublyLinkedList.Node current= node;
				SentPacketInfo info= (SentPacketInfo) current.Value;
				node= node.Previous;
				// Packets above LargestAcked cannot be judged yet, and since numbers only rise
				// from here, neither can any later one.
				if (info.PacketNumber > this.LargestAcked)
				{
					break;
				}
				if (info.SentTime <= lossTime || this.LargestAcked >= info.PacketNumber+ 3L)
				{
					this.SentPackets.B(current);
					this.lostPackets.Add(info);
					if (info.SentTime <= lossTime)
					{
						if (this.lossDetector.t.ShouldLogLossDetection())
						{
							this.lossDetector.Log("Packet lost detected: PktNum(" + info.PacketNumber.ToString() + "), Reason: Time threshold exceed. SendTime(" + info.SentTime.ToString() + "), LossTime(" + lossTime.ToString() + ")");
						}
					}
					else
					{
						if (this.lossDetector.t.ShouldLogLossDetection())
						{
							this.lossDetector.Log("Packet lost detected: PktNum(" + info.PacketNumber.ToString() + "), Reason: Packet threshold exceed. CurrentAckedPacketNum(" + this.LargestAcked.ToString() + ")");
						}
					}
				}
				else
				{
					// Packets not yet lost set LossTime2 to the earliest moment any of them would
					// cross the time threshold. 0 marks no pending deadline, which is why
					// LossTime2 is reset at the top.
					if (LossTime2 == 0L)
					{
						LossTime2 = info.SentTime + threshold;
					}
					else
					{
						LossTime2 = System.Math.Min(LossTime2, info.SentTime + threshold);
					}
				}
			}
			return this.lostPackets;
		}

		/// <summary>
		/// True while any packet is still tracked, whether or not it counts as in flight.
		/// </summary>
		public bool HasInFlight()
		{
			return this.SentPackets.B()!= null;
		}

		/// <summary>
		/// Collects every tracked packet carrying a StreamFrame for streamId and hands each one's
		/// node to SentPackets.B. A packet is taken once even if it carries several such frames.
		/// The next node is read before the current one is handed over, so the walk continues from
		/// the saved link.
		/// </summary>
		public ObjectList2 TakePacketsWithStreamFrame(long streamId)
		{
			ObjectList2 taken= new ObjectList2();
			DoublyLinkedList.Node node= this.SentPackets.B();
			while (node!= null)
			{
				DoublyLinkedList.Node current= node;
				node= node.Previous;
				SentPacketInfo info= (SentPacketInfo) current.Value;
				ObjectList2 frames= info.GetPacket().GetFrames();
				for (int i= 0; i< frames.Count; i++)
				{
					Frame frame= (Frame) frames[i];
					if (frame is StreamFrame)
					{
						StreamFrame streamFrame= (StreamFrame) frame;
						if (streamFrame.StreamId == streamId)
						{
							taken.Add(info);
							this.SentPackets.B(current);
							break;
						}
					}
				}
			}
			return taken;
		}

		private bool ContainsInFlight(ObjectList2 packets)
		{
			for (int i= 0; i< packets.Count; i++)
			{
				SentPacketInfo info= (SentPacketInfo) packets[i];
				if (info.IsInFlight)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Builds the log line only when loss-detection logging is on; the UnAcked part lists what
		/// SentPackets still holds after this ACK.
		/// </summary>
		private void LogPackets(string title, ObjectList2 acked, ObjectList2 lost)
		{
			if (!this.lossDetector.t.ShouldLogLossDetection())
			{
				return;
			}
			string text= title;
			text= string.Concat(text, ", Acked Packets: [", this.FormatPacketNumbers(acked), "]");
			text= string.Concat(text, ", Loss Packets: [", this.FormatPacketNumbers(lost), "]");
			text= string.Concat(text, ", UnAcked Packets: [", this.FormatPacketNumbers(this.SentPackets.ToList()), "]");
			this.lossDetector.Log(text);
		}

		/// <summary>
		/// Returns "EMPTY" for a null or empty list, otherwise comma-separated numbers such as
		/// 1,2,5.
		/// </summary>
		private string FormatPacketNumbers(ObjectList2 packets)
		{
			if (packets== null || packets.Count== 0)
			{
				return "EMPTY";
			}
			string text= "";
			for (int i= 0; i< packets.Count; i++)
			{
				SentPacketInfo info= (SentPacketInfo) packets[i];
				if (i > 0)
				{
					text+= ",";
				}
				text+= info.PacketNumber.ToString();
			}
			return text;
		}
	}

	internal sealed partial class LossDetector
	{
		/// <summary>
		/// Indexed by packet type code: 0 initial, 1 handshake, 2 application, matching the names
		/// used in GetPtoTimeAndSpace and DiscardSpace.
		/// </summary>
		private PacketNumberSpace[] spaces;

		public long BytesSent;

		public long BytesAcked;

		public long BytesLost;

		internal RttEstimator RttStats;

		/// <summary>
		/// Counts consecutive probe timeouts, and each one doubles the probe duration in
		/// GetPtoTimeAndSpace. It returns to 0 on a new ACK once IsReadyForData holds, or when a
		/// space is discarded.
		/// </summary>
		internal int PtoCount;

		/// <summary>
		/// Deadline set by SetLossDetectionTimer; 0 means the timer is off.
		/// </summary>
		internal long LossDetectionTimer;

		/// <summary>
		/// The connection is kept in t and supplies the shared RTT estimator. All three spaces
		/// point back to this detector for RTT, logging and connection calls.
		/// </summary>
		public LossDetector(QuicConnection2 connection)
		{
			this.spaces = new PacketNumberSpace[3];
			this.BytesSent = 0L;
			this.BytesAcked = 0L;
			this.BytesLost = 0L;
			this.t = null;
			this.RttStats = null;
			this.PtoCount = 0;
			this.LossDetectionTimer = 0L;
			this.t = connection;
			this.RttStats = this.t.GetRttEstimator();
			this.spaces[0] = new PacketNumberSpace(this);
			this.spaces[1]= new PacketNumberSpace(this);
			this.spaces[2]= new PacketNumberSpace(this);
		}

		/// <summary>
		/// Ignores a packet whose HasTerminalFrame is false or whose type code is negative. Other
		/// packets are recorded in the space chosen by their type code, and ack-eliciting ones
		/// rearm the timer because the probe deadline may have moved.
		/// </summary>
		public void OnPacketSent(QuicPacket packet)
		{
			if (!packet.HasTerminalFrame() || packet.GetPacketTypeCode()< 0)
			{
				return;
			}
			this.spaces[packet.GetPacketTypeCode()].OnPacketSent(packet);
			if (packet.IsAckEliciting())
			{
				this.SetLossDetectionTimer();
			}
		}

		/// <summary>
		/// When the ACK newly acknowledges something, the space's LargestAcked goes to the TLS
		/// session through T(space, true, ...). PtoCount is reset only once IsReadyForData is true,
		/// and the timer is rearmed from the updated loss times.
		/// </summary>
		public void OnAckFrameReceived(int space, AckFrame ack, long receiveTime)
		{
			bool newlyAcked= this.spaces[space].ProcessAckFrame(ack, receiveTime);
			if (!newlyAcked)
			{
				return;
			}
			this.t.GetTlsSession().T(space, true, this.spaces[space].LargestAcked);
			if (this.t.IsReadyForData())
			{
				this.PtoCount= 0;
			}
			this.SetLossDetectionTimer();
		}

		public SentPacketInfo GetFirstInFlightPacket(int space)
		{
			return this.spaces[space].RemoveFirstInFlight();
		}

		/// <summary>
		/// Chooses the deadline in priority order. First comes a pending time-threshold loss time
		/// from any space. Next, the timer is off when nothing is tracked and IsReadyForData holds.
		/// Otherwise the probe-timeout time from GetPtoTimeAndSpace is used. The early return for
		/// the off case matters, since GetPtoTimeAndSpace throws in exactly that state.
		/// </summary>
		public void SetLossDetectionTimer()
		{
			long[] earliest= this.GetEarliestLossTime();
			long lossTime= earliest[0];
			if (lossTime != 0L)
			{
				this.LossDetectionTimer= lossTime;
				if (this.t.ShouldLogLossDetection())
				{
					this.Log("Update the LossDetectionTimer to " + this.LossDetectionTimer.ToString() + "(Time Threshold Loss Detection)");
				}
				return;
			}
			if (!this.HasHandshakeInFlight() && this.t.IsReadyForData())
			{
				this.LossDetectionTimer= 0L;
				return;
			}
			long[] pto= this.GetPtoTimeAndSpace();
			this.LossDetectionTimer= pto[0];
			if (this.t.ShouldLogLossDetection())
			{
				this.Log(string.Concat(new string[]
				{
					"Update the LossDetectionTimer to ",
					this.LossDetectionTimer.ToString(),
					"(PTO count(",
					this.PtoCount.ToString(),
					"))"
				}));
			}
		}

		/// <summary>
		/// Handles the timer firing. A pending loss time means packets in that space are now old
		/// enough to declare lost. Otherwise it is a probe timeout that asks the connection to send
		/// in a chosen space, after which PtoCount grows and the timer is rearmed with the doubled
		/// duration.
		/// </summary>
		public void OnLossDetectionTimeout()
		{
			long[] earliest= this.GetEarliestLossTime();
			long lossTime= earliest[0];
			int space= (int)earliest[1];
			if (lossTime != 0L)
			{
				ObjectList2 lost= this.spaces[space].DetectLostPackets();
				// A loss time was set for a tracked packet, so finding nothing lost throws.
				if (lost.Count == 0)
				{
					throw new MailProtocolException("BUG: lossPackets.size() == 0");
				}
				this.t.ProcessLostPackets(lost);
				if (this.t.ShouldLogLossDetection())
				{
					this.Log("Packets lost detected, Reason: Time threshold exceed.");
				}
				this.SetLossDetectionTimer();
				return;
			}
			// With nothing tracked, the probe goes to the handshake space (1) if handshake keys
			// exist, otherwise to the initial space (0), with false as the second argument. This
			// state is not expected once IsReadyForData holds, because SetLossDetectionTimer would
			// have turned the timer off.
			if (!this.HasHandshakeInFlight())
			{
				if (this.t.IsReadyForData())
				{
					throw new MailProtocolException("BUG: peerCompletedAddressValidation");
				}
				if (this.HasHandshakeKeys())
				{
					this.t.RequestSenderAction(1, false);
				}
				else
				{
					this.t.RequestSenderAction(0, false);
				}
			}
			else
			{
				if (this.t.ShouldLogLossDetection())
				{
					this.Log("PTO timeout, Try to send one/two more packets");
				}
				// With packets tracked, the probe targets the space whose probe deadline is
				// earliest and passes true.
				long[] pto= this.GetPtoTimeAndSpace();
				this.t.RequestSenderAction((int)pto[1], true);
			}
			this.PtoCount++;
			this.SetLossDetectionTimer();
		}

		/// <summary>
		/// Drops all tracking for the initial or handshake space and returns the packets it still
		/// held; the application space cannot be discarded. Clearing LossTime2 and
		/// LastAckElicitingSent keeps the space out of later timer choices, and PtoCount restarts
		/// at 0 before the timer is rearmed.
		/// </summary>
		public ObjectList2 DiscardSpace(int space)
		{
			if (space == 2)
			{
				throw new MailProtocolException("BUG: discard APP Packet Number Space");
			}
			PacketNumberSpace numberSpace= this.spaces[space];
			ObjectList2 result= numberSpace.SentPackets.ToList();
			numberSpace.SentPackets= new SortedNodeList();
			numberSpace.LastAckElicitingSent= 0L;
			numberSpace.LossTime2= 0L;
			this.PtoCount= 0;
			this.SetLossDetectionTimer();
			return result;
		}

		/// <summary>
		/// Returns {time, space} for the smallest non-zero LossTime2, preferring the lower space on
		/// ties. When all three are 0 it returns {0, 2}, because each zero test moves the choice
		/// on; callers test the time, not the space. Example: 0, 700, 500 gives {500, 2}.
		/// </summary>
		private long[] GetEarliestLossTime()
		{
			int space= 0;
			long lossTime= this.spaces[0].LossTime2;
			PacketNumberSpace handshakeSpace= this.spaces[1];
			if (lossTime == 0L || (handshakeSpace.LossTime2 != 0L && handshakeSpace.LossTime2 < lossTime))
			{
				space= 1;
				lossTime= handshakeSpace.LossTime2;
			}
			PacketNumberSpace applicationSpace= this.spaces[2];
			if (lossTime == 0L || (applicationSpace.LossTime2 != 0L && applicationSpace.LossTime2< lossTime))
			{
				space= 2;
				lossTime= applicationSpace.LossTime2;
			}
			return new long[]
			{
				lossTime,
				(long)space
			};
		}

		/// <summary>
		/// Returns {deadline, space}. The base duration is GetProbeTimeout(0) times 2^PtoCount,
		/// e.g. 300 with PtoCount 2 gives 1200. With nothing tracked, the deadline is Clock2.J()
		/// plus that duration in the handshake or initial space. Otherwise each space with tracked
		/// packets offers LastAckElicitingSent plus the duration, and the earliest wins.
		/// </summary>
		private long[] GetPtoTimeAndSpace()
		{
			PacketNumberSpace initialSpace= this.spaces[0];
			PacketNumberSpace handshakeSpace= this.spaces[1];
			PacketNumberSpace applicationSpace= this.spaces[2];
			long duration= this.RttStats.GetProbeTimeout(0L)*(long)(1 << this.PtoCount);
			if (!this.HasHandshakeInFlight())
			{
				if (this.t.IsReadyForData())
				{
					throw new MailProtocolException("BUG: peerCompletedAddressValidation");
				}
				if (this.HasHandshakeKeys())
				{
					return new long[]
					{
						Clock2.J()+ duration,
						1L
					};
				}
				return new long[]
				{
					Clock2.J()+ duration,
					0L
				};
			}
			else
			{
				long ptoTime= 0L;
				int space= 0;
				if (initialSpace.HasInFlight())
				{
					// A zero ptoTime means no candidate yet, so the first tracked space is taken
					// unconditionally.
					long initialTime= initialSpace.LastAckElicitingSent+ duration;
					if (ptoTime == 0L || (initialTime > 0L && initialTime < ptoTime))
					{
						ptoTime = initialTime;
						space = 0;
					}
				}
				if (handshakeSpace.HasInFlight())
				{
					long handshakeTime= handshakeSpace.LastAckElicitingSent+ duration;
					if (ptoTime == 0L || (handshakeTime > 0L && handshakeTime < ptoTime))
					{
						ptoTime = handshakeTime;
						space = 1;
					}
				}
				// The application space competes only once IsOneRttAvailable is true. It adds the
				// peer's max_ack_delay scaled by the same power of two, e.g. 26 * 4 = 104 more at
				// PtoCount 2.
				if (this.t.IsOneRttAvailable() && applicationSpace.HasInFlight())
				{
					long applicationTime= applicationSpace.LastAckElicitingSent+ duration+ (long)(this.t.GetPeerTransportParameters().MaxAckDelay*(1 << this.PtoCount));
					if (ptoTime == 0L || (applicationTime > 0L && applicationTime< ptoTime))
					{
						ptoTime= applicationTime;
						space= 2;
					}
				}
				return new long[]
				{
					ptoTime,
					(long)space
				};
			}
		}

		/// <summary>
		/// True when either r() or I() on the TLS session returns non-null.
		/// </summary>
		private bool HasHandshakeKeys()
		{
			return this.t.GetTlsSession().r()!= null || this.t.GetTlsSession().I()!= null;
		}

		/// <summary>
		/// True when any of the three spaces still tracks a packet.
		/// </summary>
		public bool HasHandshakeInFlight()
		{
			return this.spaces[0].HasInFlight() || this.spaces[1].HasInFlight() || this.spaces[2].HasInFlight();
		}

		/// <summary>
		/// Only the application space is searched for stream frames.
		/// </summary>
		public ObjectList2 TakeApplicationPacketsWithStream(long streamId)
		{
			return this.spaces[2].TakePacketsWithStreamFrame(streamId);
		}

		public void Log(string message)
		{
			this.t.LogDebug("[Send Manager] " + message);
		}
	}

	/// <summary>
	/// Receive-side state for one packet-number space: which numbers arrived, when the largest
	/// arrived, and whether and when an ACK frame should be sent. OnPacketReceived feeds it,
	/// QueueAckIfNeeded decides urgency, and BuildAck emits the frame and resets the counters.
	/// </summary>
	internal sealed class AckSender
	{
		internal AckRangeSet ReceivedRanges= new AckRangeSet();

		/// <summary>
		/// Added to the receive time to set AckAlarm; with the default of 0 the alarm is due at
		/// once.
		/// </summary>
		internal long AckDelay= 0L;

		internal int AckDelayExponent= 3;

		internal long LargestReceivedPacket= 0L;

		internal long LargestReceivedTime= 0L;

		/// <summary>
		/// Packet numbers below this are dropped without being recorded.
		/// </summary>
		internal long IgnoreBelow= 0L;

		/// <summary>
		/// Set when a new ack-eliciting packet arrived since the last frame; BuildAck returns null
		/// while it is false.
		/// </summary>
		internal bool AckNeeded= false;

		/// <summary>
		/// Set when an ACK should go out without waiting for AckAlarm.
		/// </summary>
		internal bool AckQueued= false;

		internal int PacketsSinceAck= 0;

		/// <summary>
		/// Time at which a delayed ACK becomes due; 0 means unset.
		/// </summary>
		internal long AckAlarm= 0L;

		/// <summary>
		/// The most recently built frame, used to spot packets it left out and new gaps.
		/// </summary>
		internal AckFrame LastAck= null;

		private ReceiveManager receiveManager= null;

		public AckSender(ReceiveManager manager)
		{
			this.receiveManager= manager;
		}

		public void OnPacketReceived(QuicPacket packet)
		{
			long packetNumber= packet.GetPacketNumber();
			if (packetNumber < IgnoreBelow)
			{
				return;
			}
			// True when this packet is one the last ACK left out below its largest number, meaning
			// it arrived late; this queues an ACK at once.
			bool ackFront= IsMissingBeforeLastAck(packetNumber);
			if (packetNumber >= LargestReceivedPacket)
			{
				LargestReceivedPacket= packetNumber;
				LargestReceivedTime= Clock2.J();
			}
			// AddPacketNumber returns false for duplicates, so a repeated packet never sets
			// AckNeeded, though it still reaches QueueAckIfNeeded.
			bool isNew= this.ReceivedRanges.AddPacketNumber(packetNumber);
			// A packet counts as ack-eliciting here when HasTerminalFrame is true.
			bool ackEliciting= packet.HasTerminalFrame();
			if (isNew && ackEliciting)
			{
				AckNeeded = true;
			}
			if (ackEliciting)
			{
				this.QueueAckIfNeeded(LargestReceivedTime, ackFront);
			}
		}

		/// <summary>
		/// Removes the ranges the peer has acknowledged from ReceivedRanges, so later ACK frames
		/// stop repeating them. When logging is on, it logs the removed start/end pairs.
		/// </summary>
		public void LogAckedRanges(long[] ackRanges)
		{
			ObjectList2 removed= this.ReceivedRanges.RemoveAckedRanges(ackRanges);
			if (this.receiveManager.qtn.ShouldLogReceivedPackets())
			{
				StringBuilder stringBuilder= new StringBuilder();
				stringBuilder.Append("Acked Packets: ");
				for (int i= 0; i < removed.Count; i += 2)
				{
					stringBuilder.Append(string.Concat(new string[]
					{
						"[",
						removed[i]?.ToString(),
						", ",
						removed[i+ 1]?.ToString(),
						"]"
					}));
				}
				this.LogState(stringBuilder.ToString());
			}
		}

		/// <summary>
		/// Before any ACK was built, the first ack-eliciting packet queues one at once. Afterwards
		/// each packet bumps PacketsSinceAck. A late packet, a second packet since the last ACK, or
		/// a fresh single-packet gap queues at once, while a lone packet only starts the alarm at
		/// receiveTime plus AckDelay. Example: after an ACK, packet 11 sets the alarm and packet 12
		/// queues.
		/// </summary>
		private void QueueAckIfNeeded(long receiveTime, bool ackFront)
		{
			if (this.LastAck == null)
			{
				if (!this.AckQueued)
				{
					this.receiveManager.Log("Queueing ACK because the first packet should be acknowledged.");
				}
				this.AckQueued= true;
				return;
			}
			// Already queued, so nothing more is decided until BuildAck resets the flags.
			if (this.AckQueued)
			{
				return;
			}
			this.PacketsSinceAck++;
			if (ackFront)
			{
				this.AckQueued = true;
			}
			if (this.PacketsSinceAck >= 2)
			{
				this.receiveManager.Log("Queueing ACK because we have " + this.PacketsSinceAck.ToString() + " received after the last ACK");
				this.AckQueued= true;
			}
			else if (this.AckAlarm== 0L)
			{
				this.AckAlarm= receiveTime+ this.AckDelay;
				this.receiveManager.Log("Set ACK Alarm to " + this.AckAlarm.ToString());
			}
			if (this.HasNewGap())
			{
				this.AckQueued= true;
			}
			// A queued ACK supersedes the alarm, so the alarm is cleared and GetNextAckDeadline
			// then skips this space.
			if (this.AckQueued)
			{
				this.AckAlarm= 0L;
			}
		}

		/// <summary>
		/// Returns null when no new ack-eliciting packet arrived. With onlyIfDue it also returns
		/// null unless an ACK is queued or the alarm is set and not after Clock2.J(). Otherwise it
		/// builds the frame, stores it as LastAck, and resets the alarm, flags and counter.
		/// </summary>
		public AckFrame BuildAck(bool onlyIfDue)
		{
			if (!this.AckNeeded)
			{
				return null;
			}
			long now= Clock2.J();
			if (onlyIfDue)
			{
				if (!this.AckQueued && (this.AckAlarm == 0L || this.AckAlarm > now))
				{
					return null;
				}
				if (!this.AckQueued && this.AckAlarm != 0L)
				{
					this.receiveManager.Log("Sending ACK because the ACK timer expired");
				}
			}
			AckFrame ack= new AckFrame();
			// The delay covers the time since the largest packet arrived, converted by
			// AckFrame.DecodeAckDelay with AckDelayExponent.
			ack.AckDelay = (int)AckFrame.DecodeAckDelay(now - this.LargestReceivedTime, this.AckDelayExponent);
			ack.AckRanges = this.BuildAckRanges(ack.AckDelay);
			this.LastAck = ack;
			this.AckAlarm = 0L;
			this.AckQueued = false;
			this.AckNeeded = false;
			this.PacketsSinceAck = 0;
			return ack;
		}

		/// <summary>
		/// True only when an ACK was built and the number is at least IgnoreBelow, below that ACK's
		/// largest number, and not contained in it. Example: if the last ACK covered 1-5 and 8-10,
		/// packet 6 or 7 arriving now gives true.
		/// </summary>
		private bool IsMissingBeforeLastAck(long packetNumber)
		{
			return this.LastAck!= null && packetNumber>= this.IgnoreBelow && packetNumber< this.LastAck.GetLargestAcked() && !this.LastAck.ContainsPacketNumber(packetNumber);
		}

		/// <summary>
		/// A tail range that starts more than one above the last ACK's largest number and holds a
		/// single number means packets were skipped. Example: last largest 10 with tail [12,12]
		/// gives true; [11,11] gives false.
		/// </summary>
		private bool HasNewGap()
		{
			if (this.LastAck == null)
			{
				return false;
			}
			PacketRange range= this.ReceivedRanges.GetTail();
			return range!= null && range.Start > this.LastAck.GetLargestAcked()+1L && range.Length() == 1L;
		}

		/// <summary>
		/// Flattens the ranges into [start, end] pairs from highest to lowest, the order
		/// GetAckedPackets walks backward. AckFrame.CountRangesThatFit decides how many pairs to
		/// keep. When some do not fit, the lowest pairs are dropped and also removed from
		/// ReceivedRanges, so they are not reported again. Example: [1,2], [5,6], [9,9] give
		/// [9,9,5,6,1,2]; with 2 fitting, keptRanges is sized 4 and droppedRanges 2.
		/// </summary>
		private long[] BuildAckRanges(long ackDelay)
		{
			if (this.ReceivedRanges.IsEmpty())
			{
				return new long[0];
			}
			ObjectList2 ranges= this.ReceivedRanges.GetRanges();
			long[] allRanges= new long[ranges.Count* 2];
			int position= 0;
			for (int i= ranges.Count- 1; i>= 0; i--)
			{
				PacketRange range= (PacketRange) ranges[i];
				allRanges[position]= range.Start;
				position++;
				allRanges[position]= range.End;
				position++;
			}
			int fitting= AckFrame.CountRangesThatFit(allRanges, ackDelay);
			if (fitting* 2 == allRanges.Length)
			{
				return allRanges;
			}
			long[] keptRanges= new long[fitting* 2];
			long[] droppedRanges= new long[allRanges.Length- 2* fitting];
			Clock2.T(allRanges, 0, keptRanges, 0, fitting* 2);
			Clock2.T(allRanges, fitting* 2, droppedRanges, 0, allRanges.Length- fitting* 2);
			this.ReceivedRanges.RemoveAckedRanges(droppedRanges);
			// droppedRanges[1] is the end of the highest dropped range.
			this.receiveManager.Log("The number of Ack ranges are too large, drop the Ack ranges below " + droppedRanges[1].ToString());
			return keptRanges;
		}

		/// <summary>
		/// Formats the largest number, its receive time and every stored range. It returns at once
		/// when received-packet logging is off.
		/// </summary>
		private void LogState(string prefix)
		{
			if (!this.receiveManager.qtn.ShouldLogReceivedPackets())
			{
				return;
			}
			StringBuilder stringBuilder= new StringBuilder();
			if (prefix.Length > 0)
			{
				stringBuilder.Append(string.Concat(prefix, ", "));
			}
			stringBuilder.Append("LargestPacketNum: " + this.LargestReceivedPacket.ToString() + ", ");
			stringBuilder.Append("LargestPacketRecvTime: " + this.LargestReceivedTime.ToString() + ", ");
			stringBuilder.Append("Packet Num Ranges: ");
			ObjectList2 ranges= this.ReceivedRanges.GetRanges();
			for (int i= 0; i < ranges.Count; i++)
			{
				PacketRange range= (PacketRange) ranges[i];
				stringBuilder.Append(string.Concat(new string[]
				{
					"[",
					range.Start.ToString(),
					", ",
					range.End.ToString(),
					"]"
				}));
			}
			stringBuilder.Append(",");
			this.receiveManager.Log(stringBuilder.ToString());
		}
	}

	internal sealed partial class ReceiveManager
	{
		private AckSender[] ackSenders= null;

		/// <summary>
		/// Creates one AckSender per space, indexed by packet type code as on the sending side. The
		/// connection is kept in qtn for logging and TLS calls.
		/// </summary>
		public ReceiveManager(QuicConnection2 connection)
		{
			this.ackSenders = new AckSender[3];
			this.qtn = null;
			this.qtn = connection;
			this.ackSenders[0] = new AckSender(this);
			this.ackSenders[1]= new AckSender(this);
			this.ackSenders[2]= new AckSender(this);
		}

		/// <summary>
		/// Ignores a packet with a negative type code. Otherwise the packet is recorded in its
		/// space's AckSender, and that sender's LargestReceivedPacket goes to the TLS session
		/// through T(code, false, ...).
		/// </summary>
		public void OnPacketReceived(QuicPacket packet)
		{
			if (packet.GetPacketTypeCode()< 0)
			{
				return;
			}
			this.ackSenders[packet.GetPacketTypeCode()].OnPacketReceived(packet);
			this.qtn.GetTlsSession().T(packet.GetPacketTypeCode(), false, this.ackSenders[packet.GetPacketTypeCode()].LargestReceivedPacket);
		}

		public AckFrame BuildAck(int space, bool onlyIfDue)
		{
			AckFrame ack= this.ackSenders[space].BuildAck(onlyIfDue);
			return ack;
		}

		/// <summary>
		/// Returns the earliest positive ACK alarm across the three spaces, or 0 when none is set;
		/// long.MaxValue serves only as the starting value. Example: alarms 0, 500 and 300 give
		/// 300.
		/// </summary>
		public long GetNextAckDeadline()
		{
			long initialAlarm= this.ackSenders[0].AckAlarm;
			long handshakeAlarm= this.ackSenders[1].AckAlarm;
			long applicationAlarm= this.ackSenders[2].AckAlarm;
			long earliest= 9223372036854775807L;
			if (initialAlarm > 0L && initialAlarm< earliest)
			{
				earliest= initialAlarm;
			}
			if (handshakeAlarm> 0L && handshakeAlarm< earliest)
			{
				earliest= handshakeAlarm;
			}
			if (applicationAlarm> 0L && applicationAlarm< earliest)
			{
				earliest= applicationAlarm;
			}
			if (earliest== 9223372036854775807L)
			{
				return 0L;
			}
			return earliest;
		}

		/// <summary>
		/// Passes the peer's ACK ranges to the space's AckSender so it stops reporting them.
		/// </summary>
		public void ProcessAckRanges(int space, AckFrame ack)
		{
			this.ackSenders[space].LogAckedRanges(ack.AckRanges);
		}

		public void Log(string message)
		{
			this.qtn.LogDebug("[Receive Manager] " + message);
		}
	}
}
