// TRIAL ONLY (never in the build): stands in for ProxyConnection.dT (p7a's chain, not in the build) and
// CertificateBuilder.VerifyChainCoreAsync (the cleanroom CertificateBuilder block, not in the build),
// so that ClientHandshake can be compiled and run against openssl s_server.
namespace BlobStorage
{
	internal partial class ProxyConnection : ISslEvents
	{
		public static System.Collections.Generic.List<MailException> Completed = new System.Collections.Generic.List<MailException>();
		internal void dT(MailException error) { Completed.Add(error); }
		public void FireSSLStatus(string message) { }
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) { }
	}

	internal sealed partial class CertificateBuilder
	{
		public static System.Threading.Tasks.Task<uint> VerifyChainCoreAsync(CertificateHandle2 certificate, ObjectList chain, string trustedCerts, string excludedRoots, string purpose, int options, string serverName, string allowedSignatures, string[] errors, string[] messages, int revocationFlags, bool searchMachineStore)
		{
			ObjectList2 list = new ObjectList2();
			foreach (object o in chain) list.Add(o);
			return System.Threading.Tasks.Task.FromResult(CertificateHelper.VerifyCertificateChain(certificate, list, trustedCerts, excludedRoots, purpose, options, serverName, allowedSignatures, errors, messages, revocationFlags, searchMachineStore));
		}
	}
}
