namespace BlobStorage
{
	/// <summary>
	/// A cookie of an HTTP session (HttpClientSession's entries): its name, value, expiry, domain, path and
	/// whether it is for secure connections only; ToString gives it as a Cookie header sends it.
	/// </summary>
	internal sealed class RequestEntry
	{
		private readonly string name;
		private readonly string value;
		private readonly string expires;
		private readonly string domain;
		private readonly string path;
		private readonly bool secure;

		public RequestEntry(string name, string value, string expires, string domain, string path, bool secure)
		{
			this.name = name ?? "";
			this.value = value ?? "";
			this.expires = expires ?? "";
			this.domain = domain ?? "";
			this.path = path ?? "";
			this.secure = secure;
		}

		public string T()
		{
			return name;
		}

		public string a()
		{
			return value;
		}

		public string I()
		{
			return expires;
		}

		public string B()
		{
			return domain;
		}

		public string P()
		{
			return path;
		}

		public bool H()
		{
			return secure;
		}

		public override string ToString()
		{
			return name + "=" + value;
		}
	}
}
