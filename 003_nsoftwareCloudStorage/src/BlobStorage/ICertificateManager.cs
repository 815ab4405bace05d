namespace BlobStorage
{
	/// <summary>
	/// The events of the certificate manager (CertificateManager): the certificates of a chain with their
	/// trust status, the certificates, keys and stores listed, errors and log lines. The async code calls
	/// it CertEventSink (CertEventSink.cs).
	/// </summary>
	internal interface ICertificateManager
	{
		void FireCertChain(byte[] certEncoded, string certSubject, string certIssuer, string certSerialNumber, int status, int trustFlags);
		void FireCertList(byte[] certEncoded, string certSubject, string certIssuer, string certSerialNumber, bool hasPrivateKey);
		void FireError(int errorCode, string description);
		void FireKeyList(string keyContainer, int keyType, string algId, int keyLength);
		void FireLog(int logLevel, string message, string logType);
		void FireStoreList(string certStore);
	}
}
