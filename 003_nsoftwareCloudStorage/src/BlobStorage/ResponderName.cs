// ResponderName is the OCSP client's (OcspRequestor.cs) name of a responder's byName ResponderID, a Name:
// the X.509 name class DistinguishedName (DistinguishedName.cs), known by both names.
global using ResponderName = BlobStorage.DistinguishedName;
