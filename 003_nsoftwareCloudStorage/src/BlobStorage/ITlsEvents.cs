namespace BlobStorage
{
	/// <summary>
	/// Events of a TLS server side: client certificate requests and client authentication.
	/// </summary>
	internal interface ITlsEvents
	{
		void M(string connectionId, string cipherSuites, string signatureSchemes, int[] storeType, string[] store, string[] password, string[] subject);

		void M(string connectionId, byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept);
	}
}
