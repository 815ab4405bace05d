// TWC is CertificateHelper's (android copy) name of the access location class UriEntry (UriEntry.cs):
// one class, known by both names.
global using TWC = BlobStorage.UriEntry;
