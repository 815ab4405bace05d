/*
 * Holds ElGamal key components as byte arrays, all initially null.
 */
namespace BlobStorage
{

	internal sealed class ElGamalKeyParameters
	{
		public byte[] Prime = null;
		public byte[] Generator = null;
		public byte[] PublicValue = null;
		public byte[] PrivateValue = null;
	}

}
