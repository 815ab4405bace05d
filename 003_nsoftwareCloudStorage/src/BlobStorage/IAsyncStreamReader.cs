/*
 * Contract for a secured stream. Setter methods take certificate names, target host, verification,
 * client certificate, credentials, protocols, a log sink and session options, and OpenAsync takes
 * an IUploadSession. The remaining members read decrypted bytes, send plain or encrypted bytes,
 * expose credentials, security context and connection details, and shut the stream down.
 */
namespace BlobStorage
{
	using System.Collections;
	using System.Threading.Tasks;

	internal interface IAsyncStreamReader
	{
		bool HasBufferedData();
		int ReadDecrypted(byte[] buffer, int offset, int count);
		Task SendPlainAsync(byte[] buffer, int offset, int count);
		Task EncryptAndSendAsync(byte[] buffer, int offset, int count, int flags);
		object GetCredentials();
		object GetSecurityContext();
		/// <summary>
		/// Hashtable is the non-generic collection, so keys and values come back typed as object.
		/// </summary>
		Hashtable GetConnectionInfo();
		Task OpenAsync(IUploadSession session);
		void SetCertificateName(string name);
		void SetTargetHost(string host);
		void SetVerifyCertificate(bool verify);
		void SetClientCertificate(CertificateHandle2 certificate);
		void SetCredentials(object credentials);
		void SetProtocols(int protocols);
		void SetLogSink(ICertificateValidator sink);
		void SetResumeSession(bool resume);
		void SetReturnChainInfo(bool returnChain);
		void SetCaCertificatePath(string path);
		void SetStatusListener(object listener);
		Task ShutdownAsync();
		void SetAllowRenegotiation(bool allow);
	}
}
