/*
 * Queues written bytes as copied chunks in a linked list and returns them in write order. Write
 * stores a copy and adds to the running length. Read drains chunks from the head, keeping a partly
 * used chunk's offset for the next call.
 */
using System;

namespace BlobStorage
{
	internal sealed class ChunkBuffer
	{
		public int GetBufferedLength()
		{
			return this.length;
		}

		public byte[] Read(int c)
		{
			int d = c;
			readBuffer.Truncate();

			DoublyLinkedList2.ListNode f = chunks.GetHead();
		
			while(d > 0 && f != null) {
				ChunkBuffer.Chunk g = (ChunkBuffer.Chunk) f.value;
				int count = Math.Min(g.data.Length - g.offset, d);
			
				readBuffer.AppendRange(g.data, g.offset, g.offset + count);
			
				g.offset += count;
				d -= count;
		
				// A chunk is unlinked only when fully consumed; otherwise the request is met and
				// the rest stays for the next Read.
				if (g.offset == g.data.Length) {
				    DoublyLinkedList2.ListNode i = f;
				    f = f.next;
	
				    chunks.RemoveNode(i);
				} else {
				    break;
				}
			}

			// Subtracts what was actually copied, which is less than c when fewer bytes are
			// buffered.
			this.length -= readBuffer.GetLength();
		
			if(readBuffer.GetLength() == c && readBuffer.GetBuffer().Length == c)
				return readBuffer.GetBuffer();
		
			return readBuffer.ToArray();
		}

		public void Write(byte[] c, int d, int f)
		{
			ChunkBuffer.Chunk g =new ChunkBuffer.Chunk();
			g.data = new byte[f];
			Array.Copy(c, d, g.data, 0, f);

			chunks.Append(g);
			this.length += f;
		}

		private DoublyLinkedList2 chunks = new DoublyLinkedList2();
		private int length = 0;
		private ByteBuffer2 readBuffer = new ByteBuffer2();
		
		internal sealed class Chunk
		{
			public byte[] data;
			public int offset = 0;
		}

	}

}
