namespace cs220U
{
	/// <summary>
	/// CRYPTO, type 6. It holds the offset and then length-prefixed data.
	/// </summary>
	internal sealed class Gow : GoF
	{
		public Gow()
		{
			this.T = 6;
		}

		public Gow(long offset, byte[] data)
		{
			this.T = 6;
			this.t = offset;
			this.U = data;
		}

		public override void wz(Got reader)
		{
			this.t = reader.N();
			long length = reader.N();
			this.U = reader.dC((int)length);
		}

		public override void AT(Got writer)
		{
			writer.a(6);
			writer.p(this.t);
			writer.M(this.U);
		}

		public override string ToString()
		{
			return string.Concat(new string[]
			{
				"CRYPTO: (Offset: ",
				this.t.ToString(),
				", Length: ",
				this.U.Length.ToString(),
				")"
			});
		}

		public long t;

		public byte[] U;
	}
}
