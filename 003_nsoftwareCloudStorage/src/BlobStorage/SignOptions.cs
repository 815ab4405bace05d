// SignOptions is the async code's name (OcspRequestor, the certificate builder) of the AlgorithmIdentifier
// class SigningOptions: one class (SigningOptions.cs), known by both names.
global using SignOptions = BlobStorage.SigningOptions;
