namespace BlobStorage
{
	/// <summary>
	/// Name ::= SEQUENCE OF RelativeDistinguishedName
	/// </summary>
	internal sealed class DistinguishedName : Asn1Value
	{
		private readonly ObjectList items = new ObjectList();

		public ObjectList Items
		{
			get { return this.items; }
		}

		public void Add(RelativeDistinguishedName rdn)
		{
			this.items.Add(rdn);
		}

		public void Decode(byte[] data)
		{
			this.FromDer(DerValue.Decode(data));
		}

		internal override DerValue ToDer()
		{
			DerValue sequence = DerValue.Sequence();
			for (int index = 0; index < this.items.Count; index++)
			{
				sequence.Items.Add(((RelativeDistinguishedName)this.items[index]).ToDer());
			}
			return sequence;
		}

		internal override void FromDer(DerValue value)
		{
			this.items.Clear();
			for (int index = 0; index < value.Count; index++)
			{
				RelativeDistinguishedName rdn = new RelativeDistinguishedName();
				rdn.FromDer(value[index]);
				this.items.Add(rdn);
			}
		}

		// ---- OCSP client: a responder's name, formatted by CertificateHelper.FormatName
		public DistinguishedName Name { get { return this; } }
	}
}
