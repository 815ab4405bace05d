using System;

namespace BlobStorage
{
	/// <summary>
	/// One B2 application key of a key listing: id, name, capabilities and what it is limited to.
	/// </summary>
	class AppKeyEntry
	{
		string keyId = "";
		string keyName = "";
		string bucketId = "";
		string namePrefix = "";
		string capabilities = "";
		long expirationTimestamp;

		public string GetKeyId()
		{
			return keyId;
		}

		public void SetKeyId(string value)
		{
			keyId = value ?? "";
		}

		public string GetKeyName()
		{
			return keyName;
		}

		public void SetKeyName(string value)
		{
			keyName = value ?? "";
		}

		public string GetBucketId()
		{
			return bucketId;
		}

		public void SetBucketId(string value)
		{
			bucketId = value ?? "";
		}

		public string GetNamePrefix()
		{
			return namePrefix;
		}

		public void SetNamePrefix(string value)
		{
			namePrefix = value ?? "";
		}

		public string GetCapabilities()
		{
			return capabilities;
		}

		public void SetCapabilities(string value)
		{
			capabilities = value ?? "";
		}

		public long GetExpirationTimestamp()
		{
			return expirationTimestamp;
		}

		public void SetExpirationTimestamp(long value)
		{
			expirationTimestamp = value;
		}

		public object Clone()
		{
			return MemberwiseClone();
		}
	}
}
