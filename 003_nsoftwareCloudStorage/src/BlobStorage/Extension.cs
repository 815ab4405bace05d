// Extension is the async code's name (OcspRequestor, the certificate builder) of the X.509 extension
// structure ExtensionEntry: one class (ExtensionEntry.cs), known by both names.
global using Extension = BlobStorage.ExtensionEntry;
