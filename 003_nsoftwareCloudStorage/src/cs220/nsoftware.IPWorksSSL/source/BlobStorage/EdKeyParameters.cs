namespace BlobStorage
{
	/// <summary>
	/// Public key parameters of an elliptic-curve certificate: the curve and the encoded point.
	/// </summary>
	internal sealed class EdKeyParameters
	{
		public int pkw = 0;     // TLS group id of the curve
		internal byte[] Point = ProviderBase.EmptyBytes;

		internal int Group
		{
			get { return this.pkw; }
		}
	}
}
