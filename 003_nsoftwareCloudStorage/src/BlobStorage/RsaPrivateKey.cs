namespace BlobStorage
{
	/// <summary>
	/// RSAPrivateKey ::= SEQUENCE { version, modulus, publicExponent, privateExponent, prime1, prime2,
	/// exponent1, exponent2, coefficient, otherPrimeInfos OPTIONAL } (PKCS#1).
	/// </summary>
	internal sealed class RsaPrivateKey : Asn1Value
	{
		public IntegerField Version = new IntegerField();
		public IntegerField Modulus = new IntegerField();
		public IntegerField PublicExponent = new IntegerField();
		public IntegerField PrivateExponent = new IntegerField();
		public IntegerField Prime1 = new IntegerField();
		public IntegerField Prime2 = new IntegerField();
		public IntegerField Exponent1 = new IntegerField();
		public IntegerField Exponent2 = new IntegerField();
		public IntegerField Coefficient = new IntegerField();
		public Asn1Null OtherPrimeInfos = new Asn1Null();

		internal override DerValue ToDer()
		{
			return DerValue.Sequence(this.Version.ToDer(), this.Modulus.ToDer(), this.PublicExponent.ToDer(), this.PrivateExponent.ToDer(),
				this.Prime1.ToDer(), this.Prime2.ToDer(), this.Exponent1.ToDer(), this.Exponent2.ToDer(), this.Coefficient.ToDer());
		}
	}
}
