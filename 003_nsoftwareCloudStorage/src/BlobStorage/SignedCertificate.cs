// The certificate helper's code calls the certificate structure SignedCertificate.
global using SignedCertificate = BlobStorage.CertificateStructure;
