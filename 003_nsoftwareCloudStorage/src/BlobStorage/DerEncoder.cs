// DerEncoder is the async certificate store manager's (CertStoreManager) name of the DER BIT STRING encoder
// Asn1BitString (Asn1BitString.cs): one class, known by both names.
global using DerEncoder = BlobStorage.Asn1BitString;
