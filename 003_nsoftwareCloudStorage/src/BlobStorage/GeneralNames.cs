using System;

namespace BlobStorage
{
	/// <summary>
	/// GeneralNames (RFC 5280): the subject alternative names of a certificate request, as DER.
	/// </summary>
	internal sealed class GeneralNames
	{
		private readonly ObjectList2 names = new ObjectList2();

		public GeneralNames()
		{
		}

		public void Add(UriEntry name)
		{
			this.names.Add(name);
		}

		public byte[] Encode()
		{
			Asn1Detector writer = new Asn1Detector();
			writer.BeginSequence();
			foreach (UriEntry name in this.names)
			{
				writer.AddEncoded(name.Encode());
			}
			writer.EndSequence();
			return writer.GetEncoded();
		}
	}
}
