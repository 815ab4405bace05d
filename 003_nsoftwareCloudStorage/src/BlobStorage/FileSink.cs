using System;
using System.IO;

namespace BlobStorage
{
	/// <summary>
	/// A file the async transport writes to (a session recording, a download).
	/// </summary>
	internal sealed class FileSink : BodyStream
	{
		private FileStream file;

		public FileSink(string path, bool append, FileShare share)
		{
			file = new FileStream(path, append ? FileMode.Append : FileMode.Create, FileAccess.Write, share);
		}

		// write all of data
		public void Cs(byte[] data)
		{
			file.Write(data, 0, data.Length);
			file.Flush();
		}

		// close
		public void qv()
		{
			file.Close();
		}

		// --- a new file written as the body stream the XML/JSON writers and TransferEngine take ---
		public FileSink(string path) : this(path, false, FileShare.Read)
		{
		}

		public override bool CanRead { get { return false; } }
		public override bool CanWrite { get { return true; } }

		public override int Read(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException();
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			file.Write(buffer, offset, count);
		}

		public override System.Threading.Tasks.Task WriteAsync(byte[] buffer, int offset, int count, System.Threading.CancellationToken cancellationToken)
		{
			return file.WriteAsync(buffer, offset, count, cancellationToken);
		}

		public override void Flush()
		{
			file.Flush();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing) file.Dispose();
			base.Dispose(disposing);
		}

		public FileSink(FileInfoHelper file) : this(file.T())
		{
		}
	
		// ---- CertStoreManager: a created certificate written to its file
		public void Write(byte[] data)
		{
			this.Write(data, 0, data.Length);
		}
	}
}
