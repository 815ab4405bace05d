// The key store's PKCS#12 key derivation (EncDec, CertificateBuilder) is Pkcs12KeyDerivation2.
global using Pkcs12KeyDerivation = BlobStorage.Pkcs12KeyDerivation2;
