using System;
using BlobStorage;

namespace BlobStorage
{
	internal sealed class ByteChunkBuffer
	{
		public int GetReadableLength()
		{
			return readableLength;
		}

		// reads up to a certain number of bytes from the front of the buffer
		public byte[] Read(int numBytes)
		{
			int byteCounter = numBytes;
			readBuffer.Clear();
			DoublyLinkedList.Node node = list.getHead();
			while (byteCounter > 0 && node != null)
			{
				Chunk current = (Chunk)(node.Value);
				int lenLeft = System.Math.Min(current.Data.Length - current.Consumed, byteCounter);
				readBuffer.AppendRange(current.Data, current.Consumed, current.Consumed + lenLeft);
				current.Consumed += lenLeft;
				byteCounter -= lenLeft;
				if (current.Consumed == current.Data.Length)
				{
					DoublyLinkedList.Node temp = node;
					node = node.Previous;
					list.Remove(temp);
				}
				else
					break;
			}

			readableLength -= readBuffer.GetLength();

			if (readBuffer.GetLength() == numBytes && readBuffer.GetBuffer().Length == numBytes)
				return readBuffer.GetBuffer();
			else
				return readBuffer.ToArray();
		}

		public void Write(byte[] b, int offset, int length)
		{
			Chunk b_container = new Chunk();
			b_container.Data = new byte[length];
			System.Array.Copy(b, offset, b_container.Data, 0, length);
			list.preInsert(b_container);

			readableLength += length;
		}

		private DoublyLinkedList list = new DoublyLinkedList();  // list of chunks, oldest at the head
		private int readableLength = 0; // number of bytes to read

		// What is stored in the linked list
		internal sealed class Chunk
		{
			public byte[] Data;  // byte array
			public int Consumed;     // number of bytes read off the top of the byte[]

			public Chunk()
			{
			}
		}
		private ByteBuffer readBuffer = new ByteBuffer();
	}

}
