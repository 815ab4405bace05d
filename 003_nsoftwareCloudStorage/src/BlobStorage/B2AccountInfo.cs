using System;

namespace BlobStorage
{
	/// <summary>
	/// The account a B2 authorization answered with: its id, token, what the key is allowed and the part sizes.
	/// </summary>
	class B2AccountInfo
	{
		string accountId = "";
		string allowedBucketId = "";
		string allowedBucketName = "";
		string allowedNamePrefix = "";
		string authorizationToken = "";
		string capabilities = "";
		long absoluteMinimumPartSize;
		long recommendedPartSize;

		public void Reset()
		{
			accountId = "";
			allowedBucketId = "";
			allowedBucketName = "";
			allowedNamePrefix = "";
			authorizationToken = "";
			capabilities = "";
			absoluteMinimumPartSize = 0L;
			recommendedPartSize = 0L;
		}

		public string GetAccountId()
		{
			return accountId;
		}

		public void SetAccountId(string value)
		{
			accountId = value ?? "";
		}

		public string GetAllowedBucketId()
		{
			return allowedBucketId;
		}

		public void SetAllowedBucketId(string value)
		{
			allowedBucketId = value ?? "";
		}

		public string GetAllowedBucketName()
		{
			return allowedBucketName;
		}

		public void SetAllowedBucketName(string value)
		{
			allowedBucketName = value ?? "";
		}

		public string GetAllowedNamePrefix()
		{
			return allowedNamePrefix;
		}

		public void SetAllowedNamePrefix(string value)
		{
			allowedNamePrefix = value ?? "";
		}

		public string GetAuthorizationToken()
		{
			return authorizationToken;
		}

		public void SetAuthorizationToken(string value)
		{
			authorizationToken = value ?? "";
		}

		public string GetCapabilities()
		{
			return capabilities;
		}

		public void SetCapabilities(string value)
		{
			capabilities = value ?? "";
		}

		public long GetAbsoluteMinimumPartSize()
		{
			return absoluteMinimumPartSize;
		}

		public void SetAbsoluteMinimumPartSize(long value)
		{
			absoluteMinimumPartSize = value;
		}

		public long GetRecommendedPartSize()
		{
			return recommendedPartSize;
		}

		public void SetRecommendedPartSize(long value)
		{
			recommendedPartSize = value;
		}
	}
}
