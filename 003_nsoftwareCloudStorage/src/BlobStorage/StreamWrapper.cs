using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace BlobStorage
{
	/// <summary>
	/// A body stream over a file being read (FileReadStream): the async transport sends files through it.
	/// </summary>
	internal sealed class StreamWrapper : BodyStream
	{
		private readonly FileReadStream file;

		public StreamWrapper(FileReadStream file)
		{
			this.file = file;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			return ReadAsync(buffer, offset, count, CancellationToken.None).GetAwaiter().GetResult();
		}

		public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
		{
			if (offset == 0 && count == buffer.Length)
			{
				return await file.CA(buffer);
			}
			byte[] part = new byte[count];
			int read = await file.CA(part);
			Array.Copy(part, 0, buffer, offset, read);
			return read;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				file.qv();
			}
			base.Dispose(disposing);
		}
	}
}
