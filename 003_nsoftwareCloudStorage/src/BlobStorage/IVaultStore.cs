/*
 * Holds an elliptic-curve key as EcPublicParams, set, cleared, read or generated for an int curve
 * code. It signs and verifies with that key and derives shared secrets or keys against a peer key.
 */
namespace BlobStorage
{
	internal interface IVaultStore
	{
		void SetKey(EcPublicParams key);
		void ClearKey();
		EcPublicParams GetKey();
		EcPublicParams GenerateKey(int curve);
		void SetCurve(int curve);
		byte[] Sign(byte[] data);
		bool Verify(byte[] data, byte[] signature);
		/// <summary>
		/// These overloads add a prehashed flag and a context byte array to the plain Sign and
		/// Verify.
		/// </summary>
		byte[] Sign(byte[] data, bool prehashed, byte[] context);
		bool Verify(byte[] data, byte[] signature, bool prehashed, byte[] context);
		byte[] ComputeSharedSecret(EcPublicParams peerKey, int length, byte[] salt, byte[] info, byte[] extra);
		byte[] DeriveKey(EcPublicParams peerKey, string algorithm, byte[] salt, byte[] info, byte[] partyUInfo, byte[] partyVInfo, byte[] suppInfo);
		void b(int operation);
		byte[] g(byte[] data);
	}
}
