using System.Security.Cryptography;

namespace BlobStorage
{
	/// <summary>
	/// HMAC-SHA384 of HmacComputer on Windows: the framework's HMACSHA384.
	/// </summary>
	internal sealed class Hmac384Managed : HMACSHA384
	{
	}
}
