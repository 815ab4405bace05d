using System;

namespace BlobStorage
{
	/// <summary>
	/// One file (or file version) of a bucket listing: ids, name, size, type, hashes and times.
	/// </summary>
	class FileEntry
	{
		string action = "";
		string bucketId = "";
		string contentMd5 = "";
		string contentSha1 = "";
		string contentType = "";
		string fileId = "";
		string fileName = "";
		long contentLength;
		long lastModified;
		long uploadTimestamp;

		public string GetAction()
		{
			return action;
		}

		public void SetAction(string value)
		{
			action = value ?? "";
		}

		public string GetBucketId()
		{
			return bucketId;
		}

		public void SetBucketId(string value)
		{
			bucketId = value ?? "";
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

		public string GetContentType()
		{
			return contentType;
		}

		public void SetContentType(string value)
		{
			contentType = value ?? "";
		}

		public string GetFileId()
		{
			return fileId;
		}

		public void SetFileId(string value)
		{
			fileId = value ?? "";
		}

		public string GetFileName()
		{
			return fileName;
		}

		public void SetFileName(string value)
		{
			fileName = value ?? "";
		}

		public long GetContentLength()
		{
			return contentLength;
		}

		public void SetContentLength(long value)
		{
			contentLength = value;
		}

		public long GetLastModified()
		{
			return lastModified;
		}

		public void SetLastModified(long value)
		{
			lastModified = value;
		}

		public long GetUploadTimestamp()
		{
			return uploadTimestamp;
		}

		public void SetUploadTimestamp(long value)
		{
			uploadTimestamp = value;
		}

		// Cloudfiles (BucketFolder) calls these under short names: Mu() the action, Ml() the id, Mw() the name
		public string Mu()
		{
			return action;
		}

		public string Ml()
		{
			return fileId;
		}

		public string Mw()
		{
			return fileName;
		}
	}
}
