namespace cs220U
{
	/// <summary>
	/// NEW_TOKEN, type 7. It holds a length-prefixed token.
	/// </summary>
	internal sealed class Gox : GoF
	{
		public Gox()
		{
			this.T = 7;
		}

		public override void wz(Got reader)
		{
			int length = (int)reader.N();
			this.W = reader.dC(length);
		}

		public override void AT(Got writer)
		{
			writer.a(7);
			writer.M(this.W);
		}

		public override string ToString()
		{
			return string.Concat(new string[]
			{
				"NEW_TOKEN: (TokenLen: ",
				this.W.Length.ToString(),
				", Token: ",
				GLM.K(this.W),
				")"
			});
		}

		public byte[] W;
	}
}
