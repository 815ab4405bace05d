using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace BlobStorage
{
	/// <summary>
	/// Signs Azure Storage requests with the account's shared key (Authorization: SharedKey account:signature) and service SAS tokens.
	/// </summary>
	internal sealed class SharedKeySigner
	{
		private static readonly string[] SignedHeaders = { "Content-Encoding", "Content-Language", "Content-Length", "Content-MD5", "Content-Type", "Date",
			"If-Modified-Since", "If-Match", "If-None-Match", "If-Unmodified-Since", "Range" };

		private string account = "";
		private string key = "";
		private long contentLength = 0;
		private string lastStringToSign = "";

		public SharedKeySigner(object context)
		{
		}

		public void SetCredentials(string account, string key)
		{
			this.account = account ?? "";
			this.key = key ?? "";
		}

		public void SetContentLength(long length)
		{
			contentLength = length;
		}

		public string GetLastStringToSign()
		{
			return lastStringToSign;
		}

		// signs a request: adds x-ms-date to the headers and writes "SharedKey account:signature" (nothing when there is no key)
		public void Sign(string verb, string url, ObjectList2 queryParams, ObjectList2 headers, TextBuffer result)
		{
			long length = contentLength;
			contentLength = 0;
			result.Clear();
			if (key.Length == 0) return;

			SetHeader(headers, "x-ms-date", DateTime.UtcNow.ToString("R"));

			StringBuilder text = new StringBuilder();
			text.Append(verb.ToUpperInvariant()).Append('\n');
			foreach (string name in SignedHeaders)
			{
				string value = name == "Content-Length" ? (length > 0 ? length.ToString() : "") : FindHeader(headers, name);
				text.Append(value).Append('\n');
			}

			SortedDictionary<string, string> canonical = new SortedDictionary<string, string>(StringComparer.Ordinal);
			for (int i = 0; i < headers.Count; i++)
			{
				TextPair header = (TextPair)headers[i];
				string name = header.GetName().Trim().ToLowerInvariant();
				if (!name.StartsWith("x-ms-")) continue;
				string value = header.GetValue().Trim();
				canonical[name] = canonical.ContainsKey(name) ? canonical[name] + "," + value : value;
			}
			foreach (KeyValuePair<string, string> header in canonical)
			{
				text.Append(header.Key).Append(':').Append(header.Value).Append('\n');
			}

			text.Append('/').Append(account).Append(GetPath(url));
			SortedDictionary<string, string> query = new SortedDictionary<string, string>(StringComparer.Ordinal);
			for (int i = 0; i < queryParams.Count; i++)
			{
				TextPair param = (TextPair)queryParams[i];
				string name = param.GetName().ToLowerInvariant();
				query[name] = query.ContainsKey(name) ? query[name] + "," + param.GetValue() : param.GetValue();
			}
			foreach (KeyValuePair<string, string> param in query)
			{
				text.Append('\n').Append(param.Key).Append(':').Append(param.Value);
			}

			lastStringToSign = text.ToString();
			result.SetText("SharedKey " + account + ":" + Hmac(lastStringToSign));
		}

		// signs a service SAS (version 2018-11-09 and later) for service/account/resource with the sp, st, se, si, sip, spr, sv, sr, snapshot and rsc* parameters
		public void SignSas(string service, string resource, ObjectList2 queryParams, TextBuffer result)
		{
			string[] names = { "sp", "st", "se", "", "si", "sip", "spr", "sv", "sr", "snapshot", "rscc", "rscd", "rsce", "rscl", "rsct" };
			StringBuilder text = new StringBuilder();
			for (int i = 0; i < names.Length; i++)
			{
				if (i > 0) text.Append('\n');
				if (names[i].Length == 0) text.Append('/').Append(service).Append('/').Append(account).Append('/').Append(resource);
				else text.Append(FindHeader(queryParams, names[i]));
			}
			lastStringToSign = text.ToString();
			result.SetText(Hmac(lastStringToSign));
		}

		// appends a blob name to a URL, each path segment percent-encoded
		public static void AppendEncodedPath(string path, TextBuffer url)
		{
			string[] segments = path.Split('/');
			for (int i = 0; i < segments.Length; i++)
			{
				if (i > 0) url.AppendChar('/');
				url.Append(Uri.EscapeDataString(segments[i]));
			}
		}

		private string Hmac(string text)
		{
			byte[] secret;
			try
			{
				secret = Convert.FromBase64String(key);
			}
			catch (FormatException)
			{
				throw new MailProtocolException(603, "The AccessKey is not a valid base64 string.");
			}
			using (HMACSHA256 hmac = new HMACSHA256(secret))
			{
				return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(text)));
			}
		}

		private static string GetPath(string url)
		{
			try
			{
				string path = new Uri(url).AbsolutePath;
				return path.Length == 0 ? "/" : path;
			}
			catch (UriFormatException)
			{
				throw new MailProtocolException(202, "Invalid URL: " + url);
			}
		}

		private static string FindHeader(ObjectList2 headers, string name)
		{
			for (int i = 0; i < headers.Count; i++)
			{
				TextPair header = (TextPair)headers[i];
				if (string.Compare(header.GetName(), name, StringComparison.OrdinalIgnoreCase) == 0) return header.GetValue();
			}
			return "";
		}

		private static void SetHeader(ObjectList2 headers, string name, string value)
		{
			for (int i = 0; i < headers.Count; i++)
			{
				TextPair header = (TextPair)headers[i];
				if (string.Compare(header.GetName(), name, StringComparison.OrdinalIgnoreCase) == 0)
				{
					header.SetValue(value);
					return;
				}
			}
			headers.Add(new TextPair(name, value));
		}

		/******* the names FileStorageRequest calls these by *******/
		public void B()
		{
			account = "";
			key = "";
			contentLength = 0;
			lastStringToSign = "";
		}

		public string c()
		{
			return GetLastStringToSign();
		}

		public void bO(string account, string key)
		{
			SetCredentials(account, key);
		}

		public void a(long length)
		{
			SetContentLength(length);
		}

		public void a(string service, string resource, ObjectList2 queryParams, TextBuffer result)
		{
			SignSas(service, resource, queryParams, result);
		}

		public void a(string verb, string url, ObjectList2 queryParams, ObjectList2 headers, TextBuffer result)
		{
			Sign(verb, url, queryParams, headers, result);
		}

		public static void bq(string path, TextBuffer url)
		{
			AppendEncodedPath(path, url);
		}
	}
}
