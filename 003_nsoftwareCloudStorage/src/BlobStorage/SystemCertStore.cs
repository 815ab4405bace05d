// SystemCertStore is the async certificate store manager's (CertStoreManager) name of the system store read through
// .NET, ManagedCertificateStore (ManagedCertificateStore.cs): one class, known by both names.
global using SystemCertStore = BlobStorage.ManagedCertificateStore;
