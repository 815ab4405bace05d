// ExtensionList is the async code's name (OcspRequestor, the certificate builder) of the X.509 Extensions
// list ExtensionCollection: one class (ExtensionCollection.cs), known by both names.
global using ExtensionList = BlobStorage.ExtensionCollection;
