using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace BlobStorage
{
	// HTTP Digest authentication (RFC 2617, MD5, qop "auth" when the server offers it): the server's
	// challenge (SetChallenge), the credentials (OC), the request (B) and the Authorization value (r).
	internal sealed class DigestAuthenticator
	{
		private string userName = "", password = "", method = "GET", uri = "/";
		private string realm = "", nonce = "", opaque = "", qop = "", algorithm = "";
		private int nonceCount = 0;

		public void SetChallenge(string challenge)
		{
			System.Text.RegularExpressions.MatchCollection matches = System.Text.RegularExpressions.Regex.Matches(challenge, "(\\w+)=(?:\"([^\"]*)\"|([^,\\s]*))");
			foreach (System.Text.RegularExpressions.Match match in matches)
			{
				string value = match.Groups[2].Success ? match.Groups[2].Value : match.Groups[3].Value;
				switch (match.Groups[1].Value.ToLower(CultureInfo.InvariantCulture))
				{
					case "realm": realm = value; break;
					case "nonce": nonce = value; nonceCount = 0; break;
					case "opaque": opaque = value; break;
					case "qop": qop = Array.IndexOf(value.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries), "auth") >= 0 ? "auth" : ""; break;
					case "algorithm": algorithm = value; break;
				}
			}
		}

		public void OC(string userName, string password)
		{
			this.userName = userName;
			this.password = password;
		}

		// the request the answer is for: its method and URI
		public void B(string method, string uri, bool proxy)
		{
			this.method = method;
			this.uri = uri;
		}

		public string r()
		{
			string ha1 = Md5(userName + ":" + realm + ":" + password);
			string ha2 = Md5(method + ":" + uri);
			StringBuilder header = new StringBuilder("Digest username=\"" + userName + "\", realm=\"" + realm + "\", nonce=\"" + nonce + "\", uri=\"" + uri + "\"");
			string response;
			if (qop.Length > 0)
			{
				nonceCount++;
				string count = nonceCount.ToString("x8");
				string cnonce = Guid.NewGuid().ToString("N").Substring(0, 16);
				response = Md5(ha1 + ":" + nonce + ":" + count + ":" + cnonce + ":" + qop + ":" + ha2);
				header.Append(", qop=" + qop + ", nc=" + count + ", cnonce=\"" + cnonce + "\"");
			}
			else
			{
				response = Md5(ha1 + ":" + nonce + ":" + ha2);
			}
			header.Append(", response=\"" + response + "\"");
			if (opaque.Length > 0) header.Append(", opaque=\"" + opaque + "\"");
			if (algorithm.Length > 0) header.Append(", algorithm=" + algorithm);
			return header.ToString();
		}

		private static string Md5(string text)
		{
			using (MD5 md5 = MD5.Create())
			{
				byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
				StringBuilder hex = new StringBuilder();
				foreach (byte value in hash) hex.Append(value.ToString("x2"));
				return hex.ToString();
			}
		}
	}
}
