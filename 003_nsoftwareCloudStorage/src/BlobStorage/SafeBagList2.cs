namespace BlobStorage
{
	/// <summary>
	/// SafeContents ::= SEQUENCE OF SafeBag (PKCS#12).
	/// </summary>
	internal sealed class SafeBagList2 : Asn1Value
	{
		private readonly ObjectList items = new ObjectList();

		public void Add(SafeBag2 item)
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

		public SafeBag2 U(int index)
		{
			return (SafeBag2)this.items[index];
		}

		public SafeBag2 GetItem(int index)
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
				sequence.Items.Add(((SafeBag2)this.items[index]).ToDer());
			}
			return sequence;
		}

		internal override void FromDer(DerValue value)
		{
			this.items.Clear();
			for (int index = 0; index < value.Count; index++)
			{
				SafeBag2 item = new SafeBag2();
				item.FromDer(value[index]);
				this.items.Add(item);
			}
		}
	}
}
