// OidTable is the async OCSP code's (OcspRequestor) name of the hash OID table OidRegistry (OidRegistry.cs):
// one class, known by both names.
global using OidTable = BlobStorage.OidRegistry;
