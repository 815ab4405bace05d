/*
 * Abstract ElGamal base in which encryption yields an array of byte arrays and decryption takes
 * one back, while key parameters move through subclass import and export.
 */
using System;
using System.Security.Cryptography;

namespace BlobStorage {
	internal abstract class ElGamalAlgorithm2:AsymmetricAlgorithm {
		public abstract byte[] DecryptData(byte[][] data);
		public abstract byte[][] EncryptData(byte[] data);
		public abstract ElGamalParameters ExportParameters(bool includePrivate);
		public abstract void ImportParameters(ElGamalParameters parameters);
		/// <summary>
		/// Does nothing, so XML cannot carry keys here.
		/// </summary>
		public override void FromXmlString(String xmlString) {
		}
		public override String ToXmlString(bool includePrivateParameters) {
			return "";
		}
	}
}
