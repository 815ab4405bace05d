/*
 * Computes a keyed MAC in chunks. InitializeKey picks the algorithm by case-insensitive name and
 * sets the key, and it must run first. ProcessData stores the hash once a chunk is marked final,
 * and GetComputedMac returns it, or an empty array before then.
 */
using System;
using System.Security.Cryptography;

namespace BlobStorage
{

	internal sealed class HmacComputer : ISignatureVerifier
	{
		public HmacComputer() {}
		
		private KeyedHashAlgorithm hmac = null;
		private byte[] computedMac = new byte[0];
		
		public void InitializeKey(string algorithm, byte[] key)
        {
            // Cleared first, so an unrecognized name throws below instead of keeping an earlier
            // instance.
            hmac = null;
            string name = algorithm.ToLower();
            if (name.Equals("hmacsha1")) {
                hmac = new HMACSHA1();
            }
            if (Defaults.A()) {
            	// SHA-2 names are accepted only when the OS major version exceeds 5 and the
            	// platform is not WinCE; otherwise they reach the throw.
            	bool supported = Environment.OSVersion.Version.Major > 5 && Environment.OSVersion.Platform != PlatformID.WinCE;
            	if (supported) {
            		if (name.Equals("hmacsha256")) {
            			hmac = new Hmac256Managed();
            		}
            		if (name.Equals("hmacsha384")) {
            			hmac = new Hmac384Managed();
            		}
            		if (name.Equals("hmacsha512")) {
            			hmac = new Hmac512Managed();
            		}
            	}
            }
			if (hmac == null) {
				throw new CryptographicException("Could not create keyed hash algorithm: \"" + algorithm + "\" not supported.");
			}
			hmac.Key = key;
			hmac.Initialize();
		}
		
		public void ProcessData(byte[] data, bool isFinal) {
			if (isFinal) {
				hmac.TransformFinalBlock(data, 0, data.Length);
				computedMac = hmac.Hash;
			}
			else {
				hmac.TransformBlock(data, 0, data.Length, null, 0);
			}
		}
		
		public void ResetHmac()
		{
			hmac.Initialize();
		}
		
		public byte[] GetComputedMac()
		{
			return computedMac;
		}
	}
	
}
