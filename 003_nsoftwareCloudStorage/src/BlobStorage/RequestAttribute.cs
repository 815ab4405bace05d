// RequestAttribute is the certificate manager's name of the PKCS#10 attribute class Attribute3 (type and
// SET OF values): one class (Attribute3.cs), known by both names.
global using RequestAttribute = BlobStorage.Attribute3;
