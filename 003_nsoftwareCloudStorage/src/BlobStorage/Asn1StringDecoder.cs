// Asn1StringDecoder is the PKCS#12 reader's (Pkcs12Archive, CertificateHelper) name of the DER element
// class Asn1Element: one class (Asn1Element.cs), known by both names.
global using Asn1StringDecoder = BlobStorage.Asn1Element;
