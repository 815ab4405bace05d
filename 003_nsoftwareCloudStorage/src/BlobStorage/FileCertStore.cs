// FileCertStore is the async certificate store manager's (CertStoreManager) name of the certificate file store
// FileCertificateStore (FileCertificateStore.cs): one class, known by both names.
global using FileCertStore = BlobStorage.FileCertificateStore;
