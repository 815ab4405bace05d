using System.Security.Cryptography;

namespace BlobStorage
{
	/// <summary>
	/// HMAC-SHA256 of HmacComputer on Windows: the framework's HMACSHA256.
	/// </summary>
	internal sealed class Hmac256Managed : HMACSHA256
	{
	}
}
