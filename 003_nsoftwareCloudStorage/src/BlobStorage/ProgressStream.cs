/*
 * Passes every read through to the wrapped stream unchanged while counting the bytes it returns.
 * The running count is scaled into the range from rangeStart to rangeEnd and reported to the
 * reader as progress.
 */
using System;
using System.Threading.Tasks;
using System.Threading;


namespace BlobStorage {


internal sealed class ProgressStream : BodyStream {

	private BodyStream source;
	private long fileSize; //file size
	private int rangeStart; //first byte of active range
	private int rangeEnd; //first byte not in active range
	private long increment; //communication increment
	private object state;
	private MimeReader reader;
	private long bytesRead = 0; //for upload progress events
	private long lastProgress = 0; //last progress event

	internal ProgressStream(BodyStream source, long fileSize, int rangeStart, int rangeEnd, MimeReader reader, object state) {
		this.source = source;
		this.fileSize = fileSize;
		this.rangeStart = rangeStart;
		this.rangeEnd = rangeEnd;
		this.reader = reader;
		this.state = state;
		// One progress step is the number of bytes per unit of range; for example, a
		// 1,000,000-byte file over range 0 to 100 gives 10,000. An empty range uses 1,000,000.
		increment = (rangeEnd > rangeStart)? this.fileSize/(rangeEnd-rangeStart): 1000000;
	}

	/// <summary>
	/// Reports only after more than one increment since the last report; for example, 500,000 of
	/// 1,000,000 bytes in range 10 to 20 reports 15.
	/// </summary>
	private void UpdateProgress(int count) {
		bytesRead += count;
		if(bytesRead-lastProgress > increment) {
			if(fileSize != 0) reader.NotifyProgress(rangeStart + (int)(bytesRead*(rangeEnd - rangeStart)/fileSize));
			lastProgress = bytesRead;
		}
	}

	public override int ReadByte() {
		int value = source.ReadByte();
		this.UpdateProgress(1);
		return value;
	}

	public override int Read(byte[] buffer) {
		int count = source.Read(buffer);
		this.UpdateProgress(count);
		return count;
	}

	async
	public override Task<int> ReadAsync(byte[] buffer) {		
		int count = await source.ReadAsync(buffer);
		this.UpdateProgress(count);
		return count;
	}

	public override int Read(byte[] buffer, int offset, int count) {
		int read = source.Read(buffer, offset, count);
		this.UpdateProgress(read);
		return read;
	}

	async
	public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) {
		int read = await source.ReadAsync(buffer, offset, count, cancellationToken);
		this.UpdateProgress(read);
		return read;
	}

	/// <summary>
	/// Counts skipped bytes without reporting; the next read's report includes them.
	/// </summary>
	public override long Skip(long count) {
		long skipped = base.Skip(count);
		bytesRead += count;
		return skipped;
	}

	public override void Flush() {
		source.Flush();
	}
}
}
