/*
 * Base SSL callbacks: a status message, and server certificate authentication with an accept array
 * the handler can write to.
 */
namespace BlobStorage
{
	internal interface ISslEvents
	{
		void FireSSLStatus(string message);
		void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept);
	}
}
