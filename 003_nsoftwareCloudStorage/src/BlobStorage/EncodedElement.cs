// EncodedElement is the certificate manager's name of the whole DER element class Asn1Element (a request
// attribute's value): one class (Asn1Element.cs), known by both names.
global using EncodedElement = BlobStorage.Asn1Element;
