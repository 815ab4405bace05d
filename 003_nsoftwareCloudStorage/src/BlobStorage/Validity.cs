namespace BlobStorage
{
	/// <summary>
	/// Validity ::= SEQUENCE { notBefore Time, notAfter Time }
	/// </summary>
	internal sealed class Validity : Asn1Value
	{
		public ValidityTime notBefore = new ValidityTime();
		public ValidityTime notAfter = new ValidityTime();

		internal override DerValue ToDer()
		{
			return DerValue.Sequence(this.notBefore.ToDer(), this.notAfter.ToDer());
		}

		internal override void FromDer(DerValue value)
		{
			this.notBefore.FromDer(value[0]);
			this.notAfter.FromDer(value[1]);
		}

		public ValidityTime a { get { return this.notBefore; } }
		public ValidityTime T { get { return this.notAfter; } }
}
}
