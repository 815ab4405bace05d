namespace cs220U
{
	/// <summary>
	/// STOP_SENDING, type 5. It holds the stream id and then the error code.
	/// </summary>
	internal sealed class GoM : GoF
	{
		public GoM()
		{
			this.T = 5;
		}

		public GoM(long streamId, long errorCode)
		{
			this.T = 5;
			this.h = streamId;
			this.C = errorCode;
		}

		public override void wz(Got reader)
		{
			this.h = reader.N();
			this.C = reader.N();
		}

		public override void AT(Got writer)
		{
			writer.a(5);
			writer.p(this.h);
			writer.p(this.C);
		}

		public override string ToString()
		{
			return string.Concat(new string[]
			{
				"STOP_SENDING: (StreamId: ",
				this.h.ToString(),
				", AppErrorCode: ",
				this.C.ToString(),
				")"
			});
		}

		public long h;

		public long C;
	}
}
