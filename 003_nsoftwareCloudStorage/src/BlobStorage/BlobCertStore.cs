// BlobCertStore is the async certificate store manager's (CertStoreManager) name of the PKCS#7 / certificate blob
// store AppleCertificateStore (AppleCertificateStore.cs): one class, known by both names.
global using BlobCertStore = BlobStorage.AppleCertificateStore;
