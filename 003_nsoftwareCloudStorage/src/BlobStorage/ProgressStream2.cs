using System.Threading;
using System.Threading.Tasks;

namespace BlobStorage
{
	/// <summary>
	/// A text-mode upload (TransferClient, format 1): the lines of the source are sent with CRLF line ends.
	/// </summary>
	internal sealed class ProgressStream2 : BodyStream
	{
		private readonly BodyStream source;
		private bool lastWasCr;
		private int pending = -1;

		public ProgressStream2(BodyStream source)
		{
			this.source = source;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			return ReadAsync(buffer, offset, count, CancellationToken.None).GetAwaiter().GetResult();
		}

		public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
		{
			int written = 0;
			if (pending >= 0 && count > 0)
			{
				buffer[offset + written++] = (byte)pending;
				pending = -1;
			}
			if (written == count)
			{
				return written;
			}
			byte[] chunk = new byte[(count - written + 1) / 2];
			int read = await source.ReadAsync(chunk, 0, chunk.Length, cancellationToken);
			for (int i = 0; i < read; i++)
			{
				byte value = chunk[i];
				if (value == 10 && !lastWasCr)
				{
					buffer[offset + written++] = 13;
				}
				lastWasCr = value == 13;
				if (written < count)
				{
					buffer[offset + written++] = value;
				}
				else
				{
					pending = value;
				}
			}
			return written;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				source.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
