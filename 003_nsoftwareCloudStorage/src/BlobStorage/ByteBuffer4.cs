using System;
using System.IO;

namespace BlobStorage
{
	/// <summary>
	/// Growable byte buffer of the engines (request bodies, fragments): J length, Q contents, e clear.
	/// </summary>
	internal sealed class ByteBuffer4
	{
		private byte[] data = new byte[0];
		private int length;

		public ByteBuffer4()
		{
		}

		private void Ensure(int capacity)
		{
			if (capacity <= data.Length) return;
			byte[] grown = new byte[Math.Max(capacity, data.Length * 2 + 16)];
			Array.Copy(data, grown, length);
			data = grown;
		}

		private void Write(byte[] bytes, int offset, int count)
		{
			if (bytes == null || count <= 0) return;
			Ensure(length + count);
			Array.Copy(bytes, offset, data, length, count);
			length += count;
		}

		// ---- read
		public int J() { return length; }
		public int GetLength() { return length; }
		public int Length() { return length; }
		public byte[] Q() { return ByteSlicer.T(data, 0, length); }
		public byte[] ToArray() { return Q(); }
		public byte[] GetBytes() { return Q(); }
		public byte[] S(int start) { return start >= length ? new byte[0] : ByteSlicer.T(data, start, length - start); }
		public byte[] n() { return data; }

		// ---- assign
		public void e() { length = 0; }
		public void Clear() { length = 0; }
		public void k(byte[] bytes) { length = 0; Write(bytes, 0, bytes == null ? 0 : bytes.Length); }
		public void SetBytes(byte[] bytes) { k(bytes); }
		public void Assign(byte[] bytes) { k(bytes); }
		public void AssignString(string text) { k(ByteSlicer.GetDefaultBytes(text)); }
		public void o(byte[] bytes, int count) { length = 0; Write(bytes, 0, count); }

		// ---- append
		public void Append(string text) { byte[] bytes = ByteSlicer.GetDefaultBytes(text); Write(bytes, 0, bytes.Length); }
		public void AppendInt(int value) { Append(value.ToString()); }
		public void r(byte value) { Ensure(length + 1); data[length++] = value; }
		public void x(byte[] bytes, int count) { Write(bytes, 0, count); }

		// ---- resize
		public void T(int newLength) { if (newLength < 0) return; Ensure(newLength); length = newLength; }
		public void I(int count)
		{
			if (count >= length) { length = 0; return; }
			Array.Copy(data, count, data, 0, length - count);
			length -= count;
		}
	}
}
