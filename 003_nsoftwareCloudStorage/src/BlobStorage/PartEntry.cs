using System;

namespace BlobStorage
{
	/// <summary>
	/// One uploaded part of a B2 large file: its number, size, hashes and upload time.
	/// </summary>
	class PartEntry
	{
		int partNumber;
		long contentLength;
		string contentMd5 = "";
		string contentSha1 = "";
		long uploadTimestamp;

		public int GetPartNumber()
		{
			return partNumber;
		}

		public void SetPartNumber(int value)
		{
			partNumber = value;
		}

		public long GetContentLength()
		{
			return contentLength;
		}

		public void SetContentLength(long value)
		{
			contentLength = value;
		}

		public string GetContentMd5()
		{
			return contentMd5;
		}

		public void SetContentMd5(string value)
		{
			contentMd5 = value ?? "";
		}

		public string GetContentSha1()
		{
			return contentSha1;
		}

		public void SetContentSha1(string value)
		{
			contentSha1 = value ?? "";
		}

		public long GetUploadTimestamp()
		{
			return uploadTimestamp;
		}

		public void SetUploadTimestamp(long value)
		{
			uploadTimestamp = value;
		}

		public object Clone()
		{
			return MemberwiseClone();
		}
	}
}
