namespace cs220U
{
	/// <summary>
	/// PING, type 1. It is only the type byte.
	/// </summary>
	internal sealed class Gou : GoF
	{
		public Gou()
		{
			this.T = 1;
		}

		public override void AT(Got writer)
		{
			writer.a(1);
		}

		public override string ToString()
		{
			return "PING:";
		}
	}
}
