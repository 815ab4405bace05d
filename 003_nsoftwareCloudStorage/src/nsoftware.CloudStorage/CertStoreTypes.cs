namespace nsoftware.CloudStorage {
	using System;
	/// <summary>
	/// Values run 0 to 23 with no gaps, then jump to cstAuto at 99. A range check capped at 23
	/// rejects cstAuto, and one capped at 99 accepts the unnamed values 24 to 98. The zero value,
	/// and so default(CertStoreTypes), is cstUser, not cstAuto. Numbers are explicit, so a new
	/// store type needs an unused number and existing ones must keep theirs.
	/// </summary>
	public enum CertStoreTypes : int {
		/// <summary>
		/// The certificate store is the user certificate store. Only used for Windows platforms.
		/// </summary>
		cstUser = 0, // 0x00000000
		/// <summary>
		/// The certificate store is the machine certificate store. Only used for Windows platforms.
		/// </summary>
		cstMachine = 1, // 0x00000001
		/// <summary>
		/// The certificate store is a PFX (PKCS 12) file containing certificates. This is a password protected certificate store, use StorePassword to specify the password to open the certificate store.
		/// </summary>
		cstPFXFile = 2, // 0x00000002
		/// <summary>
		/// The certificate store is a PFX (PKCS 12) byte array containing certificates. This is a password protected certificate store, use StorePassword to specify the password to open the certificate store.
		/// </summary>
		cstPFXBlob = 3, // 0x00000003
		/// <summary>
		/// The certificate store is a Java Key Store (JKS) file containing certificates. This is a password protected certificate store, use StorePassword to specify the password to open the certificate store.
		/// </summary>
		cstJKSFile = 4, // 0x00000004
		/// <summary>
		/// The certificate store is a Java Key Store (JKS) byte array containing certificates. This is a password protected certificate store, use StorePassword to specify the password to open the certificate store.
		/// </summary>
		cstJKSBlob = 5, // 0x00000005
		/// <summary>
		/// The certificate store property is the name of a PEM-encoded file that contains a certificate and an encrypted private key.
		/// </summary>
		cstPEMKeyFile = 6, // 0x00000006
		/// <summary>
		/// The certificate store property is a string that contains a PEM-encoded certificate and an encrypted private key.
		/// </summary>
		cstPEMKeyBlob = 7, // 0x00000007
		/// <summary>
		/// The certificate store property is the name of a file that contains a PEM- or DER-encoded certificate.
		/// </summary>
		cstPublicKeyFile = 8, // 0x00000008
		/// <summary>
		/// The certificate store property is a string that contains a PEM- or DER-encoded certificate.
		/// </summary>
		cstPublicKeyBlob = 9, // 0x00000009
		/// <summary>
		/// The certificate store is a string that contains an SSH-encoded public key.
		/// </summary>
		cstSSHPublicKeyBlob = 10, // 0x0000000A
		/// <summary>
		/// The certificate store is a PKCS7 file containing certificates.
		/// </summary>
		cstP7BFile = 11, // 0x0000000B
		/// <summary>
		/// The certificate store is a string that contains PKCS7 encoded certificates.
		/// </summary>
		cstP7BBlob = 12, // 0x0000000C
		/// <summary>
		/// The certificate store property is the name of a file that contains an SSH-encoded public key.
		/// </summary>
		cstSSHPublicKeyFile = 13, // 0x0000000D
		/// <summary>
		/// The certificate store is the name of a PPK file containing a certificate and a private key. PuTTY v2 and v3 formats are both supported.
		/// </summary>
		cstPPKFile = 14, // 0x0000000E
		/// <summary>
		/// The certificate store is a string that contains a PPK encoded certificate and a private key. PuTTY v2 and v3 formats are both supported.
		/// </summary>
		cstPPKBlob = 15, // 0x0000000F
		/// <summary>
		/// The certificate store is an XML file containing a certificate and a private key.
		/// </summary>
		cstXMLFile = 16, // 0x00000010
		/// <summary>
		/// The certificate store is an XML string containing a certificate and a private key.
		/// </summary>
		cstXMLBlob = 17, // 0x00000011
		/// <summary>
		/// The certificate store is a file containing a JSON Web Key.
		/// </summary>
		cstJWKFile = 18, // 0x00000012
		/// <summary>
		/// The certificate store is a string containing a JSON Web Key.
		/// </summary>
		cstJWKBlob = 19, // 0x00000013
		/// <summary>
		/// The certificate store is an in-memory security key or one obtained from a smartcard or USB token.
		/// </summary>
		cstSecurityKey = 20, // 0x00000014
		/// <summary>
		/// The certificate store is a Bouncy Castle FIPS (BCFKS) file.
		/// </summary>
		cstBCFKSFile = 21, // 0x00000015
		/// <summary>
		/// The certificate store is a Bouncy Castle FIPS (BCFKS) byte array.
		/// </summary>
		cstBCFKSBlob = 22, // 0x00000016
		/// <summary>
		/// The certificate store is a smartcard. Minimum Required Version: 21.0.8245
		/// </summary>
		cstPKCS11 = 23, // 0x00000017
		/// <summary>
		/// The store type will be automatically determined by the content set in CertStore. The following formats are detected: pfxblob, jksblob, secblob, bcfksblob, pemkeyblob, pemkeyfile, publickeyblob, publickeyfile, sshpublickeyblob, sshpublickeyfile, ppkblob, ppkfile, xmlblob, xmlfile, jwkblob, jwkfile, p7bblob, and p7bfile. This is the default certificate store type.
		/// </summary>
		cstAuto = 99, // 0x00000063
	}
}
