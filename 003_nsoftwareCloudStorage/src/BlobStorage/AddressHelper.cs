using System.Net;
using System.Net.Sockets;

namespace BlobStorage
{
	/// <summary>
	/// The address a listening socket falls back to when none was given and the first one could not be used.
	/// </summary>
	internal static class AddressHelper
	{
		// any address of the family this system has (IPv4 first)
		public static IPAddress B()
		{
			return Socket.OSSupportsIPv4 ? IPAddress.Any : IPAddress.IPv6Any;
		}
	}
}
