/*
 * Certificate store client: open a store by name and type, select it, find certificates by subject
 * with a thumbprint or issuer, list, export, import and store certificates, read private keys,
 * thumbprints and properties, and close. It is IDisposable.
 */
namespace BlobStorage
{
	using System;
	using System.Collections;

	internal interface ISessionClient : IDisposable
	{
		/// <summary>
		/// The two Open overloads differ only in this trailing issuer parameter.
		/// </summary>
		void Open(string storeName, int storeType, int flags, int keyUsage, CertificateHandle2 certificate, CertMatch match, ObjectList list, string password, int options, string subject, string issuer);
		void SetManager(CertStoreManager manager);
		void Select(string name);
		CertMatch FindCertificate(string subject);
		CertMatch FindCertificate(string subject, byte[] thumbprint);
		CertMatch FindCertificate(string subject, string issuer);
		byte[] ExportCertificate(string subject);
		CertificateHandle2[] ListCertificates(string storeName);
		/// <summary>
		/// GetHandle and SetHandle expose the handle as an IntPtr.
		/// </summary>
		IntPtr GetHandle();
		int GetStatus();
		string GetFriendlyName(string subject);
		bool Exists(string subject);
		string GetThumbprint(string subject);
		PrivateKeyResult GetPrivateKey(string subject);
		string Encode(string algorithm, byte[] data);
		CertificateResult ParseCertificate(string format, byte[] data);
		void Import(byte[] data, string password, string subject, int flags);
		void Open(string storeName, int storeType, int flags, int keyUsage, CertificateHandle2 certificate, CertMatch match, ObjectList list, string password, int options, string subject);
		void Store(int storeType, byte[] data, string password);
		void Close();
		void SetHandle(IntPtr handle);
		string Format(byte[] data, int offset, int length, int flags, string separator);
		/// <summary>
		/// Returns a non-generic Hashtable, so values come back as object and need a cast.
		/// </summary>
		Hashtable GetProperties();
	}
}
