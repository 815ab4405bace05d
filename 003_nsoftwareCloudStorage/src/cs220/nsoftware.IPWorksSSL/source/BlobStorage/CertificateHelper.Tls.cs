using System;
using System.Security.Cryptography.X509Certificates;

namespace BlobStorage
{
	/// <summary>
	/// The pieces of CertificateHelper the managed TLS connection calls: a certificate's EC key and the
	/// check of a peer's chain against the trusted certificates given (PEM) or the machine store, and
	/// of its name against the host.
	/// VerifyCertificateChain stands here for the one in src/CertificateHelper.cs, which needs the PKI
	/// types (CertificateCollection, SigningKey, X509CertificateData...) not yet built: drop this method
	/// when that file comes into the build.
	/// </summary>
	internal sealed partial class CertificateHelper
	{
		private const uint StatusExpired = 0x800B0101;
		private const uint StatusUntrustedRoot = 0x800B0109;
		private const uint StatusNameMismatch = 0x800B010F;

		// EC public key parameters of a certificate
		public static object S(CertificateHandle certificate)
		{
			return certificate.GetEcPublicKey();
		}

		public static object V(CertificateHandle certificate)
		{
			return certificate.GetEcPublicKey();
		}

		public static uint VerifyCertificateChain(CertificateHandle certificate, ObjectList2 chain, string trustedCerts, string excludedRoots, string validationOptions, int checkFlags, string hostName, string allowedAlgorithms, String[] errorText, String[] statusText, int revocationFlags, bool useMachineStore)
		{
			statusText[0] = "OK";
			X509Certificate2 leaf = certificate.Certificate;
			if ((checkFlags & 1) == 0 && (DateTime.Now < leaf.NotBefore || DateTime.Now > leaf.NotAfter))
			{
				statusText[0] = "A required certificate is not within its validity period.";
				return StatusExpired;
			}
			X509Certificate2Collection trusted = new X509Certificate2Collection();
			if (!ByteSlicer.pH(trustedCerts))
			{
				foreach (byte[] der in CertificateHandle.PemBlocks(trustedCerts))
				{
					trusted.Add(new X509Certificate2(der));
				}
			}
			if ((checkFlags & 4) == 0 && !IsTrusted(leaf, chain, trusted, useMachineStore))
			{
				statusText[0] = "A certification chain processed correctly but terminated in a root certificate not trusted by the trust provider.";
				return StatusUntrustedRoot;
			}
			if (!ByteSlicer.pH(hostName) && !MatchesHost(leaf, hostName))
			{
				statusText[0] = "The certificate's CN name does not match the passed value.";
				return StatusNameMismatch;
			}
			return HostNameMatcher.qgc;
		}

		private static bool IsTrusted(X509Certificate2 leaf, ObjectList2 pemChain, X509Certificate2Collection trusted, bool useMachineStore)
		{
			X509Chain builder = new X509Chain(useMachineStore);
			builder.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
			builder.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
			for (int i = 1; i < pemChain.Count; i++)
			{
				foreach (byte[] der in CertificateHandle.PemBlocks((string)pemChain[i]))
				{
					builder.ChainPolicy.ExtraStore.Add(new X509Certificate2(der));
				}
			}
			builder.ChainPolicy.ExtraStore.AddRange(trusted);
			bool built = builder.Build(leaf);
			foreach (X509ChainElement element in builder.ChainElements)
			{
				foreach (X509ChainStatus status in element.ChainElementStatus)
				{
					if (status.Status != X509ChainStatusFlags.NoError && status.Status != X509ChainStatusFlags.UntrustedRoot && status.Status != X509ChainStatusFlags.PartialChain && status.Status != X509ChainStatusFlags.RevocationStatusUnknown && status.Status != X509ChainStatusFlags.OfflineRevocation)
					{
						return false;
					}
				}
			}
			if (builder.ChainElements.Count == 0)
			{
				return false;
			}
			X509Certificate2 root = builder.ChainElements[builder.ChainElements.Count - 1].Certificate;
			foreach (X509Certificate2 anchor in trusted)
			{
				if (anchor.Thumbprint == root.Thumbprint)
				{
					return true;
				}
			}
			bool untrustedRoot = false;
			foreach (X509ChainStatus status in builder.ChainStatus)
			{
				untrustedRoot |= status.Status == X509ChainStatusFlags.UntrustedRoot || status.Status == X509ChainStatusFlags.PartialChain;
			}
			return built && !untrustedRoot;
		}

		private static bool MatchesHost(X509Certificate2 leaf, string hostName)
		{
			foreach (X509Extension extension in leaf.Extensions)
			{
				if (extension.Oid.Value == "2.5.29.17")
				{
					foreach (string line in extension.Format(true).Split(new char[] { '\r', '\n', ',' }, StringSplitOptions.RemoveEmptyEntries))
					{
						int equals = line.IndexOfAny(new char[] { '=', ':' });
						if (equals > 0 && MatchesName(line.Substring(equals + 1).Trim(), hostName))
						{
							return true;
						}
					}
				}
			}
			return MatchesName(leaf.GetNameInfo(X509NameType.DnsName, false), hostName);
		}

		private static bool MatchesName(string pattern, string hostName)
		{
			if (pattern == null || pattern.Length == 0) return false;
			if (pattern.StartsWith("*.", StringComparison.Ordinal))
			{
				int dot = hostName.IndexOf('.');
				return dot > 0 && hostName.Substring(dot).Equals(pattern.Substring(1), StringComparison.OrdinalIgnoreCase);
			}
			return pattern.Equals(hostName, StringComparison.OrdinalIgnoreCase);
		}
	}
}
