namespace BlobStorage
{
	/// <summary>
	/// EncryptedContentInfo ::= SEQUENCE { contentType, contentEncryptionAlgorithm, encryptedContent
	/// [0] IMPLICIT OCTET STRING }; the key-store code names the fields N (algorithm) and v (content).
	/// </summary>
	internal sealed class EncryptedContentData : Asn1Value
	{
		public ObjectIdentifier ContentType = new ObjectIdentifier();
		public AlgorithmId Algorithm = new AlgorithmId();
		public OctetString EncryptedContent = new OctetString();

		public AlgorithmId N
		{
			get { return this.Algorithm; }
		}

		public OctetString v
		{
			get { return this.EncryptedContent; }
		}

		internal override DerValue ToDer()
		{
			return DerValue.Sequence(this.ContentType.ToDer(), this.Algorithm.ToDer(), new DerValue(0x80, this.EncryptedContent.Content));
		}

		internal override void FromDer(DerValue value)
		{
			this.ContentType.FromDer(value[0]);
			this.Algorithm.FromDer(value[1]);
			if (value.Count > 2)
			{
				System.IO.MemoryStream content = new System.IO.MemoryStream();
				if (value[2].IsConstructed)
				{
					foreach (DerValue piece in value[2].Items)
					{
						content.Write(piece.Content, 0, piece.Content.Length);
					}
				}
				else
				{
					content.Write(value[2].Content, 0, value[2].Content.Length);
				}
				this.EncryptedContent.Content = content.ToArray();
			}
		}
	}
}
