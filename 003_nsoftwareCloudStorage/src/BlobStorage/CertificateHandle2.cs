// CertificateHandle2 is the name the async engine (ProxyConnection, ClientHandshake, TlsContext,
// CertStoreManager, the PKCS and OCSP code) gives the X.509 wrapper the sync engine calls
// CertificateHandle: one class (CertificateHandle.cs), known by both names.
global using CertificateHandle2 = BlobStorage.CertificateHandle;
