// Rc4Stub is CertificateHelper's name of the RC4 class Rc4Unsupported (RC4 is refused unless CryptoAPI
// is used): one class, known by both names.
global using Rc4Stub = BlobStorage.Rc4Unsupported;
