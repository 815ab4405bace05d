/*
 * Adapts a ChannelBase to an optional IBlockWriter: named settings are read or written through
 * HandleRequest, and received data, errors and completion are forwarded to the writer. Data and
 * completion are passed on only while pos is null, whereas errors are forwarded whenever a writer
 * exists.
 */
namespace BlobStorage
{ 
	internal class ChannelTransport : ChannelBase
	{
//---------------------------------------------------------------------------
		private IBlockWriter blockWriter = null;
//---------------------------------------------------------------------------
		internal ChannelTransport(object a,object rq) : base(rq)
		{
			if (a is IBlockWriter)
			{
				blockWriter = (IBlockWriter)a;
			}
		}
//---------------------------------------------------------------------------
		protected override string GetDefaultValue()
		{
			return "";
		}
//---------------------------------------------------------------------------
		protected override void OnStart()
		{
			base.OnStart();
			// FlowControl.n runs only when qxa or qxb is non-zero; OnStart passes qxj second after
			// the base start, and OnStop passes it first before the base stop, so the two calls
			// mirror each other.
			if ((qxa != 0) || (qxb != 0))
				FlowControl.n(null,qxj,ref qxc,qxa,ref qxd,qxb);
		}
//---------------------------------------------------------------------------
		protected override void OnStop()
		{
			if ((qxa != 0) || (qxb != 0))
				FlowControl.n(qxj,null,ref qxc,qxa,ref qxd,qxb);
			base.OnStop();
		}
//---------------------------------------------------------------------------
		protected internal override string HandleRequest(ConfigEntry pg)
		{
			if (pg.NameEquals("UseConnection"))
			{
				// A non-flag request sets the value from AsBool and returns an empty string; a
				// flag request returns the current value as text.
				if (!pg.IsFlag())
				{
					L(pg.AsBool());
					return "";
				}
				return av().ToString()??"";
			}
			else if (pg.NameEquals("AcceptData"))
			{
				if (!pg.IsFlag())
				{
					Pc(pg.AsBool());
					return "";
				}
				return aC().ToString()??"";
			}
			else if ((pg.NameEquals("DataToSend")) && (!pg.IsFlag()))
			{
				byte[] ah = ByteSlicer.Tr(pg.GetValue());
				P(ah);
				return "";
			}
			return base.HandleRequest(pg);
		}
		public override void ReceiveData(byte[] a, string rz, int c)
		{
			if ((blockWriter != null) && (pos == null)) blockWriter.N(a, rz, c);
		}
		
		public override void FireError(int i, string rn)
		{
			if (blockWriter != null) blockWriter.n(i, rn);
		}
		public override void OnCompleted()
		{
			if ((blockWriter != null) && (pos == null)) blockWriter.v();
		}
	}
#pragma warning restore 1591
}
