using System;
using System.Net;

namespace BlobStorage
{
	/// <summary>
	/// The system's automatic proxy lookup for a URL (OcspRequestor.cs's ProxyCredential.ResolveProxyAddress):
	/// "host:port" of the proxy the system's settings name for the URL, "" when it is reached directly.
	/// </summary>
	internal static class AutoProxy
	{
		public static string Resolve(string url, TextBuffer3 result)
		{
			Uri target = new Uri(url);
			IWebProxy proxy = WebRequest.GetSystemWebProxy();
			if (proxy == null || proxy.IsBypassed(target))
			{
				return "";
			}
			Uri address = proxy.GetProxy(target);
			if (address == null || address == target)
			{
				return "";
			}
			return address.Host + ":" + address.Port;
		}
	}
}
