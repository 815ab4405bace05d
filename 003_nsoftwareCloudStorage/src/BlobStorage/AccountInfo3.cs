using System;

namespace BlobStorage
{
	/// <summary>
	/// The account a B2 authorization answered with: its id, token, what the key is allowed and the part sizes.
	/// </summary>
	class AccountInfo3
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

		public void SetAuthorizationToken(string value)
		{
			authorizationToken = value ?? "";
		}

		public void SetCapabilities(string value)
		{
			capabilities = value ?? "";
		}

		public void SetAbsoluteMinimumPartSize(long value)
		{
			absoluteMinimumPartSize = value;
		}

		public void SetRecommendedPartSize(long value)
		{
			recommendedPartSize = value;
		}
	}
}
