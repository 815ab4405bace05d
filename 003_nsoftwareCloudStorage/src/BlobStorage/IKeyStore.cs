/*
 * Key holder contract: set, clear, get, or generate a key for a curve id; sign and verify,
 * optionally prehashed and with a context; and derive shared secrets or keys from a peer key.
 */
namespace BlobStorage
{
	internal interface IKeyStore
	{
		void SetKey(EdKeyParameters key);
		void ClearKey();
		EdKeyParameters GetKey();
		EdKeyParameters GenerateKey(int curve);
		void SetCurve(int curve);
		byte[] Sign(byte[] data);
		bool Verify(byte[] data, byte[] signature);
		byte[] Sign(byte[] data, bool prehashed, byte[] context);
		bool Verify(byte[] data, byte[] signature, bool prehashed, byte[] context);
		byte[] ComputeSharedSecret(EdKeyParameters peerKey, int length, byte[] salt, byte[] info, byte[] extra);
		byte[] DeriveKey(EdKeyParameters peerKey, string algorithm, byte[] salt, byte[] info, byte[] partyUInfo, byte[] partyVInfo, byte[] suppInfo);
	}
}
