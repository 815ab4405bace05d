namespace BlobStorage
{
	/// <summary>
	/// AuthenticatedSafe ::= SEQUENCE OF ContentInfo (PKCS#12).
	/// </summary>
	internal sealed class BagList : Asn1Value
	{
		private readonly ObjectList items = new ObjectList();

		public void Add(SafeBagEntry item)
		{
			this.items.Add(item);
		}

		public int V()
		{
			return this.items.Count;
		}

		public int GetCount()
		{
			return this.V();
		}

		public SafeBagEntry U(int index)
		{
			return (SafeBagEntry)this.items[index];
		}

		public SafeBagEntry GetItem(int index)
		{
			return this.U(index);
		}

		public void P(byte[] data)
		{
			this.FromDer(DerValue.Decode(data));
		}

		public void Decode(byte[] data)
		{
			this.P(data);
		}

		internal override DerValue ToDer()
		{
			DerValue sequence = DerValue.Sequence();
			for (int index = 0; index < this.items.Count; index++)
			{
				sequence.Items.Add(((SafeBagEntry)this.items[index]).ToDer());
			}
			return sequence;
		}

		internal override void FromDer(DerValue value)
		{
			this.items.Clear();
			for (int index = 0; index < value.Count; index++)
			{
				SafeBagEntry item = new SafeBagEntry();
				item.FromDer(value[index]);
				this.items.Add(item);
			}
		}
	}
}
