namespace BlobStorage
{
	/// <summary>
	/// A point of an elliptic curve (the public key of an elliptic-curve key): its affine coordinates.
	/// </summary>
	internal sealed class EcPoint
	{
		private readonly BigNumber x;
		private readonly BigNumber y;

		public EcPoint(BigNumber x, BigNumber y)
		{
			this.x = x;
			this.y = y;
		}

		public BigNumber GetX()
		{
			return this.x;
		}

		public BigNumber GetY()
		{
			return this.y;
		}
	}
}
