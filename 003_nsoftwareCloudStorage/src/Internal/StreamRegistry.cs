using System.Collections;
using BlobStorage;

namespace BlobStorage
{
	/// <summary>
	/// Stream ids follow the QUIC layout: the low two bits give the type and the remaining bits a
	/// per-type sequence number.
	/// </summary>
	internal sealed class StreamRegistry
	{
		private Hashtable streams;  // all open streams, keyed by stream id
		private long[] seqCounter;  // used to issue new stream sequence numbers, one per stream type

		private QuicConnection2 client;        // owning connection

		// ids of streams that have been released
		private ObjectList2 releasedStreams;

		private long peerBidiLimit;     // limit for peer-initiated bidirectional streams
		private long peerUniLimit;      // limit for peer-initiated unidirectional streams
		private long localBidiLimit;    // limit for locally initiated bidirectional streams
		private long localUniLimit;     // limit for locally initiated unidirectional streams


		public StreamRegistry(QuicConnection2 client)
		{
			this.streams = new Hashtable();
			this.seqCounter = new long[4];
			this.client = null;
			this.releasedStreams = new ObjectList2();
			this.peerBidiLimit = 0;
			this.peerUniLimit = 0;
			this.localBidiLimit = 0;
			this.localUniLimit = 0;
			this.client = client;
		}

		// Creates a stream with a newly issued id
		public QuicStream CreateStream(bool bidirectional, bool clientInitiated)
		{
			long id = this.NextStreamId(bidirectional, clientInitiated);
			return CreateStream(id);
		}

		// Produces a stream with the specified id if the limits allow it
		public QuicStream CreateStream(long id)
		{
			// Refuses ids that were released and ids whose type is at its open-stream limit. In
			// those cases null is returned and nothing is registered.
			if (!CanCreate(id)) return null;

			QuicStream newStream = new QuicStream(this.client, id);
			PlatformUtil.SetDictionaryValue(streams, id, newStream);

			return newStream;
		}

		// Look up an existing stream
		public QuicStream GetStream(long id)
		{
			return (QuicStream)PlatformUtil.GetDictionaryValue(streams, id);
		}

		// Produces a list of all the current streams
		public ObjectList2 Snapshot()
		{
			ObjectList2 outputVector = new ObjectList2();
			// Order follows Hashtable enumeration and is unspecified.
			System.Collections.IEnumerator i = PlatformUtil.GetDictionaryKeyEnumerator(streams);
			while (i.MoveNext())
			{
				outputVector.Add(PlatformUtil.GetDictionaryValue(this.streams, i.Current));
			}

			return outputVector;
		}

		// Removes a stream and records its id as released
		public void Release(long id)
		{
			streams.Remove(id);

			// The id is recorded even if no stream with it was open, which blocks creating it
			// later.
			releasedStreams.Add(id);
		}

		// Releases all existing streams
		public void ReleaseAll()
		{
			System.Collections.IEnumerator i = PlatformUtil.GetDictionaryKeyEnumerator(streams);
			{
				while (i.MoveNext())
				{
					long currentId = (long)(i.Current);

					// Every open id is recorded before the table is cleared, so none can be
					// reopened.
					releasedStreams.Add(currentId);
				}
			}

			streams.Clear();
		}

		// Queries whether an id has been released
		public bool IsFree(long id)
		{
			// Linear scan over every id released so far; this list is never shortened.
			for (int i=0; i < releasedStreams.Count; i++)
			{
				long num = (long)releasedStreams[i];
				if (num == id)
					return true;
			}
			return false;
		}

		public long GetPeerBidiLimit()
		{
			return this.peerBidiLimit;
		}

		public void SetPeerBidiLimit(long val)
		{
			this.peerBidiLimit = val;
		}

		public long GetPeerUniLimit()
		{
			return peerUniLimit;
		}

		public void SetPeerUniLimit(long val)
		{
			peerUniLimit = val;
		}

		public long GetLocalBidiLimit()
		{
			return localBidiLimit;
		}

		public void SetLocalBidiLimit(long val)
		{
			localBidiLimit = val;
		}

		public long GetLocalUniLimit()
		{
			return localUniLimit;
		}

		public void SetLocalUniLimit(long val)
		{
			localUniLimit = val;
		}

		// The bottom 2 bits of an id give its type: bit 0 = server-initiated, bit 1 = unidirectional
		private bool CanCreate(long id)
		{
			// Released ids are never reused.
			if (IsFree(id)) return false;

			int dir = (int)(id & 3);
			int count = NumStreamsOfType(dir); // the number of open streams of that type

			long max = 0;

			// Assign max depending on type and role
			if (dir == 0)
				max = client.IsClient() ? GetLocalBidiLimit() : GetPeerBidiLimit();
			else if (dir == 1)
				max = client.IsClient() ? GetPeerBidiLimit() : GetLocalBidiLimit();
			else if (dir == 2)
				max = client.IsClient() ? GetLocalUniLimit() : GetPeerUniLimit();
			else
				max = client.IsClient() ? GetPeerUniLimit() : GetLocalUniLimit();

			// Limits count open streams of one type, and a limit of 0 blocks that type.
			return count < max;
		}

		// Helper method - returns number of open streams of a given type
		private int NumStreamsOfType(int dir)
		{
			int count = 0;
			System.Collections.IEnumerator i = PlatformUtil.GetDictionaryKeyEnumerator(streams);
			{
				while (i.MoveNext())
				{
					long currentId = (long)(i.Current);

					if ((currentId & 3L) == dir)
					{
						count++;
					}
				}
			}

			return count;
		}

		// Generates a new stream id
		private long NextStreamId(bool bidirectional, bool clientInitiated)
		{
			// Move out two bits to allow for the type flags
			int type = (clientInitiated ? 0 : 1) + (bidirectional ? 0 : 2);
			// The mask clears the sign bit should the shift reach it, so ids stay non-negative.
			long id = (seqCounter[type] << 2) & long.MaxValue;

			if (!clientInitiated)
				id += 1;

			if (!bidirectional)
				id += 2;

			// next time the counter should be one higher
			seqCounter[type]++;

			return id;
		}

	}
}
