namespace BlobStorage
{
	/// <summary>
	/// AlgorithmIdentifier ::= SEQUENCE { algorithm OBJECT IDENTIFIER, parameters ANY OPTIONAL }
	/// (a NULL by default).
	/// </summary>
	internal sealed class AlgorithmId : Asn1Value
	{
		public ObjectIdentifier algorithm = new ObjectIdentifier();
		public Asn1Value parameters = new Asn1Null();

		public ObjectIdentifier Oid
		{
			get { return this.algorithm; }
		}

		public ObjectIdentifier M
		{
			get { return this.algorithm; }
		}

		public Asn1Value Parameters
		{
			get { return this.parameters; }
			set { this.parameters = value; }
		}

		// the parameters as one DER element
		public Asn1Element ixd
		{
			get
			{
				Asn1Element element = new Asn1Element();
				element.Decode(this.parameters.Encode());
				return element;
			}
		}

		internal override DerValue ToDer()
		{
			DerValue sequence = DerValue.Sequence(this.algorithm.ToDer());
			if (this.parameters != null && this.parameters.IsPresent)
			{
				sequence.Items.Add(this.parameters.ToDer());
			}
			return sequence;
		}

		internal override void FromDer(DerValue value)
		{
			this.algorithm.FromDer(value[0]);
			if (value.Count > 1)
			{
				this.parameters = new Asn1Raw(value[1]);
			}
			else
			{
				this.parameters = new Asn1Null();
				this.parameters.SetPresent(false);
			}
		}

		public ObjectIdentifier g { get { return this.algorithm; } }
		public Asn1Value N { get { return this.parameters; } }
}
}
