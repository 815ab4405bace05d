using System;
using System.IO;
using System.Threading.Tasks;
using System.Threading;


namespace BlobStorage {
internal sealed class DelimitedStream : BodyStream {

	private BodyStream source;
	private byte[] delimiter; //boundary
	private bool reading = true; //we are actively reading
	private int bufferLength = 20000; //length of read buffer
	private int bytesFetched = 0; //bytes read from input
	private int position = 0; //current buffer index
	/// <summary>
	/// Starts past any index of the 20000-byte buffer, so nothing matches as a delimiter before the
	/// first fill.
	/// </summary>
	private int delimiterIndex = 20000+1; //index of the boundary start.
	private int safeEnd = 0; //last complete boundary position in current buffer
	private int length = 0; //length of current chunk
	private byte[] buffer = new byte[20000]; //read buffer
	internal System.IO.IOException error = null;
	private bool delimiterFound = false;
	private bool wholeWord = false;

	internal DelimitedStream(BodyStream source, byte[] delimiter) {
		this.source = source;
		this.delimiter = delimiter;
	}

	private void FindDelimiter() {
		// A delimiter starting at or past safeEnd could run off the end of the buffered data, so
		// reads stop there and refill first. Example: length 20000 and a 10-byte delimiter give
		// safeEnd 19991.
		safeEnd = length - delimiter.Length + 1;
		int index = position;
		while(true) {
			index = ByteBuffer2.IndexOfAt(buffer,delimiter,index,length);
			// In whole-word mode a match counts only when '-', CR, LF, space or tab follows it.
			// Otherwise the search resumes just past that match.
			if(wholeWord && index != -1 && buffer.Length > index + delimiter.Length) {
				byte next = buffer[index + delimiter.Length];
				if(next != '-' && next != '\r' && next != '\n' && next != ' ' && next != '\t') {
					index += delimiter.Length;
					continue;
				}
			}

			break;
		}

		// When there is no match, length+1 is used because position never exceeds length, so the
		// position == delimiterIndex test can't fire and the delimiterIndex < length test fails.
		delimiterIndex = (index != -1)? index: length+1;
	}

	public void SetWholeWord(bool value) {
		wholeWord = value;
	}

	public void SetDelimiter(byte[] value) {
		delimiterFound = false;
		delimiter = value;
		
		// Compacts when fewer bytes than the new delimiter's length are buffered past position,
		// then rescans from position.
		if(position + value.Length > length) {
			Compact();
		}
		
		this.FindDelimiter();		
	}

	async
	public Task SetDelimiterAsync(byte[] value) {
		delimiterFound = false;
		delimiter = value;
		
		if(position + value.Length > length) {
			await CompactAsync();
		}
		
		this.FindDelimiter();		
	}

	/// <summary>
	/// Moves the unread bytes to the front and fills the freed tail from the source. An IOException
	/// is kept in error and thrown by the next read call.
	/// </summary>
	private void Compact() {
		int remaining = length - position;
		Array.Copy(buffer, position, buffer, 0, remaining);
		safeEnd -= position;
		position = 0;
		
		try {
			int count = source.Read(buffer, remaining, bufferLength - remaining);
			this.reading = !(count <= 0);
			
			if(!this.reading) {
				count = 0; //flag as done reading. but process currently stored data so we don't lose any.
			}
			
			length = remaining + count;
			bytesFetched += count;
		}
		catch(IOException ex) {
			error = ex;
		}
	}

	async
	private Task CompactAsync() {
		int remaining = length - position;
		Array.Copy(buffer, position, buffer, 0, remaining);
		safeEnd -= position;
		position = 0;
		
		try {
			int count = await source.ReadAsync(buffer, remaining, bufferLength - remaining);
			this.reading = !(count <= 0);
			
			if(!this.reading) {
				count = 0; //flag as done reading. but process currently stored data so we don't lose any.
			}
			
			length = remaining + count;
			bytesFetched += count;
		}
		catch(IOException ex) {
			error = ex;
		}
	}

	private void Grow(int size) {
		//copy remaining bytes in this.buffer to temp output buffer
		int remaining = length - position;
		byte[] old = buffer;
		buffer = new byte[bufferLength = size];
		Array.Copy(old, position, buffer, 0, remaining);
		position = 0;
		
		try {
			//fill remaining bytes in buffer
			int count = source.Read(buffer, remaining, size - remaining);
			this.reading = !(count <= 0);
			if(!this.reading) {
				count = 0; //flag as done reading. but process currently stored data so we don't lose any.
			}
			
			length = remaining + count;
			bytesFetched += count;
		}
		catch(IOException ex) {
			error = ex;
		}
		
	}

	async
	private Task GrowAsync(int size) {
		//copy remaining bytes in this.buffer to temp output buffer
		int remaining = length - position;
		byte[] old = buffer;
		buffer = new byte[bufferLength = size];
		System.Array.Copy(old, position, buffer, 0, remaining);
		position = 0;
		
		try {
			//fill remaining bytes in buffer
			int count = await source.ReadAsync(buffer, remaining, size - remaining);
			this.reading = !(count <= 0);
			if(!this.reading) {
				count = 0; //flag as done reading. but process currently stored data so we don't lose any.
			}
			
			length = remaining + count;
			bytesFetched += count;
		}
		catch(IOException ex) {
			error = ex;
		}
		
	}

	/// <summary>
	/// Returns -2 for a delimiter as Read does. At safeEnd it refills and retries.
	/// </summary>
	public override int ReadByte() {
		if(error != null) throw error;
		// Once the source returns no more bytes, delimiter handling stops and the leftover
		// buffered bytes are returned as plain data.
		if(!this.reading) { // read from output
			return position < length ? buffer[position++]:-1;
		}
		else if(position == delimiterIndex) { // hit the boundary. skip it.
			position += delimiter.Length;
			this.FindDelimiter();
			//return boundary found
			delimiterFound = true;
			return -2;
		}
		else if(position == safeEnd) { // near the boundary. need to fill buffer
			Compact();
			this.FindDelimiter();
			return this.ReadByte();
		}
		else {
			return buffer[position++];
		}
	}

	/// <summary>
	/// Returns the data bytes read, -2 once when a delimiter is reached and skipped, and -1 after
	/// the source is exhausted and the buffer is drained. Callers loop while the result is &gt;= 0.
	/// </summary>
	public override int Read(byte[] output, int offset, int count) {
		if(error != null) throw error;
		if(!this.reading) { // read from output
			int available = (count < (length-position))? count: (length-position);
			if(available == 0) return -1;
			System.Array.Copy(buffer,position,output,offset,available);
			position += available;
			return available;
		}
		else if(position == delimiterIndex) { //hit the boundary. skip it.
			position += delimiter.Length;
			this.FindDelimiter();
			//return boundary found
			delimiterFound = true;
			return -2;
		}
		else if(position + count >= delimiterIndex && delimiterIndex < length) { //some of the desired bytes are a boundary..
			int before = delimiterIndex - position;
			System.Array.Copy(buffer,position,output,offset,before);
			position = delimiterIndex;
			return before;
		}
		else if(position + count + delimiter.Length > length) { //need to granulate buffer to hold chunk
			this.Grow(count + delimiter.Length);
			this.FindDelimiter();
			return this.Read(output,offset,count);
		}
		else if(position + count > safeEnd) { //need to fill buffer
			Compact();
			this.FindDelimiter();
			return this.Read(output,offset,count);
		}
		else {
			System.Array.Copy(buffer,position,output,offset,count);
			position += count;
			return count;
		}
	}
	
	async
	public override Task<int> ReadAsync(byte[] output, int offset, int count, CancellationToken cancellationToken) {
		if(error != null) throw error;
		if(!this.reading) { // read from output
			int available = (count < (length-position))? count: (length-position);
			if(available == 0) return -1;
			System.Array.Copy(buffer,position,output,offset,available);
			position += available;
			return available;
		}
		else if(position == delimiterIndex) { //hit the boundary. skip it.
			position += delimiter.Length;
			this.FindDelimiter();
			//return boundary found
			delimiterFound = true;
			return -2;
		}
		else if(position + count >= delimiterIndex && delimiterIndex < length) { //some of the desired bytes are a boundary..
			int before = delimiterIndex - position;
			System.Array.Copy(buffer,position,output,offset,before);
			position = delimiterIndex;
			return before;
		}
		else if(position + count + delimiter.Length > length) { //need to granulate buffer to hold chunk
			await this.GrowAsync(count + delimiter.Length);
			this.FindDelimiter();
			return await ReadAsync(output,offset,count,cancellationToken);
		}
		else if(position + count > safeEnd) { //need to fill buffer
			await CompactAsync();
			this.FindDelimiter();
			return await ReadAsync(output,offset,count,cancellationToken);
		}
		else {
			System.Array.Copy(buffer,position,output,offset,count);
			position += count;
			return count;
		}
	}

	public string ReadString(MimeHeaderCodec2 codec) {
		byte[] chunk = new byte[20000];
		ByteBuffer2 data = new ByteBuffer2();
		try {
			int count;
			while((count = this.Read(chunk)) >= 0) {
				data.AppendRange(chunk,0,count);
			}
			return codec.DecodeBytes(data.ToArray());
		}
		catch(IOException ex) {
			throw new MailException(ex);
		}
	}

	async
	public Task<string> ReadStringAsync(MimeHeaderCodec2 codec) {
		byte[] chunk = new byte[20000];
		ByteBuffer2 data = new ByteBuffer2();
		try {
			int count;
			while((count = await this.ReadAsync(chunk)) >= 0) {
				data.AppendRange(chunk,0,count);
			}
			return codec.DecodeBytes(data.ToArray());
		}
		catch(IOException ex) {
			throw new MailException(ex);
		}
	}

	public byte[] ReadAllBytes() {
		byte[] chunk = new byte[20000];
		ByteBuffer2 data = new ByteBuffer2();
		try {
			int count;
			while((count = this.Read(chunk)) >= 0) {
				data.AppendRange(chunk,0,count);
			}
			return data.ToArray();
		}
		catch(IOException ex) {
			throw new MailException(ex);
		}
	}

	async
	public Task<byte[]> ReadAllBytesAsync() {
		byte[] chunk = new byte[20000];
		ByteBuffer2 data = new ByteBuffer2();
		try {
			int count;
			while((count = await this.ReadAsync(chunk)) >= 0) {
				data.AppendRange(chunk,0,count);
			}
			return data.ToArray();
		}
		catch(IOException ex) {
			throw new MailException(ex);
		}
	}

	/// <summary>
	/// Bytes consumed from the source so far: fetched minus still unread. Example: 50000 fetched,
	/// length 20000, position 5000 gives 35000.
	/// </summary>
	internal long GetPosition() {
		return bytesFetched-(length-position);
	}

	internal long GetBytesFetched() {
		return bytesFetched;
	}

	/// <summary>
	/// Drains data up to the next delimiter or the end of the data. It returns true only when a
	/// delimiter stopped the loop.
	/// </summary>
	internal bool IsDelimiter() {
		byte[] chunk = new byte[20000];
		int count;
		try {
			while((count = this.Read(chunk)) >= 0) {
			}
		}
		catch(IOException) {
			throw new MailException(305, "Could not read file.");
		}
		return count == -2; //true if successfully reached to a boundary.
	}
	
	async
	internal Task<bool> IsDelimiterAsync() {
		byte[] chunk = new byte[20000];
		int count;
		try {
			while((count = await this.ReadAsync(chunk)) >= 0) {
			}
		}
		catch(IOException) {
			throw new MailException(305, "Could not read file.");
		}
		return count == -2; //true if successfully reached to a boundary.
	}

	public override void Flush() {
		source.Flush();
	}
}
}
