namespace BlobStorage {
	using System;

	class MessageBuffer : PacketBuffer {
		public MessageBuffer() {
		}

		public MessageBuffer(byte[] data) : base(data) {
		}

		public void iB(int value) {
			WriteInt24(value);
		}

		public void ii(byte value) {
			WriteByte(value);
		}

		public void iY(int value) {
			WriteInt32(value);
		}

		public void T(byte[] data) {
			WriteBytes(data);
		}

		public void e(int offset, int value) {
			WriteInt24At(offset, value);
		}

		public byte[] e() {
			return ToArray();
		}

		public int tq() {
			return (int)(ReadIntegerBytes(3) & 0xffffff);
		}

		public int S() {
			return ReadByte();
		}

		public int tj() {
			return ReadInt32();
		}

		public byte[] ix(int count) {
			return ReadBytes(count);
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
	}
}
