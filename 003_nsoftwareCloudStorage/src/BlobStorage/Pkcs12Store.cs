// Pkcs12Store is the async certificate store manager's (CertStoreManager) name of the PKCS#12 / PFX blob store
// BufferCertificateStore (BufferCertificateStore.cs): one class, known by both names. (BlobStorage.3.cs's Pkcs12Store,
// out of the build, is another dialect's PKCS#12 writer deriving from the file store.)
global using Pkcs12Store = BlobStorage.BufferCertificateStore;
