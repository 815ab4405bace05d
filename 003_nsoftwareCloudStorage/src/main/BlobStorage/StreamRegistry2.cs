/*
 * Tracks a connection's streams by id. It allocates ids per stream type, refuses a new stream once
 * the registered count of that type reaches its limit, and remembers removed ids. The low two bits
 * of an id give its type. All four limits start at 0, so no stream can be created until the
 * setters are called.
 */
using System.Collections;

namespace BlobStorage
{
	internal sealed class StreamRegistry2
	{
		public StreamRegistry2(QuicConnection c)
		{
			connection = c;
		}

		public QuicStream2  OpenStream(bool c, bool d)
		{
			long  e;

			// The id is consumed even when CreateStream returns null because the limit is reached.
			e = NextStreamId(c, d);
			
			return CreateStream(e);
		}

		public QuicStream2  CreateStream(long c)
		{
			QuicStream2 d;

			if( ! CanCreateStream(c) )
				return null;

			d = new QuicStream2(connection, c);

			// An existing stream with the same id is replaced.
			streams[c] = d;

			return d;
		}
	
		public QuicStream2  GetStream(long c)
		{
			if( streams.ContainsKey(c) )
				return (QuicStream2)streams[c];

			return null;
		}

		public ObjectList  SnapshotStreams()
		{
			ObjectList c;

			c = new ObjectList();

			IEnumerator h = streams.Keys.GetEnumerator();
			while(h.MoveNext())
			{
				c.Add(streams[h.Current]);
			}

			return c;
		}

		public void RemoveStream(long c)
		{
			streams.Remove(c);

			// The id is recorded as retired even if it was never registered, and repeats are kept.
			retiredStreams.Add(c);
		}

		public void RetireAllStreams()
		{
			IEnumerator h = streams.Keys.GetEnumerator();
			while(h.MoveNext())
			{
				retiredStreams.Add(h.Current);
			}

			streams.Clear();
		}

		public bool IsRetired(long c)
		{
			int d;

			for(d = 0; d < retiredStreams.Count; d++)
			{
				long e = (long)retiredStreams[d];

				if( e == c )
					return true;
			}

			return false;
		}
		
		public long GetBidiLocalLimit()
		{
			return bidiLocalLimit;
		}

		public void SetBidiLocalLimit(long c)
		{
			this.bidiLocalLimit = c;
		}

		public long GetBidiRemoteLimit()
		{
			return bidiRemoteLimit;
		}

		public void SetBidiRemoteLimit(long c)
		{
			this.bidiRemoteLimit = c;
		}

		public long GetUniLocalLimit()
		{
			return uniLocalLimit;
		}

		public void SetUniLocalLimit(long c)
		{
			this.uniLocalLimit = c;
		}

		public long GetUniRemoteLimit()
		{
			return this.uniRemoteLimit;
		}

		public void SetUniRemoteLimit(long c)
		{
			this.uniRemoteLimit = c;
		}

		private bool CanCreateStream(long c)
		{
			int d;
			int e;
			long f;

			// Only registered streams count, so removed ones free capacity. The limit used depends
			// on the type and on whether the connection is a client.
			d = (int)(c & 3);
			e = CountStreamsOfType(d);

			f = 0;

			if( d == 0 )
				f = connection.IsClient() ? this.GetUniLocalLimit() : GetBidiLocalLimit();
			else if( d == 1 )
				f = connection.IsClient() ? GetBidiLocalLimit() : this.GetUniLocalLimit();
			else if( d == 2 )
				f = connection.IsClient() ? GetUniRemoteLimit() : this.GetBidiRemoteLimit();
			else
				f = connection.IsClient() ? this.GetBidiRemoteLimit() : GetUniRemoteLimit();


			return e < f;
		}

		private int CountStreamsOfType(int c)
		{
			int d = 0;

			IEnumerator e = streams.Keys.GetEnumerator();
			while(e.MoveNext())
			{
				long f = (long)e.Current;

				if( (f & 3) == c )
					d++;
			}
			return d;
		}

		private long NextStreamId(bool c, bool d)
		{
			// t equals the id's low two bits: bit 0 is set when d is false and bit 1 when c is
			// false, and the mask clears the sign bit of the shifted index. For example, c=true
			// and d=false with three earlier ids of that type give t=1 and e=(3<<2)+1=13.
			int t = (d ? 0 : 1) + (c ? 0 : 2);
			long e = (nextStreamIndexByType[t] << 2) & 9223372036854775807;
			
			if(!d) e++;
			if(!c) e+=2;
			nextStreamIndexByType[t]++;

			return unchecked(e);
		}

		private QuicConnection connection = null;
		private Hashtable streams = new Hashtable();
		private long[] nextStreamIndexByType = new long[4];
		private ObjectList retiredStreams = new ObjectList();
		private long bidiLocalLimit = 0, bidiRemoteLimit = 0, uniLocalLimit = 0, uniRemoteLimit = 0;
	}
}
