// CertEventSink is the async code's name (CertStoreManager, CertificateChainChecker) of the certificate
// manager's event interface ICertificateManager: one interface (ICertificateManager.cs), known by both names.
global using CertEventSink = BlobStorage.ICertificateManager;
