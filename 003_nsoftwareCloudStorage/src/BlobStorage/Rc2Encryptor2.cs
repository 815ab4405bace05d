// Rc2Encryptor2 is CertificateHelper's name of the RC2 class Rc2Encryptor (the same EncryptRc2):
// one class, known by both names.
global using Rc2Encryptor2 = BlobStorage.Rc2Encryptor;
