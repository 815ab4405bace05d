// CustomExtension is the async code's name (CertStoreManager, OcspRequestor, the certificate builder)
// of the certificate extension class ExtensionItem: one class (ExtensionItem.cs), known by both names.
global using CustomExtension = BlobStorage.ExtensionItem;
