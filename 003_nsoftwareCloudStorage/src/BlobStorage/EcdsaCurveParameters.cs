namespace BlobStorage
{
	/// <summary>
	/// The domain parameters of an ECDSA curve of EdDsaAlgorithm: EdCurveParameters' values under the names
	/// EdDsaAlgorithm.cs reads.
	/// </summary>
	internal sealed class EcdsaCurveParameters
	{
		public byte[] Order;        // order of the base point
		public byte[] Prime;        // field prime (binary field: reduction polynomial)
		public byte[] A;            // coefficient a
		public byte[] B;            // coefficient b
		public byte[] Gx;           // base point x
		public byte[] Gy;           // base point y
		public int FieldDegree;     // field degree in bits
		public int FieldType;       // field type (24577 prime, 24578 binary)
		public int Cofactor;        // cofactor

		private readonly EdCurveParameters parameters;

		private EcdsaCurveParameters(EdCurveParameters parameters)
		{
			this.parameters = parameters;
			Order = parameters.Order;
			Prime = parameters.Prime;
			A = parameters.CoefficientA;
			B = parameters.CoefficientB;
			Gx = parameters.BaseX;
			Gy = parameters.BaseY;
			FieldDegree = parameters.Degree;
			FieldType = parameters.FieldType;
			Cofactor = parameters.Cofactor;
		}

		// the parameters of a curve id, null where the id is not an ECDSA curve
		internal static EcdsaCurveParameters ForCurve(int curve)
		{
			EdCurveParameters parameters = EdCurveParameters.ForCurve(curve);
			return parameters == null ? null : new EcdsaCurveParameters(parameters);
		}

		// whether the parameters are complete and the field type known
		public bool IsComplete()
		{
			return parameters.IsComplete();
		}

		// field size in bits
		public int FieldBits()
		{
			return FieldDegree;
		}

		// result = the field element of big-endian bytes (reduced by the prime)
		public static void ReadFieldElement(byte[] data, EcdsaNumber prime, ref EcdsaNumber result)
		{
			FieldNumber value = result;
			EdCurveParameters.ToFieldElement(data, prime, ref value);
		}
	}
}
