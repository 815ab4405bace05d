// GeneralName is the OCSP client's (BlobStorage.5.cs) name of the general name class UriEntry (UriEntry.cs):
// one class, known by both names.
global using GeneralName = BlobStorage.UriEntry;
