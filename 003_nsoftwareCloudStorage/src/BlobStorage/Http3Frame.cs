/*
 * Reads and writes HTTP/3 frames, each made of a varint type, a varint payload length and the
 * payload. TryReadFrame takes one complete frame off the front of a shared VarIntBuffer, picks the
 * subclass from the type, passes the payload bytes to LoadPayload and removes what it consumed, so
 * between calls the buffer holds only unread bytes. On output, WriteTo first lets the subclass
 * rebuild payload from its fields through BuildPayload, then writes the type and the
 * length-prefixed payload. Subclasses keep decoded fields next to the raw payload and convert
 * between the two in ParsePayload and BuildPayload.
 */
using System;
using System.Text;

namespace BlobStorage
{
    /// <summary>
    /// Base frame holding the type code and raw payload bytes; DataFrame and HeadersFrame use
    /// payload directly, while the other subclasses derive it from their own fields.
    /// </summary>
    internal class Http3Frame
    {
        public long FrameType()
        {
            return frameType;
        }

        /// <summary>
        /// BuildPayload runs first so subclasses with fields (settings, push ids) replace payload
        /// with their current values; for DataFrame and HeadersFrame it does nothing and payload
        /// goes out as it was set.
        /// </summary>
        public void WriteTo(VarIntBuffer argB)
        {
            BuildPayload();
            argB.WriteVarInt(frameType);
            argB.WriteLengthPrefixedBytes2(payload);
        }

        /// <summary>
        /// Decodes fields only when there is something to decode; an empty payload leaves subclass
        /// fields at their defaults, such as the -1 push id.
        /// </summary>
        public void LoadPayload(byte[] argFV)
        {
            payload = ByteSlicer.CopyOf(argFV);
            if (payload.Length > 0)
                ParsePayload();
        }

        // Format its own field variable to the external area
        protected internal virtual void BuildPayload()
        {
        }

        // Format its own field varible from the external area
        protected internal virtual void ParsePayload()
        {
        }

        // Copy external memory to field variable
        protected internal void SetPayload(byte[] argV)
        {
            if (argV == null)
                payload = ProviderBase.EmptyBytes;

            payload = ByteSlicer.CopyOf(argV);
        }

        /// <summary>
        /// Returns null when no complete frame is buffered yet; the read position is then restored
        /// so the caller can append more bytes and call again.
        /// </summary>
        public static Http3Frame TryReadFrame(VarIntBuffer argBuffer)
        {
            // A type and a length take at least one byte each, so fewer than two bytes can't hold
            // a frame header.
            if (((PacketBuffer)argBuffer).GetLength() < 2)
                return null;

            int type = -1;
            int length = -1;

            int rewind_pos = ((PacketBuffer)argBuffer).GetPosition();
            Http3Frame frm = null;

            try
            {
                // Type and length are read with GetLength, the same call the subclasses use to
                // pull each varint field; if the header is cut off partway, the read throws and
                // the position is rewound below.
                type = (int)argBuffer.GetLength();
                length = (int)argBuffer.GetLength();
            }
            catch (Exception)
            {
                argBuffer.SetPosition(rewind_pos);
                return null;
            }

            // The header is complete but the payload is not fully buffered, so the header read is
            // undone and the next attempt starts again from the frame's first byte.
            if (argBuffer.GetRemaining() < length)
            {
                argBuffer.SetPosition(rewind_pos);
                return null;
            }

            // Only these seven types are decoded; any other type is skipped.
            switch (type)
            {
                case 0x00:
                    frm = new DataFrame();
                    break;
                case 0x01:
                    frm = new HeadersFrame();
                    break;
                case 0x03:
                    frm = new CancelPushFrame();
                    break;
                case 0x04:
                    frm = new SettingsFrame();
                    break;
                case 0x05:
                    frm = new PushPromiseFrame();
                    break;
                case 0x07:
                    frm = new GoawayFrame();
                    break;
                case 0x0D:
                    frm = new MaxPushIdFrame();
                    break;
                default:
                    {
                        // Unknown type: its payload is read and dropped, the consumed bytes are
                        // removed from the front and parsing restarts on the next frame, so one
                        // call can skip several unknown frames in a row. For example, a type 0x21
                        // frame with length 3 loses its header and 3 payload bytes, then the bytes
                        // after it are tried.
                        if (length > 0)
                            argBuffer.ReadBytes(length);
                        ((PacketBuffer)argBuffer).RemoveRange(0, ((PacketBuffer)argBuffer).GetPosition());
                        argBuffer.ResetPosition();
                        return TryReadFrame(argBuffer);
                    }
            }

            // Removing the consumed prefix and resetting the position leaves the buffer starting
            // at the next frame's first byte, which the next call relies on.
            frm.LoadPayload(argBuffer.ReadBytes(length));
            ((PacketBuffer)argBuffer).RemoveRange(0, ((PacketBuffer)argBuffer).GetPosition());
            argBuffer.ResetPosition();

            return frm;
        }

        /// <summary>
        /// Set by each subclass constructor; the base default 0 matches DataFrame.
        /// </summary>
        protected internal long frameType = 0;
        /// <summary>
        /// Starts as the shared EmptyBytes so a newly built frame has a non-null payload.
        /// </summary>
        protected internal byte[] payload = ProviderBase.EmptyBytes;
    }

    // ============================ DataFrame ============================
    internal sealed class DataFrame : Http3Frame
    {
        /// <summary>
        /// DataFrame carries body bytes in payload with no further parsing.
        /// </summary>
        public DataFrame()
        {
            frameType = 0x0;
        }

        public byte[] GetData()
        {
            return payload;
        }

        public void SetData(byte[] argPayload)
        {
            SetPayload(argPayload);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("[Http3.Data] Length(" + payload.Length.ToString() + "), Payload(" + ByteSlicer.ToHex(payload) + ")");
            return sb.ToString();
        }
    }

    // ============================ HeadersFrame ============================
    internal sealed class HeadersFrame : Http3Frame
    {
        public HeadersFrame()
        {
            frameType = 0x1;
        }

        /// <summary>
        /// The field section stays encoded; this class does not decode it.
        /// </summary>
        public byte[] GetFieldSection()
        {
            return payload;
        }

        public void SetFieldSection(byte[] argSection)
        {
            SetPayload(argSection);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("[Http3.Headers] Length(" + payload.Length.ToString() + "), EncodedFieldSection(" + ByteSlicer.ToHex(payload) + ")");
            return sb.ToString();
        }
    }

    // ============================ CancelPushFrame ============================
    internal sealed class CancelPushFrame : Http3Frame
    {
        public CancelPushFrame()
        {
            frameType = 0x3;
        }

        /// <summary>
        /// The payload is just the push id as one varint.
        /// </summary>
        protected internal override void BuildPayload()
        {
            VarIntBuffer buffer = new VarIntBuffer();
            buffer.WriteVarInt(FPushId);
            SetPayload(buffer.ToArray());
        }

        protected internal override void ParsePayload()
        {
            VarIntBuffer buffer = new VarIntBuffer(payload);
            FPushId = buffer.GetLength();
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("[Http3.CancelPush] Length(" + payload.Length.ToString() + "), PushId(" + FPushId.ToString() + ")");
            return sb.ToString();
        }

        /// <summary>
        /// -1 until a payload has been parsed.
        /// </summary>
        long FPushId = -1;
    }

    // ============================ SettingsFrame ============================
    internal sealed class SettingsFrame : Http3Frame
    {
        public SettingsFrame()
        {
            frameType = 0x4;
        }

        public long GetMaxFieldSectionSize()
        {
            return FMaximumFieldSectionSize;
        }

        public long GetQpackMaxTableCapacity()
        {
            return FQPackMaxTableCapacity;
        }

        public void SetQpackMaxTableCapacity(long argCapacity)
        {
            FQPackMaxTableCapacity = argCapacity;
        }

        public long GetQpackMaxBlockedStreams()
        {
            return FQPackMaxBlockedStreams;
        }

        public void SetQpackMaxBlockedStreams(long argStreams)
        {
            FQPackMaxBlockedStreams = argStreams;
        }

        /// <summary>
        /// Writes each setting as an id/value varint pair and leaves out any still at its unset
        /// value. With the defaults (-1, 0, 10), only the pair 0x07 with 10 is written.
        /// </summary>
        protected internal override void BuildPayload()
        {
            VarIntBuffer buffer = new VarIntBuffer();

            if (FMaximumFieldSectionSize >= 0)
            {
                buffer.WriteVarInt(0x06);
                buffer.WriteVarInt(FMaximumFieldSectionSize);
            }

            if (FQPackMaxTableCapacity > 0)
            {
                buffer.WriteVarInt(0x01);
                buffer.WriteVarInt(FQPackMaxTableCapacity);
            }

            if (FQPackMaxBlockedStreams > 0)
            {
                buffer.WriteVarInt(0x07);
                buffer.WriteVarInt(FQPackMaxBlockedStreams);
            }

            SetPayload(buffer.ToArray());
        }

        /// <summary>
        /// Reads id/value pairs until the payload runs out. For a known id the value replaces the
        /// field, so a repeated id keeps its last value; for an unknown id the value is read and
        /// dropped so the following pairs stay aligned.
        /// </summary>
        protected internal override void ParsePayload()
        {
            VarIntBuffer buffer = new VarIntBuffer(payload);
            while (buffer.GetRemaining() > 0)
            {
            long id = buffer.GetLength();
            if (id == 0x06)
            {
                FMaximumFieldSectionSize = buffer.GetLength();
            }
            else if (id == 0x01)
            {
                FQPackMaxTableCapacity = buffer.GetLength();
            }
            else if (id == 0x07)
            {
                FQPackMaxBlockedStreams = buffer.GetLength();
            }
            else
            {
                // ignore unknown setting
                buffer.GetLength();
            }
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("[Http3.Settings] Length(" + payload.Length.ToString() + "), MaxFieldSectionSize(" + FMaximumFieldSectionSize.ToString() + "), ");
            sb.Append("QPackMaxTableCapacity(" + FQPackMaxTableCapacity.ToString() + "), QPackMaxBlockedStreams(" + FQPackMaxBlockedStreams.ToString() + ")");
            return sb.ToString();
        }

        /// <summary>
        /// -1 means not set and keeps id 0x06 out of built payloads; likewise a capacity of 0 keeps
        /// 0x01 out.
        /// </summary>
        long FMaximumFieldSectionSize = -1;
        long FQPackMaxTableCapacity = 0;
        long FQPackMaxBlockedStreams = 10;
    }

    // ============================ PushPromiseFrame ============================
    internal sealed class PushPromiseFrame : Http3Frame
    {
        public PushPromiseFrame()
        {
            frameType = 0x5;
        }

        /// <summary>
        /// Hides the base FrameType: through a PushPromiseFrame reference it returns the encoded
        /// field section, while through an Http3Frame reference the base method still returns the
        /// type code.
        /// </summary>
        public new byte[] FrameType()
        {
            return FFieldSection;
        }

        /// <summary>
        /// Push id varint followed by the field section, prefixed with its length by
        /// WriteLengthPrefixedBytes2.
        /// </summary>
        protected internal override void BuildPayload()
        {
            VarIntBuffer buffer = new VarIntBuffer();
            buffer.WriteVarInt(FPushId);
            buffer.WriteLengthPrefixedBytes2(FFieldSection);
            SetPayload(buffer.ToArray());
        }

        /// <summary>
        /// After the push id, every remaining byte is taken as the field section, with no length
        /// read in between.
        /// </summary>
        protected internal override void ParsePayload()
        {
            VarIntBuffer buffer = new VarIntBuffer(payload);
            FPushId = buffer.GetLength();
            FFieldSection = buffer.ReadBytes(buffer.GetRemaining());
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("[Http3.PushPromiseFrame] Length(" + payload.Length.ToString() + "), PushId(" + FPushId.ToString() + "), EncodedFieldSection(" + ByteSlicer.ToHex(FFieldSection) + ")");
            return sb.ToString();
        }

        long FPushId = -1;
        byte[] FFieldSection = ProviderBase.EmptyBytes;
    }

    // ============================ GoawayFrame ============================
    internal sealed class GoawayFrame : Http3Frame
    {
        /// <summary>
        /// Holds the id carried by the frame, which ToString labels as push or stream id; -1 until
        /// parsed.
        /// </summary>
        long FiD = -1;

        public GoawayFrame()
        {
            frameType = 0x7;
        }

        protected internal override void BuildPayload()
        {
            VarIntBuffer buffer = new VarIntBuffer();
            buffer.WriteVarInt(FiD);
            SetPayload(buffer.ToArray());
        }

        protected internal override void ParsePayload()
        {
            VarIntBuffer buffer = new VarIntBuffer(payload);
            FiD = buffer.GetLength();
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("[Http3.Goaway] Length(" + payload.Length.ToString() + "), PushId/StreamId(" + FiD.ToString() + ")");
            return sb.ToString();
        }
    }

    // ============================ MaxPushIdFrame ============================
    internal sealed class MaxPushIdFrame : Http3Frame
    {
        long FPushId = -1;

        public MaxPushIdFrame()
        {
            frameType = 0xD;
        }

        /// <summary>
        /// Only stores the id; the payload is rebuilt from it when WriteTo calls BuildPayload.
        /// </summary>
        public void SetMaxPushId(long argId)
        {
            FPushId = argId;
        }

        protected internal override void BuildPayload()
        {
            VarIntBuffer buffer = new VarIntBuffer();
            buffer.WriteVarInt(FPushId);
            SetPayload(buffer.ToArray());
        }

        /// <summary>
        /// Reads the single varint back into FPushId.
        /// </summary>
        protected internal override void ParsePayload()
        {
            VarIntBuffer buffer = new VarIntBuffer(payload);
            FPushId = buffer.GetLength();
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("[Http3.MaxPushId] Length(" + payload.Length.ToString() + "), PushId(" + FPushId.ToString() + ")");
            return sb.ToString();
        }

    }
}
