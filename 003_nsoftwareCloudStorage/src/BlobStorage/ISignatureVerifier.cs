/*
 * Keyed MAC contract shaped like IDataBuffer, with different member names.
 */
namespace BlobStorage
{
	internal interface ISignatureVerifier
	{
		void InitializeKey(string algorithm, byte[] key);
		void ProcessData(byte[] data, bool final);
		void ResetHmac();
		byte[] GetComputedMac();
	}
}
