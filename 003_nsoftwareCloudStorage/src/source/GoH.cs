using System;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace cs220U
{
	internal sealed partial class Goh : Gqp, GRq, Gxj
	{
		/// <summary>
		/// This holds packet protection keys for three levels and drives the TLS engine qcp for the
		/// session qcz.
		/// </summary>
		public Goh(Gsd session)
		{
			this.qcz = session;
		}

		public Goi M()
		{
			return this.qcs;
		}

		public Goi K()
		{
			return this.qcs;
		}

		public Goi Y()
		{
			return this.w;
		}

		public Goi b()
		{
			return this.L;
		}

		public Goi D()
		{
			return this.qct;
		}

		public Goi I()
		{
			return this.qcu;
		}

		public Goi t()
		{
			return this.qcv;
		}

		public Goi f()
		{
			return this.qcw;
		}

		public void M(string name)
		{
			this.n = name;
		}

		public int E()
		{
			return this.qdb;
		}

		public bool p()
		{
			return this.qda;
		}

		public long N()
		{
			return this.qde;
		}

		public Goi S()
		{
			return this.qdd;
		}

		public long o()
		{
			return this.qdc;
		}

		public System.Collections.Hashtable Z()
		{
			return this.qcp.wB();
		}

		public GsM wM()
		{
			byte[] ticket = this.qcp.As();
			if (ticket == null)
			{
				return null;
			}
			GsM result = new GsM();
			result.M(ticket);
			return result;
		}

		/// <summary>
		/// Epoch 0 uses the keys built in K, epoch 1 those from wb, and epoch 2 those from wD. As()
		/// swaps which of each pair sends and which receives. Any other epoch leaves keys null, so
		/// the assignment throws.
		/// </summary>
		public void b(int epoch, bool forSending, long packetNumber)
		{
			Goi keys = null;
			switch (epoch)
			{
			case 0:
				if (forSending)
				{
					keys = ((!this.qcz.As()) ? this.b() : this.Y());
				}
				else
				{
					keys = ((!this.qcz.As()) ? this.Y() : this.b());
				}
				break;
			case 1:
				if (forSending)
				{
					keys = ((!this.qcz.As()) ? this.I() : this.D());
				}
				else
				{
					keys = ((!this.qcz.As()) ? this.D() : this.I());
				}
				break;
			case 2:
				if (forSending)
				{
					keys = ((!this.qcz.As()) ? this.f() : this.t());
				}
				else
				{
					keys = ((!this.qcz.As()) ? this.t() : this.f());
				}
				break;
			}
			keys.qdk = packetNumber;
		}

		public bool wK()
		{
			return this.qcp.Aw() != null && this.qcp.AM() != null;
		}

		public bool wY()
		{
			return this.qcp.AK() != null && this.qcp.AB() != null;
		}

		public void K(byte[] connectionId)
		{
			// Nothing is re-derived when the connection id is unchanged.
			if (GFd.OT(connectionId, this.qcy))
			{
				return;
			}
			try
			{
				// Initial secrets come from the connection id and qcx. Keys for the later levels
				// belong to the previous id and are dropped. qcy changes only after both key sets
				// exist, so a failed derivation is tried again on the next call with the same id.
				byte[] initialSecret = Gxo.l(3, this.qcx, connectionId);
				byte[] clientSecret = Goi.K(3, initialSecret, "client in", 32);
				byte[] serverSecret = Goi.K(3, initialSecret, "server in", 32);
				this.w = Goi.H(clientSecret, null);
				this.L = Goi.H(serverSecret, null);
				this.qcy = connectionId;
				this.qct = null;
				this.qcu = null;
				this.qcv = null;
				this.qcw = null;
			}
			catch (Exception)
			{
			}
		}

		public void wb()
		{
			// These are built once. Later calls keep the existing keys.
			if (this.qct == null)
			{
				this.qct = Goi.H(this.qcp.Aw(), this.qcp.AA());
				this.qcu = Goi.H(this.qcp.AM(), this.qcp.AA());
			}
		}

		/// <summary>
		/// These are built once, like the keys in wb.
		/// </summary>
		public void wD()
		{
			if (this.qcv == null)
			{
				this.qcv = Goi.H(this.qcp.AK(), this.qcp.AA());
				this.qcw = Goi.H(this.qcp.AB(), this.qcp.AA());
			}
		}

		public void Y(byte[] data)
		{
			try
			{
				this.qcp.sW(data);
			}
			catch (Exception ex)
			{
				throw new GFF(ex);
			}
		}

		/// <summary>
		/// While qcr is 1, handshake output is collected through cg into qcq and returned.
		/// Afterwards qcr is 2, so further output goes to the session. This returns null on any
		/// failure.
		/// </summary>
		public byte[] b(GsM session)
		{
			try
			{
				this.qcr = 1;
				this.qcp = new GqB(this.qcn, 0);
				this.qcp.ez(this.qcz.ND());
				this.qcp.wP(this);
				this.qcp.PW(true);
				this.qcp.wB(12288);
				this.qcp.eF("TLS_AES_128_GCM_SHA256;TLS_AES_256_GCM_SHA384;TLS_CHACHA20_POLY1305_SHA256");
				this.qcp.u("ecdhe_x25519,ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1");
				this.qcp.o(this.n);
				this.qcp.Pb(session.M());
				this.qcp.eh(this);
				byte[] result = this.qcq.S();
				this.qcq.C();
				this.qcr = 2;
				return result;
			}
			catch (Exception)
			{
			}
			return null;
		}

		public byte[] b(byte[] originalConnectionId, byte[] packet)
		{
			try
			{
				// The buffer is the length-prefixed original id followed by the packet. It is
				// authenticated as associated data over an empty plaintext using the fixed key k
				// and nonce m. The result is an empty array on failure.
				GFw writer = new GFw();
				writer.a(originalConnectionId.Length);
				writer.p(originalConnectionId);
				writer.p(packet);
				Gxo cipher = Goi.C();
				if (cipher.b() is GNw)
				{
					((GNw)cipher.b()).M(false);
				}
				cipher.N(this.k, GFe.X);
				cipher.N(this.m, writer.u(), null);
				return cipher.Q(GFe.X);
			}
			catch (Exception)
			{
			}
			return GFe.X;
		}

		/// <summary>
		/// This is a key update. The previous receive keys stay in qdd so packets of the old phase
		/// still open until wt clears them.
		/// </summary>
		public void wI()
		{
			this.qcv = Goi.E(this.qcv);
			this.qdd = this.qcw;
			this.qcw = Goi.E(this.qcw);
		}

		/// <summary>
		/// Only one update may run at a time. The deadline qdc is now plus smoothed RTT plus 4 ×
		/// variance; with no samples that is 333 + 664 = 997.
		/// </summary>
		public void p(long packetNumber, int keyPhase)
		{
			if (this.qda)
			{
				throw new GFF("startKeyUpdating: IsKeyUpdating is true");
			}
			this.qda = true;
			this.qdc = aps.C() + this.qcz.sX().wz(0L);
			this.qde = packetNumber;
			this.qdb = keyPhase;
			this.qcz.C(string.Concat(new string[]
			{
				"KeyUpdate Start: PktNum(",
				packetNumber.ToString(),
				"), KeyPhase(",
				keyPhase.ToString(),
				")"
			}));
		}

		public void wt()
		{
			if (!this.qda)
			{
				throw new GFF("endKeyUpdating: IsKeyUpdating is false");
			}
			this.qda = false;
			this.qdc = 0L;
			this.qde = -1L;
			this.qdd = null;
			this.qcz.C("KeyUpdate End");
		}

		/// <summary>
		/// Every field returns to its initial value, including the static defaults for qcx, k and
		/// m.
		/// </summary>
		public void wf()
		{
			this.A = GFe.X;
			this.qco = GFe.X;
			this.T = null;
			this.qcp = null;
			this.qcq.C();
			this.C.C();
			this.qcr = 0;
			this.qcs = null;
			this.w = null;
			this.L = null;
			this.qct = null;
			this.qcu = null;
			this.qcv = null;
			this.qcw = null;
			this.qcx = Goh.e;
			this.k = Goh.qcm;
			this.m = Goh.v;
			this.qcy = GFe.X;
			this.qda = false;
			this.qdb = 0;
			this.qdc = 0L;
			this.qdd = null;
			this.qde = -1L;
			this.J = null;
		}

		public int cq(byte[] buffer, int offset, int length)
		{
			return 0;
		}

		/// <summary>
		/// Output is buffered in qcq except while qcr is 2, when it is handed straight to the
		/// session.
		/// </summary>
		public void cg(byte[] data, int offset, int length, int recordType, int flags)
		{
			if (this.qcr == 2)
			{
				this.qcz.f(data);
				return;
			}
			this.qcq.u(data);
		}

		public void Pd(byte[] data)
		{
		}

		public void PU(GFF error)
		{
		}

		public void eX()
		{
			this.qcz.sJ();
		}

		public void Ph(bool value)
		{
		}

		public void ei()
		{
		}

		public void FireSSLStatus(string message)
		{
			this.qcz.wU(message);
		}

		/// <summary>
		/// accept[0] is forced true when qdf is set. Otherwise, when qdg has bytes, the certificate
		/// is accepted if qdg matches GxL.h or equals the certificate. The session callback runs
		/// last and can still change accept.
		/// </summary>
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
		{
			Gud certificate = new Gud(certEncoded);
			if (this.qdf)
			{
				accept[0] = true;
			}
			else if (this.qdg != null)
			{
				byte[] trusted = this.qdg.CC();
				if (!accept[0] && trusted.Length != 0)
				{
					if (GFh.NN(trusted, GxL.h))
					{
						accept[0] = true;
					}
					else
					{
						accept[0] = GFh.NU(trusted, certificate.CC());
					}
				}
			}
			this.J = certificate;
			this.qcz.cP(certEncoded, certSubject, certIssuer, status, accept);
		}

		public void s(string name, byte[] data, string first, string second, string third, bool[] result)
		{
			this.qcz.N(name, data, first, second, third, result);
		}

		public void Og(string name, string value)
		{
			this.qcz.G(name, value);
		}

		public void X(string name, string first, string second, int[] numbers, string[] firstValues, string[] secondValues, string[] thirdValues)
		{
			this.qcz.J(name, first, second, numbers, firstValues, secondValues, thirdValues);
		}

		public static byte[] U = new byte[16];

		public static byte[] qck = new byte[12];

		public static byte[] P = new byte[16];

		public static byte[] h = new byte[12];

		public static byte[] l = new byte[20];

		private static byte[] qcl = new byte[20];

		public static byte[] qcm = new byte[16];

		public static byte[] v = new byte[12];

		public static byte[] e = new byte[20];

		private bool qcn = true;

		private byte[] A = GFe.X;

		private byte[] qco = GFe.X;

		private string n = "";

		private GsM T = null;

		private GqB qcp = null;

		private GFd qcq = new GFd();

		private GFd C = new GFd();

		private int qcr = 0;

		private Goi qcs = null;

		private Goi w = null;

		private Goi L = null;

		private Goi qct = null;

		private Goi qcu = null;

		private Goi qcv = null;

		private Goi qcw = null;

		private byte[] qcx = Goh.e;

		private byte[] k = Goh.qcm;

		private byte[] m = Goh.v;

		private byte[] qcy = GFe.X;

		private bool qda = false;

		private int qdb = 0;

		private long qdc = 0L;

		private Goi qdd = null;

		private long qde = -1L;

		private bool qdf = false;

		private Gud qdg = null;

		private Gud J = null;

		private Gud qdh = null;
	}
}
