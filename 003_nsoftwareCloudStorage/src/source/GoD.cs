namespace cs220U
{
	/// <summary>
	/// RESET_STREAM, type 4. Stream id, error code and final size are read and written as
	/// variable-length integers in this order.
	/// </summary>
	internal sealed class God : GoF
	{
		public God()
		{
			this.T = 4;
		}

		public God(long streamId, long errorCode, long finalSize)
		{
			this.T = 4;
			this.U = streamId;
			this.N = errorCode;
			this.P = finalSize;
		}

		public override void wz(Got reader)
		{
			this.U = reader.N();
			this.N = reader.N();
			this.P = reader.N();
		}

		public override void AT(Got writer)
		{
			writer.a(4);
			writer.p(this.U);
			writer.p(this.N);
			writer.p(this.P);
		}

		public override string ToString()
		{
			return string.Concat(new string[]
			{
				"RESET_STREAM: (StreamId: ",
				this.U.ToString(),
				", AppErrorCode: ",
				this.N.ToString(),
				", FinalSize: ",
				this.P.ToString(),
				")"
			});
		}

		public long U;

		public long N;

		public long P;
	}
}
