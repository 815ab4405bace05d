// WindowsCertStore is the async certificate store manager's (CertStoreManager) name of the Windows CryptoAPI store
// NativeCertificateStore (NativeCertificateStore.cs): one class, known by both names.
global using WindowsCertStore = BlobStorage.NativeCertificateStore;
