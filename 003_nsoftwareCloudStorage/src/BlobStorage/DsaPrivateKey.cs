namespace BlobStorage
{
	/// <summary>
	/// Dss-Parms ::= SEQUENCE { p, q, g } (the domain parameters of a DSA key).
	/// </summary>
	internal sealed class DsaPrivateKey : Asn1Value
	{
		public IntegerField Prime = new IntegerField();
		public IntegerField Subprime = new IntegerField();
		public IntegerField Generator = new IntegerField();

		internal override DerValue ToDer()
		{
			return DerValue.Sequence(this.Prime.ToDer(), this.Subprime.ToDer(), this.Generator.ToDer());
		}
	}
}
