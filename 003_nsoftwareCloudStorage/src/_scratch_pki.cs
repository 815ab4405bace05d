namespace BlobStorage {
class CertificateCollection{} class SignedCertificate{} class SafeBagList{} class Pkcs11Session{} class FileCertificateStore{} class ExtensionCollection{} class CryptoProvider{} class CryptoApi{ public delegate bool EnumStoreCallback(System.IntPtr a, uint b, System.IntPtr c, System.IntPtr d, System.IntPtr e);} class CertificationRequest{} class CertificateStore{} class CertificateObject{} class BagAttributeSet{}
}
namespace BlobStorage { partial class CertificateHelper { public static object S(CertificateHandle c) { return c.GetEcPublicKey(); } public static object V(CertificateHandle c) { return c.GetEcPublicKey(); } } }
