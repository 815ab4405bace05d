/*
 * Stores response headers and request entries in lists that can be capped, and passes each one,
 * along with status lines, log messages and bit arrays, to the listener when one is attached.
 * Header and entry events are held back while heldError is set, and a limit of -1 means no cap.
 */
using System;

namespace BlobStorage
{
	internal partial class HttpClientSession : TransferClient
	{
		public void AddHeader(string aa, string ab)
		{
			// An empty name continues the last stored header. With a limit of 3 and three headers
			// stored, a new header is dropped, but FireHeader still runs.
			if (aa.Length == 0 && (headerLimit == -1 || !(Headers.Count > headerLimit)))
			{
				((NameValueEntry)ListUtil.Last(Headers)).AppendValue(ab);
			}
			else if (headerLimit == -1 || Headers.Count < headerLimit)
			{
				Headers.Add(new NameValueEntry(aa, ab));
			}
			FireHeader(aa, ab);
		}

		public virtual void FireHeader(string aa, string ab)
		{
			if (listener != null && heldError == null)
			{
				listener.S(aa, ab);
			}
		}

		public virtual void FireStatusLine(string aa, int ab, string ac)
		{
			if (listener != null)
			{
				listener.c(aa, ab, ac);
			}
		}

		public override void FireLog(int aa, string ab, string ac)
		{
			if (listener != null)
			{
				listener.B(aa, ab, ac);
			}
		}

		public void AddEntry(RequestEntry aa)
		{
			int ab = D(aa);
			// When D returns an index other than -1, entries.L uses that index. Otherwise the
			// entry is appended only below entryLimit, and the event fires either way.
			if (ab != -1)
			{
				entries.L(aa, ab);
			}
			else if (entryLimit == -1 || entries.Count < entryLimit)
			{
				entries.Add(aa);
			}
			FireEntry(aa.T(), aa.a(), aa.I(), aa.B(), aa.P(), aa.H());
		}

		public virtual void FireEntry(string aa, string ab, string ac, string ad, string ae, bool af)
		{
			if (listener != null && heldError == null)
			{
				listener.a(aa, ab, ac, ad, ae, af);
			}
		}

		public virtual void FireBits(string aa, bool[] ab)
		{
			if (listener != null)
			{
				listener.i(aa, ab);
			}
		}
    }
}
