using BlobStorage;

namespace BlobStorage
{
	/// <summary>
	/// Reassembles fragments arriving at any offset into one contiguous run. Insert returns -1 if
	/// the fragment adds nothing, 0 if the contiguous data grew (read it with GetResult), and 1 if
	/// it was buffered ahead of a gap.
	/// </summary>
	internal sealed class SegmentedBuffer
	{

		public long GetOffset()
		{
			return fullLength;
		}

		public byte[] GetResult()
		{
			return lastData;
		}

		public int Insert(long offset, byte[] b)
		{
			// GetResult gives null after any call that did not extend the contiguous data.
			lastData = null;
			// received fragment lies entirely within data already received, so return
			if (offset + b.Length <= fullLength)
				return -1;

			// received fragment not at beginning, so trim off the front
			if (offset < fullLength)
			{
				// Example: fullLength 100, offset 90, 30 bytes gives trimOff 10, leaving 20 bytes
				// at offset 100.
				int trimOff = (int)(fullLength - offset);
				b = ByteSlicer.T(b, trimOff, b.Length - trimOff);  // cut off the stuff before fullLength
				offset = fullLength;                        // register the fragment and normalize it to offset
			}

			// received fragment at beginning, so attempt to extend
			if (offset == fullLength)
			{
				// The test is > rather than >=, so a buffered segment starting exactly at the new
				// end is merged rather than left waiting.
				if (list.IsEmpty() || ((Segment)(list.getHead().Value)).Start > offset + b.Length)
				{
					fullLength += b.Length;
					lastData = b;
					return 0;
				}
				else
				{
					// prepare byte buffer for extra data
					ByteBuffer data = new ByteBuffer();
					data.AppendBytes(b);

					// Determine new fullLength and remove overlapping packets from the list
					long newEnd = offset + b.Length;
					DoublyLinkedList.Node dllNode = list.getHead();
					while (dllNode != null)  // search the entire list
					{
						// Segments lie in ascending Start order from the head. Ones wholly covered
						// by newEnd are passed over here and removed below.
						Segment current = (Segment)(dllNode.Value);
						if (newEnd < current.Start) // no gaps allowed
						{
							break;
						}
						if (newEnd >= current.Start && newEnd < current.End())
						{
							// more of the old fragment is left over, so append it
							int start = (int)(newEnd - current.Start);
							data.AppendRange(current.Data, start, current.Data.Length);
							newEnd = current.End();
						}
						dllNode = dllNode.Previous;
					}

					// Remove overlapping packets from the list
					if (dllNode != null)
						list.deleteRest(dllNode);
					else
						list.Clear();

					// Update fullLength and output data
					fullLength = newEnd;
					lastData = data.ToArray();
					return 0;
				}
			}


			// received fragment has a gap, so more data is needed
			Segment guy = new Segment(offset, b);
			list.InsertSorted(offset, guy);
			return 1;
		}

		public void Reset()
		{
			fullLength = 0;
			list.Clear();
			lastData = null;
		}

		// an interval (data fragment)
		private sealed class Segment
		{
			public long Start = 0;   // starting offset
			public byte[] Data = null; // the fragment

			public Segment(long t, byte[] num)
			{
				this.Start = t;
				Data = num;
			}

			public long End()
			{
				return Start + (Data == null ? 0 : Data.Length);
			}
		}


		// the received byte fragments that are buffered
		private long fullLength = 0;    // the total contiguous length in bytes, can only grow
		private SortedNodeList list = new SortedNodeList(); // list of fragments received ahead of a gap
		private byte[] lastData = null; // contains the most recently received data
	}
}
