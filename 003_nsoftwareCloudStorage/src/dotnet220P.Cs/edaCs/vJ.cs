namespace BlobStorage
{
	/// <summary>
	/// The domain parameters of an ECDSA curve of EdDsaAlgorithm: EdCurveParameters' values under the names
	/// Zi.cs reads.
	/// </summary>
	internal sealed class vJ
	{
		public byte[] q;     // order of the base point
		public byte[] T;     // field prime (binary field: reduction polynomial)
		public byte[] p;     // coefficient a
		public byte[] n;     // coefficient b
		public byte[] w;     // base point x
		public byte[] L;     // base point y
		public int flz;      // field degree in bits
		public int fma;      // field type (24577 prime, 24578 binary)
		public int flu;      // cofactor

		private readonly EdCurveParameters parameters;

		private vJ(EdCurveParameters parameters)
		{
			this.parameters = parameters;
			q = parameters.plq;
			T = parameters.plp;
			p = parameters.E;
			n = parameters.I;
			w = parameters.p;
			L = parameters.V;
			flz = parameters.v;
			fma = parameters.h;
			flu = parameters.t;
		}

		// the parameters of a curve id, null where the id is not an ECDSA curve
		internal static vJ ForCurve(int curve)
		{
			EdCurveParameters parameters = EdCurveParameters.ForCurve(curve);
			return parameters == null ? null : new vJ(parameters);
		}

		// whether the parameters are complete and the field type known
		public bool f()
		{
			return parameters.o();
		}

		// field size in bits
		public int H()
		{
			return flz;
		}

		// result = the field element of big-endian bytes (reduced by the prime)
		public static void a(byte[] data, EcdsaNumber prime, ref EcdsaNumber result)
		{
			FieldNumber value = result;
			EdCurveParameters.B(data, prime, ref value);
		}
	}
}
