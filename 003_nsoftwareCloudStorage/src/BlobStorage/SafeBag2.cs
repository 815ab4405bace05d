namespace BlobStorage
{
	/// <summary>
	/// SafeBag ::= SEQUENCE { bagId OBJECT IDENTIFIER, bagValue [0] EXPLICIT, bagAttributes SET OF Attribute
	/// OPTIONAL } (PKCS#12); the key-store code names the fields P (value) and ixb (attributes).
	/// </summary>
	internal sealed class SafeBag2 : Asn1Value
	{
		public ObjectIdentifier bagId = new ObjectIdentifier();
		public ExplicitField bagValue = new ExplicitField(0);
		public BagAttributes bagAttributes = new BagAttributes();

		public ObjectIdentifier BagId
		{
			get { return this.bagId; }
		}

		public ExplicitField BagValue
		{
			get { return this.bagValue; }
		}

		public BagAttributes Attributes
		{
			get { return this.bagAttributes; }
		}

		public ExplicitField P
		{
			get { return this.bagValue; }
		}

		public BagAttributes ixb
		{
			get { return this.bagAttributes; }
		}

		internal override DerValue ToDer()
		{
			DerValue sequence = DerValue.Sequence(this.bagId.ToDer(), this.bagValue.ToDer());
			if (this.bagAttributes.fpp.Count > 0)
			{
				DerValue set = new DerValue(0x31);
				for (int index = 0; index < this.bagAttributes.fpp.Count; index++)
				{
					set.Items.Add(((Attribute3)this.bagAttributes.fpp[index]).ToDer());
				}
				sequence.Items.Add(set);
			}
			return sequence;
		}

		internal override void FromDer(DerValue value)
		{
			this.bagId.FromDer(value[0]);
			DerValue inner = value[1][0];
			if (this.bagId.Value.Equals("1.2.840.113549.1.12.10.1.3"))
			{
				AttributeTypeValue certBag = new AttributeTypeValue();
				certBag.FromDer(inner);
				this.bagValue.Inner = certBag;
			}
			else if (this.bagId.Value.Equals("1.2.840.113549.1.12.10.1.2"))
			{
				KeyBag keyBag = new KeyBag();
				keyBag.FromDer(inner);
				this.bagValue.Inner = keyBag;
			}
			else
			{
				this.bagValue.Inner = new Asn1Raw(inner);
			}
			if (value.Count > 2)
			{
				for (int index = 0; index < value[2].Count; index++)
				{
					Attribute3 attribute = new Attribute3();
					attribute.FromDer(value[2][index]);
					this.bagAttributes.Add(attribute);
				}
			}
		}
	}
}
