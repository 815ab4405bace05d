using System;
using System.Security.Cryptography;
using System.Text;

namespace BlobStorage
{
	/// <summary>
	/// Legacy password key derivation (PKCS #5 v1, PBKDF1 with SHA-1, extended as the platform does):
	/// fills the key and then the IV from the password.
	/// </summary>
	internal sealed class KeyDeriver
	{
		private string password = "";

		public KeyDeriver()
		{
		}

		// the password
		public void T(string value)
		{
			password = value ?? "";
		}

		// derive key and iv with the iteration count; salted uses an 8-byte zero salt
		public void B(int iterations, byte[] key, byte[] iv, bool salted)
		{
			using (PasswordDeriveBytes deriver = new PasswordDeriveBytes(Encoding.UTF8.GetBytes(password), salted ? new byte[8] : new byte[0], "SHA1", iterations))
			{
				byte[] keyBytes = deriver.GetBytes(key.Length);
				Array.Copy(keyBytes, key, key.Length);
				byte[] ivBytes = deriver.GetBytes(iv.Length);
				Array.Copy(ivBytes, iv, iv.Length);
			}
		}
	}
}
