using System;

namespace BlobStorage
{
	/// <summary>
	/// One B2 bucket of a bucket listing: id, name, type and revision.
	/// </summary>
	class BucketInfo
	{
		string bucketId = "";
		string bucketName = "";
		string bucketType = "";
		long revision;

		public string GetBucketId()
		{
			return bucketId;
		}

		public void SetBucketId(string value)
		{
			bucketId = value ?? "";
		}

		public string GetBucketName()
		{
			return bucketName;
		}

		public void SetBucketName(string value)
		{
			bucketName = value ?? "";
		}

		public string GetBucketType()
		{
			return bucketType;
		}

		public void SetBucketType(string value)
		{
			bucketType = value ?? "";
		}

		public long GetRevision()
		{
			return revision;
		}

		public void SetRevision(long value)
		{
			revision = value;
		}

		// Cloudfiles (BucketFolder) calls these under short names: a() the name, T() the id
		public string a()
		{
			return bucketName;
		}

		public string T()
		{
			return bucketId;
		}

		public object Clone()
		{
			return MemberwiseClone();
		}
	}
}
