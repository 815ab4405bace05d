namespace BlobStorage
{
	/// <summary>
	/// EncryptedData ::= SEQUENCE { version INTEGER, encryptedContentInfo } (PKCS#7); the key-store code
	/// names the content info t.
	/// </summary>
	internal sealed class EncryptedDataHolder : Asn1Value
	{
		public IntegerField Version = new IntegerField();
		public EncryptedContentData EncryptedContentInfo = new EncryptedContentData();

		public EncryptedContentData t
		{
			get { return this.EncryptedContentInfo; }
		}

		internal override DerValue ToDer()
		{
			return DerValue.Sequence(this.Version.ToDer(), this.EncryptedContentInfo.ToDer());
		}

		internal override void FromDer(DerValue value)
		{
			this.Version.FromDer(value[0]);
			this.EncryptedContentInfo.FromDer(value[1]);
		}
	}
}
