namespace BlobStorage
{
	// The core of the async TLS engine's handshake (the pieces of this class hold its messages): the rules its
	// callers (CipherSuite.Select, ProxyConnection's settings) ask of it.
	internal sealed partial class ClientHandshake
	{
		// an elliptic-curve named group (secp256r1, secp384r1, secp521r1, x25519, x448)
		internal static bool IsEcdheGroup(int groupId)
		{
			return groupId == 23 || groupId == 24 || groupId == 25 || groupId == 29 || groupId == 30;
		}
	}
}
