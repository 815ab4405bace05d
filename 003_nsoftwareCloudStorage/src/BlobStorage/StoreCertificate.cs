// StoreCertificate is the certificate manager's (CertificateManager) name of the found-certificate class
// CertMatch (CertMatch.cs): one class, known by both names.
global using StoreCertificate = BlobStorage.CertMatch;
