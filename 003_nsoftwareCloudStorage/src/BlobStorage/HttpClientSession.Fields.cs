// WIP (p7c-wip, not in main): the state fields of HttpClientSession that none of its 7 pieces declares; types read from their uses.
using System;
using System.Text;

namespace BlobStorage
{
	internal partial class HttpClientSession : TransferClient
	{
		internal string fut = "", fve = "1.1", Ks = "", fvd = "", fvm = "", fvn = "", fvg = "1.1", ful = "http", fum = "", fun = "/", fuv = "", fuu = "", z = "";
		internal string fuw = "", fux = "", fuy = "", fvf = "", fuz = "", fva = "", fvb = "", Kl = "", fvc = "", fuk = "", Ka = "GET", Kt = "", Ke = "", Kh = "", fvo = "";
		internal string user = "", password = "", RequestContentType = "";
		internal byte[] fvz = new byte[0], fwb;
		internal bool q, fug = true, Tp, TT, fvh, fvi, fvp, fuh, closed, fwo, Tn, Tb, u, x, fwr;
		internal int b, O, g, fus, fuc, fvw = 80, bcp, fvl, fwp, fwq, headerLimit = -1, entryLimit = -1;
		internal long fud, fue, fuf, fwa;
		internal ObjectList Headers = new ObjectList(), entries = new ObjectList();
		internal Encoding textEncoder = Encoding.UTF8;
		internal ProxyCredential fwh;
	}
}
