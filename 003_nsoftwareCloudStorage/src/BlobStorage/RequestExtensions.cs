// The certificate helper's code calls a request's attributes RequestExtensions.
global using RequestExtensions = BlobStorage.RequestAttributes;
