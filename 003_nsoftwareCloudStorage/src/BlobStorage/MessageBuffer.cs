namespace BlobStorage {
	using System;

	class MessageBuffer : PacketBuffer {
		public MessageBuffer() {
		}

		public MessageBuffer(byte[] data) : base(data) {
		}

		public MessageBuffer(byte[] data, int offset, int length) : base(data, offset, length) {
		}

		protected int count {
			get { return dataLength; }
			set { dataLength = value; }
		}

		public void ii(byte value) {
			WriteByte(value);
		}

		public int Available() {
			return GetRemaining();
		}

		public byte[] ReadRemaining() {
			return ReadRemainingBytes();
		}

		public void WriteByte(int value) {
			WriteByteValue(value);
		}

		public void WriteInt16(int value) {
			WriteUInt16(value);
		}

		public int ReadUInt24() {
			return (int)(ReadIntegerBytes(3) & 0xffffff);
		}

		public int Remaining() {
			return GetRemaining();
		}

		public void Skip(int count) {
			EnsureReadable(count);
			position += count;
		}

		public byte[] GetRange(int offset, int length) {
			return CopyRange(offset, length);
		}

		public void Append(byte[] data) {
			if (dataLength + data.Length > buffer.Length) {
				byte[] b = new byte[dataLength + data.Length];
				Array.Copy(buffer, 0, b, 0, dataLength);
				buffer = b;
			}
			Array.Copy(data, 0, buffer, dataLength, data.Length);
			dataLength += data.Length;
		}

		public virtual void Reset() {
			position = 0;
			dataLength = 0;
		}

		public void id(short value) {
			WriteInt16(value);
		}

		public int ReadUInt24At(int offset) {
			return ReadInt24At(offset) & 0xffffff;
		}

		public void Write(byte[] data) {
			WriteBytes(data);
		}

		public byte[] GetBytes() {
			return ToArray();
		}

		// ---- ClientHandshake: a buffer of a capacity; count random bytes written
		public MessageBuffer(int size) : base(size) {
		}

		public void WriteRandomBytes(int count) {
			WriteBytes(CipherFactory.RandomBytes(count));
		}
	}
}
