namespace BlobStorage
{
	/// <summary>
	/// Collects data written at arbitrary offsets and hands it out as sequential chunks.
	/// </summary>
	internal sealed class SparseBuffer
	{
		/// <summary>
		/// Count of bytes from offset zero already handed out without gaps. Any write that ends at
		/// or below this is old data.
		/// </summary>
		private long _absoluteStart = 0;
		/// <summary>
		/// Segments that arrived ahead of _absoluteStart, ordered by offset. They may overlap each
		/// other.
		/// </summary>
		private OrderedNodeList _uploadQueue = new OrderedNodeList();
		private byte[] _cachedChunk = null;

		public long GetLength()
		{
			return _absoluteStart;
		}

		/// <summary>
		/// Null unless the last Write returned 0.
		/// </summary>
		public byte[] GetData()
		{
			return _cachedChunk;
		}

		/// <summary>
		/// Adds new data to the buffer.
		/// </summary>
		/// <param name="relativeStart">The relative start of the new data.</param>
		/// <param name="chunk">The new data.</param>
		/// <returns>0 if the data is in sequential order. 1 if the data has been buffered. -1 if the data has already been accounted for.</returns>
		public int Write(long relativeStart, byte[] chunk)
		{
			// clear out the chunk
			_cachedChunk = null;

			// determine the new absolute start
			long chunkStart = relativeStart;
			// A null chunk throws here.
			long chunkLength = chunk.Length;

			// see if we can chunk this
			if (chunkStart + chunkLength <= _absoluteStart)
			{
				// nothing to do here, it's already accounted for
				return -1;
			}

			// to get the ball rolling we need to cut off the beginning of the chunk if
			// this chunk has already been partially sent
			if (chunkStart < _absoluteStart)
			{
				// get the size of the cutoff
				int cutoffSize = (int)(_absoluteStart - chunkStart);

				// splice out the chunk from the beginning
				chunkLength -= cutoffSize;
				// Example: with _absoluteStart 100 and a 30-byte chunk at 90, the cutoff is 10,
				// leaving 20 bytes at 100. The int cast holds because the cutoff is smaller than
				// the chunk length.
				chunk = StringUtil.SubArray(chunk, cutoffSize, (int)(chunkLength));

				// update the start
				chunkStart = _absoluteStart;
			}

			// see if we can chunk this data by combining it with whatever we currently have
			// in memory
			if (chunkStart == _absoluteStart)
			{
				// see if the stuff we have in memory is in line
				if (_uploadQueue.IsEmpty() ||
				    ((Segment) _uploadQueue.GetHead().value).Offset > chunkStart + chunkLength)
				{
					// optimization, we only have new data (no gaps, no overlap and we have the start
					// of our new data, all we need to do is update the start cache and ready the chunk)
					_absoluteStart += chunkLength;
					_cachedChunk = chunk;

					return 0;
				}
				else
				{
					// we need to combine this with what we have
					ByteBuffer2 chunkBuilder = new ByteBuffer2();
					// initialize the builder
					chunkBuilder.Append(chunk);

					// A head segment that starts exactly at the chunk end comes down this path and
					// is joined on. Example: a chunk covering 0..10 plus a queued segment covering
					// 5..15 appends bytes 10..15 and ends at 15.
					long runningStart = chunkStart + chunkLength;

					// walk the buffered segments in order
					DoublyLinkedList2.ListNode current = _uploadQueue.GetHead();
					// Segments that lie wholly behind runningStart match neither branch and add
					// nothing.
					for (; current != null; current = current.next)
					{
						// get the info
						Segment queueData = (Segment) current.value;

						// see if this even matters
						if (runningStart < queueData.Offset)
						{
							// nope, these don't overlap, we have a gap so we're done here
							break;
						}
						else if (runningStart >= queueData.Offset && runningStart < queueData.EndOffset())
						{
							// update the chunk

							// get the size of the cutoff (how much to skip), it should never end up being negative
							int cutoffSize = (int) (runningStart - queueData.Offset);

							// append the part of the buffered data that lies past the current end
							chunkBuilder.AppendRange(queueData.Bytes, cutoffSize, queueData.Bytes.Length);

							// update the running start
							runningStart = queueData.EndOffset();
						}
					}

					if (current != null)
					{
						// we didn't use all our data, drop only what has been consumed
						_uploadQueue.TrimTo(current);
					}
					else
					{
						// eliminate everything
						_uploadQueue.Clear();
					}

					// reset the absoluteStart
					_absoluteStart = runningStart;

					// and update the cached chunk
					_cachedChunk = chunkBuilder.ToArray();

					return 0;
				}
			}
			else
			{
				// we'll use a queue!
				Segment node = new Segment(chunkStart, chunk);
				// Chunks starting past _absoluteStart wait here until a later write reaches them.
				// GetLength does not count them.
				_uploadQueue.InsertOrdered(chunkStart, (object) node);

				// we return a 1 to indicate there are chunks in the queue waiting to be
				// sent
				return 1;
			}
		}

		/// <summary>
		/// Resets the buffer.
		/// </summary>
		public void Reset()
		{
			_absoluteStart = 0;
			_uploadQueue.Clear();
			_cachedChunk = null;
		}

		/// <summary>
		/// Buffered piece of data for this buffer.
		/// </summary>
		private sealed class Segment
		{
			public long Offset = 0;
			public byte[] Bytes = null;

			public Segment(long start, byte[] buffer)
			{
				Offset = start;
				Bytes = buffer;
			}

			/// <summary>
			/// The end is exclusive, and null Bytes counts as length zero.
			/// </summary>
			public long EndOffset()
			{
				return Offset + ((Bytes == null) ? 0 : Bytes.Length);
			}
		}
	}
}
