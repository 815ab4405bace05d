// Attribute2 is the async certificate store manager's (CertStoreManager) name of the certificate request attribute
// Attribute3 (Attribute3.cs): one class, known by both names.
global using Attribute2 = BlobStorage.Attribute3;
