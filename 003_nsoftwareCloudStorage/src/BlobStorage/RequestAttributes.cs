namespace BlobStorage
{
	/// <summary>
	/// The attributes [0] IMPLICIT SET OF Attribute of a certification request: Attribute3 items, or
	/// the extensions (CustomExtension items) of an extensionRequest attribute.
	/// </summary>
	internal sealed class RequestAttributes : Asn1Value
	{
		public ObjectList Values = new ObjectList();

		public RequestAttributes()
		{
			this.IsPresent = false;
		}

		internal override DerValue ToDer()
		{
			DerValue set = new DerValue(0xA0);
			ExtensionList extensions = new ExtensionList();
			int extensionCount = 0;
			for (int index = 0; index < this.Values.Count; index++)
			{
				object item = this.Values[index];
				if (item is CustomExtension)
				{
					CustomExtension extension = (CustomExtension)item;
					Extension entry = new Extension();
					entry.ExtnId.Value = extension.GetOid();
					entry.ExtnValue.Data = extension.GetValue();
					entry.Critical.Value = extension.IsCritical();
					extensions.Add(entry);
					extensionCount++;
				}
				else
				{
					set.Items.Add(Of(item));
				}
			}
			if (extensionCount > 0)
			{
				set.Items.Add(DerValue.Sequence(DerValue.Oid("1.2.840.113549.1.9.14"), new DerValue(0x31, DerValue.Decode(extensions.Encode()))));
			}
			return set;
		}

		internal override void FromDer(DerValue value)
		{
			this.IsPresent = true;
			this.Values.Clear();
			for (int index = 0; index < value.Count; index++)
			{
				Attribute3 attribute = new Attribute3();
				attribute.FromDer(value[index]);
				this.Values.Add(attribute);
			}
		}

		public bool p
		{
			get { return this.IsPresent; }
			set { this.IsPresent = value; }
		}

		// the values as the certificate helper's code gives them
		public ObjectList2 n
		{
			get { ObjectList2 list = new ObjectList2(); foreach (object value in this.Values) list.Add(value); return list; }
			set { this.Values = new ObjectList(); foreach (object item in value) this.Values.Add(item); }
		}
}
}
