// ISessionClient is the async certificate store manager's (CertStoreManager, CertificateHandle2.GetStore) name of
// the certificate store base CertificateStore (CertificateStore.cs): one class, known by both names.
global using ISessionClient = BlobStorage.CertificateStore;
