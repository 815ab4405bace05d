/*
 * Sends and receives length-framed messages over a single connection on behalf of an
 * IConnectionHost. SendData joins four extra bytes to the payload and sends it, but first
 * reconnects when the current values differ from host.aO() or host.ax(). Incoming bytes arrive
 * through HandleDataReceived and are buffered per source in pendingBuffers until whole frames can
 * be handed to host.gO. SetActive clears those buffers on each call, and errors reach the optional
 * progress sink.
 */
namespace BlobStorage
{ 
	internal sealed class DataChannel : ISslCertificateSettings
	{
//---------------------------------------------------------------------------
		private IConnectionHost host = null;
//---------------------------------------------------------------------------
		private IProgressSink progressSink = null;
//---------------------------------------------------------------------------
		private System.Collections.Hashtable pendingBuffers = new System.Collections.Hashtable();
//---------------------------------------------------------------------------
		private bool active = false;
//---------------------------------------------------------------------------
		public DataChannel(object d,object ow, IConnectionHost df) : base(null,ow)
		{
			
			host = df;
			// d is kept only when it implements IProgressSink; otherwise progressSink stays null
			// and RaiseError does nothing.
			if (d is IProgressSink)
			{
				progressSink = (IProgressSink)d;
			}
		}
//---------------------------------------------------------------------------
		public bool IsActive()
		{
			return active;
		}
//---------------------------------------------------------------------------
		public void SetActive(bool e)
		{
			// Activating twice throws error 104, while deactivating an inactive channel is
			// allowed; either way any partly received frames are discarded, and turning off also
			// drops the connection.
			if ((IsActive()) & (e))
				throw new MailProtocolException(104,"Control is already Active.");
			active = e;
			pendingBuffers = new System.Collections.Hashtable();
			if (!e) ToggleConnection(false);
		}
//---------------------------------------------------------------------------
		public void SendData(byte[] dl,int m)
		{
			// Null or empty payloads are ignored, so no zero-length frame is ever sent.
			if ((dl == null) || (m == 0)) return;
			byte[] zc = ByteSlicer.pL(m);
			dl = ByteSlicer.bt(zc,dl);
			// The count grows by four to cover the bytes joined in front, matching the four header
			// bytes BufferIncoming reads before each payload.
			m += 4;
			string md = host.aO();
			int hb = host.ax();
			Kh(0);
			// When Ki() is true the connection is reused unless HN() or Hg() differ from the
			// host's aO() and ax() values, in which case it is dropped, given the new values and
			// reopened; when false, Kl and Ku are first set from the host.
			if (Ki())
			{
				if ((!HN().Equals(md)) || (!(Hg() == hb)))
				{
					ToggleConnection(false);
					HW(md);
					HO(hb);
					ToggleConnection(true);
				}
			}
			else
			{
				Kl(host.am());
				Ku(host.aQ());
				HW(md);
				HO(hb);
				ToggleConnection(true);
			}
			H(dl,0,m);
		}
//---------------------------------------------------------------------------
		private void ToggleConnection(bool qo)
		{
			// Kv holds 60 only for the KY call and is then restored from the host's
			// ITimeoutSettings value J().
			Kv(60);
			KY(qo);
			Kv(((ITimeoutSettings)host).J());
		}
//---------------------------------------------------------------------------
		private void BufferIncoming(byte[] uu, string e5, int bb)
		{
			// Buffers are keyed by the two values joined with a colon, so bytes from different
			// sources never mix.
			string no = e5+":"+bb.ToString();
			ByteBuffer d1 = null;
			if (!pendingBuffers.ContainsKey(no))
			{
				d1 = new ByteBuffer();
				PlatformUtil.SetDictionaryValue(pendingBuffers,no,d1);
			}
			else d1 = (ByteBuffer)PlatformUtil.GetDictionaryValue(pendingBuffers,no);
			d1.AppendBytes(uu);
			// Frames are taken off while a whole one is present: with 10 bytes buffered and a
			// header value of 4, one 4-byte message goes to host.gO and 2 bytes stay for the next
			// call.
			while (d1.GetLength() >= 4)
			{
				byte[] all = d1.ToArray();
				int dn = ByteSlicer.x(all,0,4);
				if (d1.GetLength() < dn + 4) break;
				byte[] msg = new byte[dn];
				System.Array.Copy(all,4,msg,0,dn);
				host.gO(msg, e5, bb);
				d1.RemoveRange(0,dn + 4);
			}
		}
//---------------------------------------------------------------------------
		public override void HandleNotification(int m, string d1)
		{
		}
//---------------------------------------------------------------------------
		public override void HandleDataReceived(byte[] do1, bool e4)
		{
			// Received bytes are buffered under the current HN() and Hg() values.
			BufferIncoming(do1, HN(), Hg());
		}
//---------------------------------------------------------------------------
		public override void HandleStatusChange(int eu, string dx)
		{
		}
//---------------------------------------------------------------------------
		public override void FireError(int ze, string e0)
		{
			RaiseError(ze, e0);
		}
//---------------------------------------------------------------------------
		public override void HandleClose()
		{
		}
		
		public override void FireSSLStatus(string vb)
		{
		}
		
		public override void FireSSLServerAuthentication(byte[] qw, string un, string e6, string rg, bool[] e2)
		{
		}
//---------------------------------------------------------------------------
		public void RaiseError(int ze,string e0)
		{
			if (progressSink != null) progressSink.N(ze,e0);
		}
//---------------------------------------------------------------------------
	}

#pragma warning restore 1591
}
