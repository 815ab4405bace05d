namespace cs220U
{
	/// <summary>
	/// PADDING, type 0. Reading absorbs the run of zero bytes after the type byte, and U counts
	/// them. Writing emits U zeros with no separate type byte, since a zero byte is itself a type.
	/// </summary>
	internal sealed class GoC : GoF
	{
		public GoC()
		{
			this.U = 1;
			this.T = 0;
		}

		public GoC(int length)
		{
			this.U = length;
			this.T = 0;
		}

		public override bool AX()
		{
			return false;
		}

		public override void wz(Got reader)
		{
			int start = reader.K();
			int position = start;
			while (position < reader.M() && reader.M(position) == 0)
			{
				position++;
			}
			reader.C(position);
			this.U = position - start;
		}

		public override void AT(Got writer)
		{
			byte[] padding = new byte[this.U];
			for (int i = 0; i < padding.Length; i++)
			{
				padding[i] = 0;
			}
			writer.p(padding);
		}

		public override string ToString()
		{
			return "PADDING: (" + this.U.ToString() + ")";
		}

		public int U;
	}
}
