using System.Security.Cryptography;

namespace BlobStorage
{
	/// <summary>
	/// HMAC-SHA512 of HmacComputer on Windows: the framework's HMACSHA512.
	/// </summary>
	internal sealed class Hmac512Managed : HMACSHA512
	{
	}
}
