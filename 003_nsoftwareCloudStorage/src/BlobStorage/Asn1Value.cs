namespace BlobStorage
{
	/// <summary>
	/// A DER value of the certificate and key-store structures (CertificateStructure, CsrResult,
	/// PrivateKeyInfo, the PKCS#12 bags): present or left out, encoded to and read from DER.
	/// </summary>
	internal abstract class Asn1Value
	{
		public bool IsPresent = true;

		public void SetPresent(bool present)
		{
			this.IsPresent = present;
		}

		internal abstract DerValue ToDer();

		internal virtual void FromDer(DerValue value)
		{
			throw new MailException(280, "Unexpected ASN.1 value.");
		}

		public byte[] Encode()
		{
			return this.ToDer().Encode();
		}

		// a value of any type as DER: an Asn1Value, an Asn1Element or encoded bytes
		internal static DerValue Of(object value)
		{
			if (value is Asn1Value)
			{
				return ((Asn1Value)value).ToDer();
			}
			if (value is Asn1Element)
			{
				return DerValue.Decode(((Asn1Element)value).Encode());
			}
			if (value is byte[])
			{
				return DerValue.Decode((byte[])value);
			}
			throw new MailException(280, "Cannot encode " + (value == null ? "null" : value.GetType().Name) + " as ASN.1.");
		}

		public void S(bool present)
		{
			this.SetPresent(present);
		}
}
}
