/*
 * Callbacks for certificate checks and notices. A handler can set elements of the accept and
 * certStore arrays and the caller can read them back.
 */
namespace BlobStorage
{
	internal interface IListEventSource
	{
		void RaiseCertificateRequest(string subject, byte[] certEncoded, string issuer, string status, string details, bool[] accept);
		void RaiseNotice(string level, string message);
		void RaiseClientCertificateRequest(string host, string issuers, string subject, int[] keyTypes, string[] certStore, string[] certStoreType, string[] certSubject);
	}
}
