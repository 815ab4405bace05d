namespace BlobStorage
{
	/// <summary>
	/// The NULL value (the parameters of an RSA algorithm).
	/// </summary>
	internal sealed class Asn1Null : Asn1Value
	{
		internal override DerValue ToDer()
		{
			return DerValue.Null();
		}

		internal override void FromDer(DerValue value)
		{
		}
	}
}
