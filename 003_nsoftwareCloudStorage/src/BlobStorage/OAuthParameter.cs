using System;

namespace BlobStorage
{
	/// <summary>
	/// A name and value of an OAuth exchange; requestParam tells a parameter to send from one received.
	/// </summary>
	internal sealed class OAuthParameter
	{
		private string name = "";
		private string value = "";
		private bool requestParam = true;

		public OAuthParameter()
		{
		}

		public OAuthParameter(string name, string value) : this(name, value, true)
		{
		}

		public OAuthParameter(string name, string value, bool requestParam)
		{
			this.name = name ?? "";
			this.value = value ?? "";
			this.requestParam = requestParam;
		}

		public string GetName() { return name; }
		public void SetName(string value) { name = value ?? ""; }

		public string GetValue() { return value; }
		public void SetValue(string value) { this.value = value ?? ""; }

		// whether it is sent with the request (false: received in a response)
		public bool IsRequestParam() { return requestParam; }

		// --- Oauth (its Params list copies its items with it) ---
		public object Clone() { return MemberwiseClone(); }
	}
}
