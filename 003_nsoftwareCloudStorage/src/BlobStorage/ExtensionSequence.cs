using System.Collections.Generic;

namespace BlobStorage
{
	/// <summary>
	/// The value of a certificate request's extensionRequest attribute (CertStoreManager's CSR): the SEQUENCE of
	/// the requested extensions, each given as its DER encoding.
	/// </summary>
	internal sealed class ExtensionSequence : Asn1Value
	{
		private ObjectList items = new ObjectList();

		public void SetItems(ObjectList items)
		{
			this.items = items;
		}

		internal override DerValue ToDer()
		{
			List<DerValue> values = new List<DerValue>();
			for (int i = 0; i < this.items.Count; i++)
			{
				values.Add(Asn1Value.Of(this.items[i]));
			}
			return DerValue.Sequence(values.ToArray());
		}
	}
}
