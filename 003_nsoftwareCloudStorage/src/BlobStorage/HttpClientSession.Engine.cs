// HttpClientSession's members that TransferEngine (and the async engines above it) call and no piece of
// HttpClientSession holds: the component's reset, the transfer event with the share of the body done, the
// size of the pieces a body is sent in, the limit of the body kept, a verb sent in place of the action's
// own, the download appended to its file, and the content type of the last response.
using System;
using System.Threading.Tasks;

namespace BlobStorage
{
	internal partial class HttpClientSession : TransferClient
	{
		// whether a download is written at the end of its file (a resumed download) rather than over it
		private bool appendToFile = false;

		// the component's reset: the request settings back to their defaults and the last response forgotten
		public virtual async Task RunSessionAsync()
		{
			ful = "http";
			fum = "";
			fun = "/";
			fvw = 80;
			fuk = "";
			fut = "";
			fvd = "";
			fvm = "";
			fvn = "";
			Ks = "";
			fvc = "";
			fvz = new byte[0];
			fwa = 0L;
			appendToFile = false;
			SetTargetPath("");
			SetTlsExtensions("");
			sourceStream = null;
			localStream = null;
			Headers.Clear();
			fwf.B();
		}

		// a piece of a body sent (0) or received (1): the transfer event, with the share of the body done
		// where the body's size is known
		public override void OnBlockReceived(int direction, long total, byte[] data)
		{
			long size = chunks[direction].K;
			int percentDone = size > 0L ? (int)Math.Min(100L, total * 100L / size) : 0;
			FireTransfer(direction, total, percentDone, data);
		}

		public virtual void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text)
		{
		}

		// the size of the pieces a body is sent in: the connection's send buffer (TransferClient copies a
		// body in pieces of its size)
		internal void dw(int size)
		{
			SetOutBufferSize(size);
		}

		// the most bytes of a response body kept (0: no limit)
		internal void cu(long limit)
		{
			fwa = limit;
		}

		// the verb sent in place of the action's own (PATCH, MOVE sent as a PUT); "" for the action's own
		internal void cq(string verb)
		{
			Ks = verb ?? "";
		}

		// whether a download is appended to its file (a resumed download)
		internal void c(bool append)
		{
			appendToFile = append;
		}

		protected internal override void OpenForWrite(long offset)
		{
			if (appendToFile && offset == 0L)
			{
				FileInfoHelper file = new FileInfoHelper(targetPath);
				if (file.e())
				{
					offset = file.U();
				}
			}
			base.OpenForWrite(offset);
		}

		// the content type of the last response
		internal string pF()
		{
			for (int index = 0; index < Headers.Count; index++)
			{
				NameValueEntry header = (NameValueEntry)Headers[index];
				if (header.Matches("Content-Type"))
				{
					return header.GetValue();
				}
			}
			return "";
		}
	}
}
