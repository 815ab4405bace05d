/*
 * Encodes and decodes HTTP/3 header sections with QPACK for one Http3Connection. EncodeHeaders
 * looks up each field in the static table and the local dynamic table (Table), then writes a
 * section prefix and one field line per pair. DecodeHeaders reverses this using the static table
 * and the peer-fed table (Decoder), and can emit a Section Acknowledgement. ProcessEncoderStream
 * applies the peer's insert instructions to Decoder and returns an Insert Count Increment.
 * SetLimits stores local limits, from OpenControlStreams, and peer limits, from a received
 * SETTINGS frame. All integers use the prefixed-integer scheme of EncodeInt and DecodeInt, and all
 * strings use EncodeS and DecodeS.
 */
using System;
using System.Text;

namespace BlobStorage
{
    // QPack coder
    internal sealed class QpackCodec
    {
        Http3Connection FConnection = null;
        /// <summary>
        /// This field is not assigned anywhere in the class, so it stays false and EncodeS writes
        /// plain strings without Huffman coding.
        /// </summary>
        bool EDynamicTable = false;
        HeaderTable TStaticTable = new HeaderTable(false);
        /// <summary>
        /// Table holds entries we insert for our own encoding; Decoder holds entries the peer
        /// inserts through its encoder stream.
        /// </summary>
        HeaderTable Table = new HeaderTable(true);
        HeaderTable Decoder = new HeaderTable(true);
        /// <summary>
        /// The FQMax and QMax fields are local limits; the FQPeer fields come from the peer's
        /// SETTINGS frame.
        /// </summary>
        long FQMaxTableCapacity = 0;
        long QMaxBlockedStreams = 0;
        long FQPeerMaxTableCapacity = 0;
        long FQPeerMaxBlockedStreams = 0;

        public QpackCodec(Http3Connection argConnection)
        {
            FConnection = argConnection;
        }

        public void EncodeHeaders(ObjectList2 fields, PacketBuffer encoder_instr, PacketBuffer fsec)
        {
            PacketBuffer instr = new PacketBuffer();
            PacketBuffer data = new PacketBuffer();
            PacketBuffer prefix = new PacketBuffer();
            // The entry count before encoding starts is used as the base when choosing between
            // normal and post-base indexes.
            long absolute_insert_count = Table.CountEntries();
            long absolute_base = 0;
            for (int i = 0; i < fields.Count; i += 2)
            {
                // Names are lowercased before lookup and encoding, while values keep their case.
                string name = ((string)fields[i]).ToLower(System.Globalization.CultureInfo.InvariantCulture);
                string value = (string)fields[i + 1];

                int index = -1;
                int insert_count_plus_static = -1;
                int insert_count = -1;
                int insert_count_plus_post = -1;
                // A full name+value match in the static table is encoded as a one-byte-or-more
                // indexed line, and nothing else is needed for that pair.
                index = TStaticTable.FindPairIndex(name, value);
                if (index >= 0) // both match
                {
                    EncodeSFieldLineIdx(data, true, index, -1);
                    continue;
                }

                insert_count = Table.FindPairIndex(name, value);
                if (insert_count < 0)
                {
                    // A static name match is preferred; the dynamic table is searched by name only
                    // when the static table has no entry with this name.
                    insert_count_plus_static = TStaticTable.FindNameIndex(name);
                    if (insert_count_plus_static < 0)
                    {
                        insert_count_plus_post = Table.FindNameIndex(name);
                    }

                    // EnabledFieldCopy returns false for every pair, so this insert step is not
                    // taken and instr stays empty.
                    if (EnabledFieldCopy(name, value) && Table.ContainsPair(name, value))
                    {
                        this.EncodeInsertInstr(instr, insert_count_plus_static, insert_count_plus_post, name, value, EDynamicTable);
                        insert_count = Table.AddEntry(name, value);
                    }
                }

                // With no full match, the pair becomes a literal value with a dynamic name
                // reference, a static name reference, or a literal name, in that order of
                // preference.
                if (insert_count < 0)
                {
                    if (insert_count_plus_post >= 0)
                    {
                        this.EncodeSFieldLineNameRfr(data, false, insert_count_plus_post, absolute_insert_count, value, EDynamicTable);
                        // absolute_base records the highest dynamic index referenced, which
                        // decides whether the prefix is non-zero.
                        if (insert_count_plus_post > absolute_base)
                            absolute_base = insert_count_plus_post;
                    }
                    else if (insert_count_plus_static >= 0)
                    {
                        this.EncodeSFieldLineNameRfr(data, true, insert_count_plus_static, -1, value, EDynamicTable);
                    }
                    else
                    {
                        EncodeWFieldLine(data, name, value, EDynamicTable);
                    }
                    continue;
                }
                else
                {
                    if (insert_count > absolute_base)
                        absolute_base = insert_count;
                    EncodeSFieldLineIdx(data, false, insert_count, absolute_insert_count);
                }
            }

            // When no dynamic entry is referenced, the prefix is two zero bytes: an 8-bit-prefix
            // zero and a 7-bit-prefix zero with the sign bit clear.
            if (absolute_base == 0)
            {
                this.EncodeInt(prefix, 0, 0, 8);
                this.EncodeInt(prefix, 0, 0, 7);
            }
            else
            {
                long encoded_insert_count = absolute_base / (2 * (FQPeerMaxTableCapacity / 32)) + 1;
                this.EncodeInt(prefix, 0, encoded_insert_count, 8);
                // The sign bit (128) is set when the base lies above the insert count, and the
                // magnitude is then reduced by one. For example, count 3 and base 5 write 128 | 1.
                if( absolute_insert_count >= absolute_base)
                    this.EncodeInt(prefix, 0, absolute_insert_count - absolute_base, 7);
                else
                    this.EncodeInt(prefix, 128, absolute_base - absolute_insert_count - 1, 7);
            }
            // Encoder instructions go back separately, for the encoder stream, while fsec receives
            // the prefix followed by the field lines.
            encoder_instr.WriteBytes(instr.ToArray());
            fsec.WriteBytes(prefix.ToArray());
            fsec.WriteBytes(data.ToArray());
        }

        public void DecodeHeaders(byte[] fsec, ObjectList2 fields, long stream_id, PacketBuffer decoder_instr)
        {
            PacketBuffer buff = new PacketBuffer(fsec);
            long field_seq_pos = 0; // field sequence base
            long post_base = 0; // post base index, it's also part of the index of real field sequence

            // Decode the prefix of field sections
            long encoded_insert_count = (long)DecodeInt(buff, 8);
            // The sign bit is read before DecodeInt consumes the byte that holds it.
            byte sign = (byte)((buff.GetByteAt(buff.GetPosition()) & 0x80) >> 7);
            long delta_base = (long)DecodeInt(buff, 7);

            // For example, a local capacity of 1048576 gives 32768 and max_entities 65536. Encoded
            // 5 with Decoder.EvictedSize 3 gives full_range 32771, max_value 0, and field_seq_pos
            // 4.
            long known_max_receive_count = FQMaxTableCapacity / 32;
            long max_entities = 2 * known_max_receive_count;

            if(encoded_insert_count == 0)
            {
                field_seq_pos = 0;
            }
            else
            {
                // Encoded values above max_entities, a wrapped value that cannot be reduced, and a
                // result of zero all throw 512.
                if (encoded_insert_count > max_entities)
                    throw new MailProtocolException(512, "Failed to parse RequiredInsertCount");

                long full_range = Decoder.EvictedSize + known_max_receive_count;
                long max_value = (full_range / max_entities) * max_entities;
                field_seq_pos = max_value + encoded_insert_count - 1;
                if (field_seq_pos > full_range)
                {
                    if (field_seq_pos <= max_entities)
                        throw new MailProtocolException(512, "Failed to parse RequiredInsertCount");
                    field_seq_pos -= max_entities;
                }
                if (field_seq_pos == 0)
                    throw new MailProtocolException(512, "Failed to parse RequiredInsertCount");
            }

            // Sign 0 adds delta_base to field_seq_pos, and sign 1 subtracts delta_base+1; for
            // example, 4 with delta 2 gives 6 or 1.
            if (sign == 0)
            {
                post_base = field_seq_pos + delta_base;
            }
            else
            {
                post_base = field_seq_pos - delta_base - 1;
            }

            // Decode following field lines
            bool one_line_suppress = false;
            while (buff.GetRemaining() > 0)
            {
                string name = "";
                string value = "";

                byte type = buff.GetByteAt(buff.GetPosition());

                // The bit patterns are tested in this order; 0x10 and 0x00 compare the whole high
                // nibble, so each pattern is only reached after the broader ones above have been
                // ruled out.
                if ((type & 0x80) == 0x80) // Indexed Field Line
                {
                    byte is_static = (byte)((type & 0x40) >> 6);
                    long index = DecodeInt(buff, 6);

                    HeaderEntry field;
                    if (is_static == 0x01)
                    {
                        field = TStaticTable.GetEntry((int)index);
                    }
                    else
                    {
                        field = Decoder.GetEntry((int)index);
                    }

                    name = field.GetName();
                    value = field.GetValue();
                    // Any line that references the dynamic table sets the flag that later triggers
                    // a Section Acknowledgement.
                    if (is_static == 0x00)
                        one_line_suppress = true;
                }
                else if ((type & 0xF0) == 0x10) // Indexed Field Line with Post-Base Index
                {
                    // The post-base offset is added to the computed base to get the Decoder index.
                    long post_base_index = post_base + (long)DecodeInt(buff, 4);
                    HeaderEntry field = Decoder.GetEntry((int)post_base_index);
                    name = field.GetName();
                    value = field.GetValue();
                    one_line_suppress = true;
                }
                else if ((type & 0xC0) == 0x40) // Literal Field Line with Name Reference
                {
                    byte is_static = (byte)((type & 0x10) >> 4);
                    long index = DecodeInt(buff, 4);
                    if (is_static == 0x01)
                        name = TStaticTable.GetEntry((int)index).GetName();
                    else
                        name = Decoder.GetEntry((int)index).GetName();
                    value = DecodeS(buff, 7);
                    if (is_static == 0x00)
                        one_line_suppress = true;

                }
                else if ((type & 0xF0) == 0x00) // Literal Field Line with Post-Base Name Reference
                {
                    long post_base_index = post_base + (long)DecodeInt(buff, 3);

                    name = Decoder.GetEntry((int)post_base_index).GetName();

                    value = DecodeS(buff, 7);
                    one_line_suppress = true;
                }
                else if ((type & 0xE0) == 0x20) //Literal Field Line with Literal Name
                {
                    name = DecodeS(buff, 3);
                    value = DecodeS(buff, 7);
                }
                else
                {
                    // A first byte that matches no known pattern, such as 0x60 after the earlier
                    // checks, throws 514.
                    throw new MailProtocolException(514, "Invalid field line representation: " + type.ToString());
                }

                fields.Add(name);
                fields.Add(value);
            }

            if (one_line_suppress && field_seq_pos > 0)
            {
                // A Section Acknowledgement is 0x80 ORed with the stream id as a 7-bit-prefix
                // integer; stream 4 becomes the single byte 0x84.
                EncodeInt(decoder_instr, 0x80, stream_id, 7);
                FConnection.Log(3, "[Decoder Instruction]: Section Acknowledgement", "Info");
            }
        }

        public void SetLimits(bool argIsLocal, long argQMaxTableCapacity, long argStreams)
        {
            // true sets the local limits used when decoding; false sets the peer limits used in
            // EncodeHeaders.
            if (argIsLocal)
            {
                FQMaxTableCapacity = argQMaxTableCapacity;
                QMaxBlockedStreams = argStreams;
            }
            else
            {
                FQPeerMaxTableCapacity = argQMaxTableCapacity;
                FQPeerMaxBlockedStreams = argStreams;
            }
        }

        public void ProcessEncoderStream(VarIntBuffer instr, PacketBuffer decoder_instr)
        {
            // The count before processing is kept so that only entries added by this batch are
            // acknowledged.
            long old_count = Decoder.CountEntries();
            while (instr.GetRemaining() > 0)
            {
                byte type = instr.GetByteAt(((PacketBuffer)instr).GetPosition());
                // The checks are 001 for Set Capacity, 1 for Insert With Name Reference, 01 for
                // Insert With Literal Name and 000 for Duplicate, tested in this order.
                if ((type & 0xE0) == 0x20) // Set Dynamic Table Capacity
                {
                    long capacity = DecodeInt(instr, 5);
                    // A capacity above the local limit throws 513; a local limit of 0 disables
                    // this check.
                    if (capacity > FQMaxTableCapacity && FQMaxTableCapacity > 0)
                        throw new MailProtocolException(513, "Dynamic Table Capacity(" + capacity.ToString() + ") exceeds the Max Table Capacity(" + FQMaxTableCapacity.ToString() + ")");

                    FConnection.Log(3, "[Encoder Instruction]: Set Dynamic Table Capacity: " + Decoder.GetTableSize().ToString() + " -> " + capacity.ToString(), "Info");
                    Decoder.SetTableSize(capacity);
                }
                else if ((type & 0x80) == 0x80) // Insert With Name Reference
                {
                    byte is_static = (byte)((type & 0x40) >> 6);
                    int idx = (int)DecodeInt(instr, 6);
                    // The T bit (0x40) picks the static table; otherwise the name comes from an
                    // existing Decoder entry.
                    string name = (is_static == 0x01) ? TStaticTable.GetEntry(idx).GetName() : Decoder.GetEntry(idx).GetName();
                    string value = DecodeS(instr, 7);

                    Decoder.AddEntry(name, value);
                    FConnection.Log(3, "[Encoder Instruction]: Insert With Name Reference: " + name + ":" + value, "Info");
                }
                else if ((type & 0xC0) == 0x40) // Insert With Literal Name
                {
                    string name = DecodeS(instr, 5);
                    string value = DecodeS(instr, 7);

                    Decoder.AddEntry(name, value);
                    FConnection.Log(3, "[Encoder Instruction]: Insert With Literal Name: " + name + ":" + value, "Info");
                }
                else if ((type & 0xE0) == 0x00) // Duplicate
                {
                    int index = (int)DecodeInt(instr, 5);
                    HeaderEntry line = Decoder.GetEntry(index);
                    Decoder.AddEntry(line.GetName(), line.GetValue());

                    FConnection.Log(3, "[Encoder Instruction]: Duplicate: " + line.GetName() + ":" + line.GetValue(), "Info");
                }
                else
                    throw new MailProtocolException(513, "Unknown Encoder instruction: " + type.ToString());
            }

            ((PacketBuffer)instr).RemoveRange(0, ((PacketBuffer)instr).GetPosition());
            instr.ResetPosition();

            // Anything the caller put in decoder_instr is discarded, so it holds at most the
            // increment written below.
            decoder_instr.ClearBuffer();

            if (Decoder.CountEntries() > old_count)
            {
                long known_count = Decoder.CountEntries() - old_count;
                // For example, three new entries produce a single byte 0x03.
                EncodeInt(decoder_instr, 0x00, known_count, 6);
                FConnection.Log(3, "[Decoder Instruction]: Insert Count Increment: " + known_count.ToString(), "Info");
            }
        }

        /// <summary>
        /// Decoder-stream instructions from the peer are accepted here without any action.
        /// </summary>
        public void ProcessDecoderStream(VarIntBuffer instr)
        {
        }

        private bool EnabledFieldCopy(string name, string value)
        {
            return false;
        }

        /// <summary>
        /// With a name index, writes 0x80 (0x40 added for static) plus a 6-bit index and the value;
        /// without one, writes 0x40 ORed onto a 5-bit-prefix name string, followed by the value.
        /// </summary>
        private void EncodeInsertInstr(PacketBuffer enc_instr, int insert_count_plus_static, int insert_count_plus_post, string name, string value, bool EnableTable)
        {
            if (insert_count_plus_static >= 0 || insert_count_plus_post >= 0)
            {
                byte first_byte = 0x80;
                if (insert_count_plus_static >= 0)
                    first_byte |= 0x40;

                EncodeInt(enc_instr, first_byte, (insert_count_plus_static >= 0 ? insert_count_plus_static : insert_count_plus_post), 6);
                enc_instr.WriteBytes(this.EncodeS(value, 7, EnableTable));
            }
            else
            {
                byte first_byte = 0x40;
                byte[] result = this.EncodeS(name, 5, EnableTable);
                result[0] |= first_byte;
                enc_instr.WriteBytes(result);
                enc_instr.WriteBytes(this.EncodeS(value, 7, EnableTable));
            }
        }

        /// <summary>
        /// Static entries and dynamic indexes below base_idx use 1T plus a 6-bit index; other
        /// dynamic entries use 0x10 plus a 4-bit offset from base_idx.
        /// </summary>
        private void EncodeSFieldLineIdx(PacketBuffer enc_instr, bool is_static, int index, long base_idx)
        {
            if (is_static || index < base_idx)
            {
                byte first_byte = 0x80;
                if (is_static)
                    first_byte |= 0x40;

                EncodeInt(enc_instr, first_byte, index, 6);
            }
            else
            {
                byte first_byte = 0x10;
                EncodeInt(enc_instr, first_byte, index - base_idx, 4);
            }
        }

        /// <summary>
        /// Static entries and indexes below base_idx use 0x40 (0x10 added for static) with a 4-bit
        /// index; others use 0x08 with a 3-bit post-base offset. The value always follows with a
        /// 7-bit length prefix.
        /// </summary>
        private void EncodeSFieldLineNameRfr(PacketBuffer enc_instr, bool is_static, int index, long base_idx, string value, bool EnableTable)
        {
            if (is_static || index < base_idx)
            {
                byte first_byte = (byte)0x40;
                if (is_static)
                    first_byte |= (byte)0x10;

                EncodeInt(enc_instr, first_byte, index, 4);
            }
            else
            {
                byte first_byte = (byte)0x08;
                EncodeInt(enc_instr, first_byte, index - base_idx, 3);
            }
            enc_instr.WriteBytes(this.EncodeS(value, 7, EnableTable));
        }

        private void EncodeWFieldLine(PacketBuffer enc_instr, string name, string value, bool EnableTable)
        {
            byte[] buffer = this.EncodeS(name, 3, EnableTable);
            // 0x20 marks a literal name; the name's Huffman flag sits at bit 3 and its length in
            // the low 3 bits.
            buffer[0] |= (byte)(0x20);
            enc_instr.WriteBytes(buffer);
            enc_instr.WriteBytes(this.EncodeS(value, 7, EnableTable));
        }

        /// <summary>
        /// The Huffman flag is bit base_index, directly above the length prefix. For example, "abc"
        /// with prefix 7 and no Huffman is 0x03 followed by the three bytes.
        /// </summary>
        private byte[] EncodeS(string data, int base_index, bool EnableTable)
        {
            PacketBuffer encoded = new PacketBuffer();
            if (EnableTable)
            {
                byte[] bytes = HuffmanCoder.Encode(data);
                EncodeInt(encoded, 1 << base_index, bytes.Length, base_index);
                encoded.WriteRange(bytes, 0, bytes.Length);
            }
            else
            {
                EncodeInt(encoded, 0, data.Length, base_index);
                encoded.WriteBytes(ByteSlicer.StringToBytes(data));
            }
            return encoded.ToArray();
        }

        private string DecodeS(PacketBuffer data, int base_index)
        {
            byte type = data.GetByteAt(data.GetPosition());
            // The Huffman flag is read before DecodeInt consumes the byte; DecodeInt then masks
            // that bit off as it reads the length.
            bool is_huffman = ((type & (1 << base_index)) != 0);
            int length = (int)DecodeInt(data, base_index);
            byte[] value_bytes = data.ReadBytes(length);
            return is_huffman ? HuffmanCoder.Decode(value_bytes) : ByteSlicer.BytesToString(value_bytes);
        }

        /// <summary>
        /// Writes num with a prefix-bit first byte, then 7-bit groups with a continuation bit of
        /// 128. For example, 1337 with prefix 5 gives 31, 154, 10. The firstBits are ORed in last
        /// and must lie above the prefix bits.
        /// </summary>
        private static void EncodeInt(PacketBuffer data, int firstBits, long num, int prefix)
        {
            int p = data.GetPosition();
            int limit = (1 << prefix) - 1;
            if (num < limit)
            {
                data.WriteByte((byte)(num & 0xFF));
            }
            else
            {
                data.WriteByte((byte)(limit & 0xFF));
                num -= limit;
                while (num >= 128)
                {
                    data.WriteByte((byte)((num % 128 + 128) & 0xFF));
                    num /= 128;
                }
                data.WriteByte((byte)(num & 0xFF));
            }
            // set first byte use bit operation
            data.SetByteAt(p, (byte)(data.GetByteAt(p) | firstBits));
        }

        /// <summary>
        /// Reverses EncodeInt, discarding the high flag bits of the first byte. For example, 31,
        /// 154, 10 with prefix 5 gives 31 + 26 + 10*128 = 1337; a first value below the limit
        /// returns at once.
        /// </summary>
        private static long DecodeInt(PacketBuffer data, int prefix)
        {
            int limit = (1 << prefix) - 1;
            long result = data.ReadByte() & 0xFF & limit;
            if (result < limit)
                return result;

            int m = 0;
            int n;
            do
            {
                n = data.ReadByte() & 0xFF;
                result += (n & 127) * (1 << m);
                m += 7;
            } while ((n & 0x80) == 0x80);

            return result;
        }
    }

}
