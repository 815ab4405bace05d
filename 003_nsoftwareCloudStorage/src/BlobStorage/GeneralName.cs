// GeneralName is the OCSP client's (OcspClient.cs) name of the general name class UriEntry (UriEntry.cs):
// one class, known by both names.
global using GeneralName = BlobStorage.UriEntry;
