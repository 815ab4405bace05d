using System;
using System.Globalization;
namespace BlobStorage
{
	internal sealed class OcspRequestor
	{
		public ObjectList GetResponses()
		{
			return responses;
		}
		public void SetIssuerCertificate(byte[] data)
		{
			issuerCertificate = StringUtil.CopyBytes(data);
		}
		public void AddSerialNumber(byte[] data)
		{
			certificates.Add(data);
		}
		private void Reset()
		{
			responderId = "";
			producedAt = "";
			responses = new ObjectList();
			responseExtensions = new ObjectList();
		}
		public byte[] CreateRequest()
		{
			certificateIds.Clear();
			SignatureWriter tbsRequest = new SignatureWriter();
			tbsRequest.BeginSequence();
			if (!StringUtil.IsEmpty(requestorName))
			{
				tbsRequest.BeginTag(161);
				WriteRequestorName(tbsRequest, requestorName);
				tbsRequest.EndTag();
			}
			tbsRequest.BeginSequence();
			for (int index = 0; index < certificates.Count; index++)
			{
				tbsRequest.BeginSequence();
				CertificateId certId = CreateCertificateId(hashAlgorithm, issuerCertificate, (byte[])certificates[index]);
				tbsRequest.WriteRaw(certId.Encode());
				certificateIds.Add(certId);
				tbsRequest.EndSequence();
			}
			tbsRequest.EndSequence();
			if (requestExtensions.Count > 0)
			{
				tbsRequest.BeginTag(162);
				WriteExtensions(tbsRequest, requestExtensions);
				tbsRequest.EndTag();
			}
			tbsRequest.EndSequence();
			SignatureWriter request = new SignatureWriter();
			request.BeginSequence();
			byte[] tbsData = tbsRequest.ToArray();
			request.WriteRaw(tbsData);
			if (signingCertificate != null)
			{
				request.BeginTag(160);
				WriteSignature(request, tbsData, signingCertificate);
				request.EndTag();
			}
			request.EndSequence();
			return request.ToArray();
		}
		private static void WriteRequestorName(SignatureWriter writer, string name)
		{
			if (StringUtil.IsEmpty(name)) {
				return;
			}
			int colon = name.IndexOf(':');
			if (colon < 0)
			{
				throw new MailException(202, "Bad format in RequestorName");
			}
			string kind = StringUtil.Substring(name, 0, colon).ToLower(CultureInfo.InvariantCulture);
			string value = StringUtil.SubstringFrom(name, colon + 1);
			int tag = 0;
			UriEntry entry = new UriEntry();
			entry.Value = value;
			if (kind.StartsWith("email", StringComparison.Ordinal))
			{
				tag = 1;
			}
			else if (kind.StartsWith("uri", StringComparison.Ordinal))
			{
				tag = 6;
			}
			else if (kind.StartsWith("dns", StringComparison.Ordinal))
			{
				tag = 2;
			}
			else if (kind.StartsWith("rid", StringComparison.Ordinal))
			{
				tag = 8;
			}
			else if (kind.StartsWith("ip", StringComparison.Ordinal))
			{
				tag = 7;
			}
			else if (kind.StartsWith("dirname", StringComparison.Ordinal))
			{
				throw new MailException(202, kind + " not supported.");
			}
			else if (kind.StartsWith("othername", StringComparison.Ordinal))
			{
				throw new MailException(202, kind + " not supported.");
			}
			else
			{
				throw new MailException(202, kind + " not supported.");
			}
			entry.SetTag(tag | 128);
			writer.WriteRaw(entry.Encode());
		}
		private static void WriteSignature(SignatureWriter writer, byte[] data, CertificateHandle2 certificate)
		{
			try
			{
				SignOptions algorithm = new SignOptions();
				AsymmetricKeyPair keyPair = certificate.GetPrivateKey().ToKeyPair();
				byte[] signature = CertificateBuilder.SignData(data, "SHA1", keyPair, algorithm);
				writer.BeginSequence();
				writer.WriteRaw(algorithm.Encode());
				writer.WriteBits(signature, 3);
				writer.BeginTag(160);
				writer.BeginSequence();
				writer.WriteRaw(certificate.GetEncoded());
				writer.EndSequence();
				writer.EndSequence();
			}
			catch (MailException e)
			{
				throw e;
			}
			catch (Exception e)
			{
				throw new MailException(e);
			}
		}
		private static void WriteExtensions(SignatureWriter writer, ObjectList extensions)
		{
			if (extensions.Count == 0) {
				return;
			}
			ExtensionList list = new ExtensionList();
			for (int index = 0; index < extensions.Count; index++)
			{
				CustomExtension custom = (CustomExtension)extensions[index];
				string oid = custom.GetOid();
				Extension extension = new Extension();
				extension.ExtensionId.Oid = oid;
				extension.ExtensionValue.Data = custom.GetValue();
				extension.Critical.Value = false;
				list.AddExtension(extension);
			}
			writer.WriteRaw(list.Encode());
		}
		private static CertificateId CreateCertificateId(string hashName, byte[] issuerData, byte[] certificateData)
		{
			byte[] nameHash;
			byte[] keyHash;
			Certificate2 issuer = new Certificate2(issuerData);
			Certificate2 certificate = new Certificate2(certificateData);
			TbsCertificate issuerTbs = issuer.Structure.Signed.Tbs;
			TbsCertificate certificateTbs = certificate.Structure.Signed.Tbs;
			SignOptions algorithm = new SignOptions();
			algorithm.Algorithm.Oid = OidTable.FromHashName(hashName);
			try
			{
				nameHash = CipherFactory.Hash(hashName, issuerTbs.Subject.Encoded);
				SignatureWriter keyReader = new SignatureWriter(issuerTbs.PublicKeyInfo.BitString.Encode());
				keyHash = CipherFactory.Hash(hashName, keyReader.GetBitString());
			}
			catch (MailException e)
			{
				throw e;
			}
			catch (Exception e)
			{
				throw new MailException(e);
			}
			return new CertificateId(algorithm, nameHash, keyHash, certificateTbs.SerialNumber.Data);
		}
		public void ParseResponse(byte[] data)
		{
			Reset();
			SignatureWriter reader = new SignatureWriter(data);
			reader.ParseSequence();
			int status = reader.GetChild(0).GetInt();
			if (status != 0)
			{
				string message = "Unknown response status: " + status;
				switch (status)
				{
					case 1:
					{
						message = "Illegal confirmation request";
						break;
					}
					case 2:
					{
						message = "Internal error in issuer";
						break;
					}
					case 3:
					{
						message = "Try again later";
						break;
					}
					case 5:
					{
						message = "Must sign the request";
						break;
					}
					case 6:
					{
						message = "Request unauthorized";
						break;
					}
				}
				throw new MailException(280, message);
			}
			if (!(reader.GetChildCount() == 2))
			{
				throw new MailException(280, "ResponseTypes field is missed");
			}
			reader = reader.GetChild(1).GetChild(0);
			string responseType = reader.GetChild(0).GetOid();
			reader = reader.GetChild(1).Unwrap();
			byte[] responseData = reader.Data;
			if (!responseType.Equals("1.3.6.1.5.5.7.48.1.1"))
			{
				throw new MailException(280, "Unknown ResponseType: " + responseType);
			}
			ParseBasicResponse(responseData);
			if (!(responses.Count == certificateIds.Count))
			{
				throw new MailException(280, "Invalid response");
			}
			for (int index = 0; index < responses.Count; index++)
			{
				SingleResponse response = (SingleResponse)responses[index];
				if (!response.CertId.Equals(certificateIds[index]))
				{
					throw new MailException(280, "Invalid response");
				}
			}
		}
		private void ParseBasicResponse(byte[] data)
		{
			SignatureWriter reader = new SignatureWriter(data);
			reader.ParseContents();
			byte[] tbsData = reader.GetChild(0).Data;
			byte[] algorithmData = reader.GetChild(1).Data;
			byte[] signature = reader.GetChild(2).Data;
			ObjectList responseCertificates = new ObjectList();
			if (reader.GetChildCount() == 4)
			{
				SignatureWriter certs = new SignatureWriter(reader.GetChild(3).Data);
				certs.ParseSequence();
				certs = certs.GetChild(0);
				for (int index = 0; index < certs.GetChildCount(); index++)
				{
					responseCertificates.Add(certs.GetChild(index).Data);
				}
			}
			reader = new SignatureWriter(tbsData);
			reader.ParseSequence();
			int position = 0;
			SignatureWriter version = reader.FindTag(160);
			if (version != null)
			{
				position = 1;
			}
			if (reader.GetChild(position).GetTag() == 161)
			{
				ResponderName name = new ResponderName();
				name.Decode(reader.GetChild(position).GetChild(0).Data);
				responderId = CertificateBuilder.ToDistinguishedNameString(name.Name);
			}
			else if (reader.GetChild(position).GetTag() == 162)
			{
				responderId = StringUtil.ToHex(reader.GetChild(position).GetChild(0).GetContent());
			}
			else
			{
				throw new MailException(280, "Unknown ResponseID");
			}
			producedAt = ParseTime(reader.GetChild(position = position + 1).Data);
			position++;
			int count = reader.GetChild(position).GetChildCount();
			for (int index = 0; index < count; index++)
			{
				SignatureWriter single = reader.GetChild(position).GetChild(index);
				SingleResponse response = ParseSingleResponse(single.Data);
				responses.Add(response);
			}
			position++;
			responseExtensions.Clear();
			if (reader.GetChildCount() > position)
			{
				ExtensionList extensions = new ExtensionList();
				extensions.Decode(reader.GetChild(position).GetChild(0).Data);
				responseExtensions = CertificateBuilder.ToExtensionList(extensions);
			}
			CustomExtension requestNonce = this.FindExtension(requestExtensions, "1.3.6.1.5.5.7.48.1.2");
			if (requestNonce != null)
			{
				CustomExtension responseNonce = this.FindExtension(responseExtensions, "1.3.6.1.5.5.7.48.1.2");
				if (responseNonce == null || !StringUtil.BytesEqual(requestNonce.GetValue(), responseNonce.GetValue()))
				{
					throw new MailException(280, "Invalid response Nonce");
				}
			}
			byte[] signerData = null;
			for (int index = 0; index < responseCertificates.Count; index++)
			{
				try
				{
					Certificate2 candidate = new Certificate2((byte[])responseCertificates[index]);
					if (responderId.Length == 40)
					{
						byte[] keyHash = CipherFactory.Hash("SHA1", candidate.Structure.Signed.Tbs.PublicKeyInfo.Key.Data);
						if (!StringUtil.ToHex(keyHash).Equals(responderId))
						{
							continue;
						}
					}
					else
					{
						string subject = CertificateBuilder.ToDistinguishedNameString(candidate.Structure.Signed.Tbs.Subject.Name);
						if (!CertificateBuilder.DistinguishedNameContains(subject, responderId))
						{
							continue;
						}
					}
					signerData = (byte[])responseCertificates[index];
					break;
				}
				catch (Exception)
				{
					continue;
				}
			}
			if (signerData != null)
			{
				VerifyResponderCertificate(signerData, issuerCertificate);
			}
			else
			{
				signerData = issuerCertificate;
			}
			if (signerData == null)
			{
				throw new MailException(280, "No certificate founded to verify the signature of the response");
			}
			SignOptions algorithm = new SignOptions();
			algorithm.Decode(algorithmData);
			CertificateHandle2 signer = new CertificateHandle2(signerData);
			try
			{
				CertificateBuilder.VerifySignatureData(signature, tbsData, algorithm.Algorithm.Oid, signer);
			}
			catch (MailException e)
			{
				throw e;
			}
			catch (Exception)
			{
				throw new MailException(280, "Invalid signature value");
			}
		}
		private static void VerifyResponderCertificate(byte[] signerData, byte[] issuerData)
		{
			try
			{
				CertificateHandle2 signer = new CertificateHandle2(signerData);
				CertificateHandle2 issuer = new CertificateHandle2(issuerData);
				if (CertificateBuilder.DistinguishedNameContains(signer.GetSubject(), issuer.GetSubject()) && StringUtil.BytesEqual(signer.GetEncoded(), issuer.GetEncoded()))
				{
					return;
				}
				string usage = signer.GetExtendedKeyUsage();
				if (!usage.Contains("1.3.6.1.5.5.7.3.9"))
				{
					throw new MailException(280, "Untrusted certificate is used to sign the response");
				}
				if (!CertificateBuilder.DistinguishedNameContains(signer.GetIssuer(), issuer.GetSubject()))
				{
					throw new MailException(280, "Untrusted certificate is used to sign the response");
				}
				if (!CertificateBuilder.VerifyCertificate(signer.GetEncoded(), issuer.GetEncoded()))
				{
					throw new MailException(280, "Untrusted certificate is used to sign the response");
				}
			}
			catch (Exception)
			{
				throw new MailException(280, "Failed to verify the signing certificate");
			}
		}
		private static SingleResponse ParseSingleResponse(byte[] data)
		{
			SingleResponse response = new SingleResponse();
			SignatureWriter reader = new SignatureWriter(data);
			reader.ParseSequence();
			response.CertId = CertificateId.Decode(reader.GetChild(0).Data);
			int tag = reader.GetChild(1).GetTag();
			if (tag == 128)
			{
				response.Status = 0;
			}
			else if (tag == 161)
			{
				response.Status = 1;
				SignatureWriter revoked = reader.GetChild(1);
				revoked.ParseContents();
				response.RevocationTime = ParseTime(revoked.GetChild(0).Data);
				if (revoked.GetChildCount() == 2)
				{
					response.RevocationReason = revoked.GetChild(1).GetInt();
				}
			}
			else if (tag == 130)
			{
				response.Status = 2;
			}
			else
			{
				throw new MailException(280, "Unknown CertStatus");
			}
			response.ThisUpdate = ParseTime(reader.GetChild(2).Data);
			for (int index = 3; index < reader.GetChildCount(); index++)
			{
				SignatureWriter item = reader.GetChild(index);
				if (item.GetTag() == 160)
				{
					response.NextUpdate = ParseTime(item.GetChild(0).Data);
				}
				else if (item.GetTag() == 161)
				{
					response.Extensions = new ExtensionList();
					response.Extensions.Decode(item.GetChild(0).Data);
				}
			}
			return response;
		}
		private static string ParseTime(byte[] data)
		{
			ValidityTime time = new ValidityTime();
			time.Decode(data);
			return time.ToText();
		}
		private CustomExtension FindExtension(ObjectList extensions, string oid)
		{
			for (int index = 0; index < extensions.Count; index++)
			{
				CustomExtension extension = (CustomExtension)extensions[index];
				if (extension.GetOid().Equals(oid))
				{
					return extension;
				}
			}
			return null;
		}

		private byte[] issuerCertificate = Defaults.EmptyBytes;
		private ObjectList certificates = new ObjectList();
		private ObjectList requestExtensions = new ObjectList();
		private string hashAlgorithm = "sha1";
		private string requestorName = "";
		private CertificateHandle2 signingCertificate = null;
		private string responderId = "";
		private string producedAt = "";
		private ObjectList responses = new ObjectList();
		private ObjectList responseExtensions = new ObjectList();
		private ObjectList certificateIds = new ObjectList();
	}

	internal sealed class SingleResponse
	{
		internal CertificateId CertId;
		internal int Status;
		internal string RevocationTime;
		internal int RevocationReason;
		internal string ThisUpdate;
		internal string NextUpdate;
		internal ExtensionList Extensions;
	}

	internal sealed class CertificateId
	{
		internal SignOptions HashAlgorithm = new SignOptions();
		internal byte[] IssuerNameHash = Defaults.EmptyBytes;
		internal byte[] IssuerKeyHash = Defaults.EmptyBytes;
		internal byte[] SerialNumber = Defaults.EmptyBytes;
		public CertificateId()
		{
		}
		public CertificateId(SignOptions algorithm, byte[] nameHash, byte[] keyHash, byte[] serialNumber)
		{
			this.HashAlgorithm = algorithm;
			this.IssuerNameHash = nameHash;
			this.IssuerKeyHash = keyHash;
			this.SerialNumber = serialNumber;
		}
		public byte[] Encode()
		{
			SignatureWriter writer = new SignatureWriter();
			writer.BeginSequence();
			writer.WriteRaw(HashAlgorithm.Encode());
			writer.WriteBytes(IssuerNameHash, 4);
			writer.WriteBytes(IssuerKeyHash, 4);
			writer.WriteInteger(SerialNumber);
			writer.EndSequence();
			return writer.ToArray();
		}
		public static CertificateId Decode(byte[] data)
		{
			SignatureWriter reader = new SignatureWriter(data);
			reader.ParseSequence();
			SignOptions algorithm = new SignOptions();
			byte[] algorithmData = reader.GetChild(0).Data;
			algorithm.Load(algorithmData, 0);
			byte[] nameHash = reader.GetChild(1).GetContent();
			byte[] keyHash = reader.GetChild(2).GetContent();
			byte[] serialNumber = reader.GetChild(3).Unwrap().Data;
			return new CertificateId(algorithm, nameHash, keyHash, serialNumber);
		}
		public override bool Equals(object other)
		{
			if (other == this) {
				return true;
			}
			if (!(other is CertificateId)) {
				return false;
			}
			CertificateId id = (CertificateId)other;
			return HashAlgorithm.Algorithm.Oid.Equals(id.HashAlgorithm.Algorithm.Oid) && StringUtil.BytesEqual(IssuerNameHash, id.IssuerNameHash) && StringUtil.BytesEqual(IssuerKeyHash, id.IssuerKeyHash) && StringUtil.BytesEqual(SerialNumber, id.SerialNumber);
		}
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}

	internal sealed class ProxyCredential : CloneableBase
	{
		public ProxyCredential()
		{
		}
		public ProxyCredential(string domain, int port) : this(domain, port, "", "", 0, false)
		{
		}
		public ProxyCredential(string domain, int port, string userName, string password) : this(domain, port, userName, password, 0, false)
		{
		}
		public ProxyCredential(string domain, int port, string userName, string password, int mode, bool isProxy)
		{
			SetDomain(domain);
			SetPassword(password);
			SetPort(port);
			SetMode(mode);
			SetUserName(userName);
			SetIsProxy(isProxy);
		}
		public string GetAuthTypeName()
		{
			return AuthTypeToString(authType);
		}
		public int GetAuthType()
		{
			return authType;
		}
		public string GetFrameworkName()
		{
			return this.AuthorizationHeader;
		}
		public string GetPassword()
		{
			return password;
		}
		public int GetPort()
		{
			return port;
		}
		public string GetDomain()
		{
			return domain;
		}
		public int GetMode()
		{
			return mode;
		}
		public int GetEffectiveMode(bool useDefault)
		{
			if (mode == 0 & useDefault) {
				return 3;
			} else {
				return mode;
			}
		}
		public string GetUserName()
		{
			return this.userName;
		}
		public bool IsProxyCredential()
		{
			return isProxy;
		}
		public void SetAuthType(int value)
		{
			if (!(authType == value))
			{
				this.AuthorizationHeader = "";
				if (value == 3)
				{
					this.userName = password = "";
				}
			}
			authType = value;
		}
		public void SetProprietaryHeader(string value)
		{
			this.AuthorizationHeader = (object)value == null ? "" : value;
			authType = 2;
		}
		public void SetPassword(string value)
		{
			password = StringUtil.EmptyIfNull(value);
			UpdateAuthorization();
		}
		public void SetPort(int value)
		{
			port = value;
		}
		public void SetDomain(string value)
		{
			this.domain = (object)value != null ? value : "";
		}
		public void SetMode(int value)
		{
			this.mode = value;
		}
		public void SetUserName(string value)
		{
			this.userName = StringUtil.EmptyIfNull(value);
			UpdateAuthorization();
		}
		public void SetEnabled(bool value)
		{
			enabled = value;
		}
		public void SetServerNonce(string value)
		{
			serverNonce = value;
		}
		public string GetServerNonce()
		{
			return serverNonce;
		}
		public void SetIsProxy(bool value)
		{
			isProxy = value;
		}
		public static string AuthTypeToString(int value)
		{
			switch (value)
			{
				case 0:
				{
					return "Basic";
				}
				case 1:
				{
					return "Digest";
				}
				case 2:
				{
					return "Proprietary";
				}
				case 3:
				{
					return "None";
				}
				case 4:
				{
					return "NTLM";
				}
				case 5:
				{
					return "Negotiate";
				}
				case 6:
				{
					return "Automatic";
				}
			}
			return "";
		}
		public static string ResolveProxyAddress(string url, TextBuffer3 result)
		{
			if (!Defaults.IsAutoProxyAvailable()) {
				return "";
			} else {
				return AutoProxy.Resolve(url, result);
			}
		}
		public static bool ReadProxyEnabled(bool throwOnError)
		{
			bool proxyEnabled;
			try
			{
				proxyEnabled = RegistryReader.GetValue("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", "ProxyEnable").Equals("1");
			}
			catch (Exception ex)
			{
				if (throwOnError)
				{
					throw new MailException(0, MailException.DescribeError(ex));
				}
				else
				{
					proxyEnabled = false;
				}
			}
			return proxyEnabled;
		}
		public static string ReadProxyServer(bool throwOnError)
		{
			string server;
			try
			{
				server = RegistryReader.GetValue("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", "ProxyServer");
			}
			catch (Exception ex)
			{
				if (throwOnError)
				{
					throw new MailException(0, MailException.DescribeError(ex));
				}
				else
				{
					server = "";
				}
			}
			return server;
		}
		public static bool IsBypassed(string host, int port, string scheme)
		{
			try
			{
				string overrideList = RegistryReader.GetValue("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", "ProxyOverride");
				return MatchesBypassList(overrideList, host, port, scheme);
			}
			catch (Exception)
			{
				return false;
			}
		}
		public static bool MatchesBypassList(string overrideList, string host, int port, string scheme)
		{
			try
			{
				if ((object)overrideList == null || overrideList.Trim().Length == 0) {
					return false;
				}
				string[] entries = overrideList.Split(new char[]{ ';' }, StringSplitOptions.RemoveEmptyEntries);
				for (int index = 0; index < entries.Length; index++)
				{
					entries[index] = entries[index].Trim().ToLower(CultureInfo.InvariantCulture);
				}
				if (entries.Length == 0) {
					return false;
				}
				if ((object)scheme != null && scheme.Trim().Length > 0)
				{
					scheme = scheme.Trim().ToLower(CultureInfo.InvariantCulture);
					if (!scheme.EndsWith("://", StringComparison.Ordinal)) {
						scheme = scheme + "://";
					}
					for (int index = 0; index < entries.Length; index++)
					{
						if (entries[index].Equals(scheme))
						{
							return true;
						}
					}
				}
				if (port > 0)
				{
					for (int index = 0; index < entries.Length; index++)
					{
						if (entries[index].Equals(port.ToString() ?? ""))
						{
							return true;
						}
					}
				}
				if ((object)host != null && host.Trim().Length > 0)
				{
					host = host.Trim().ToLower(CultureInfo.InvariantCulture);
					for (int index = 0; index < entries.Length; index++)
					{
						if (entries[index].ToLower(CultureInfo.InvariantCulture).Equals(host))
						{
							return true;
						}
						if (entries[index].Contains("*"))
						{
							bool matched = false;
							string remaining = host;
							string pattern = entries[index];
							while (remaining.Length > 0 && pattern.Length > 0)
							{
								if (pattern == "*")
								{
									matched = true;
									break;
								}
								if (pattern[0] == '*')
								{
									while (pattern.Length > 0 && pattern[0] == '*')
									{
										pattern = StringUtil.SubstringFrom(pattern, 1);
									}
									if (pattern.Length == 0)
									{
										matched = true;
										break;
									}
									int star = pattern.IndexOf("*", StringComparison.Ordinal);
									string part = star < 0 ? pattern : StringUtil.Substring(pattern, 0, star);
									int found = remaining.IndexOf(part, StringComparison.Ordinal);
									if (found < 0)
									{
										break;
									}
									remaining = StringUtil.SubstringFrom(remaining, found);
								}
								else
								{
									int star = pattern.IndexOf("*", StringComparison.Ordinal);
									if (star < 0)
									{
										matched = pattern.Equals(remaining);
										break;
									}
									if (StringUtil.Substring(remaining, 0, star).Equals(StringUtil.Substring(pattern, 0, star)))
									{
										remaining = StringUtil.SubstringFrom(remaining, star);
										pattern = StringUtil.SubstringFrom(pattern, star);
									}
									else
									{
										break;
									}
								}
							}
							if (matched)
							{
								return true;
							}
						}
					}
				}
				return false;
			}
			catch (Exception)
			{
				return false;
			}
		}
		private void UpdateAuthorization()
		{
			if (this.userName.Length == 0 || password.Length == 0)
			{
				this.AuthorizationHeader = "";
			}
			switch (authType)
			{
				case 0:
				{
					this.AuthorizationHeader = "Basic " + StringUtil.Encode(1, this.userName + ":" + password);
					break;
				}
				case 1:
				{
					break;
				}
				case 4:
				{
					break;
				}
			}
		}
		public override object Clone()
		{
			return this.MemberwiseClone();
		}

		public string AuthorizationHeader = "";
		private string password = "";
		private int port = 80;
		private string domain = "";
		private int mode = 0;
		private string userName = "";
		private int authType = 0;
		private string serverNonce = "";
		private bool isProxy = false;
		private bool enabled = true;
	}

#if QUIC2_STACK
	internal sealed class TransportParameters
	{
		public byte[] Encode()
		{
			VarIntBuffer2 buffer = new VarIntBuffer2();
			int reservedId = 27 + 31 * TokenUtil.RandomInt(100);
			int reservedLength = TokenUtil.RandomInt(16);
			buffer.WriteVarInt((long)reservedId);
			buffer.WriteVarInt((long)reservedLength);
			buffer.WriteBytes(CipherFactory.RandomBytes(reservedLength));
			buffer.WriteVarIntPair((long)5, (long)(this.InitialMaxStreamDataBidiLocal));
			buffer.WriteVarIntPair((long)6, (long)(this.InitialMaxStreamDataBidiRemote));
			buffer.WriteVarIntPair((long)7, (long)InitialMaxStreamDataUni);
			buffer.WriteVarIntPair((long)4, (long)(this.InitialMaxData));
			buffer.WriteVarIntPair((long)8, (long)(this.InitialMaxStreamsBidi));
			buffer.WriteVarIntPair((long)9, (long)(this.InitialMaxStreamsUni));
			buffer.WriteVarIntPair((long)1, (long)(this.MaxIdleTimeout));
			buffer.WriteVarIntPair((long)3, (long)(this.MaxUdpPayloadSize));
			if (!(this.MaxAckDelay == 25))
			{
				buffer.WriteVarIntPair((long)11, (long)(this.MaxAckDelay));
			}
			if (!(this.AckDelayExponent == 3))
			{
				buffer.WriteVarIntPair((long)10, (long)(this.AckDelayExponent));
			}
			if (this.DisableActiveMigration)
			{
				buffer.WriteVarInt((long)12);
				buffer.WriteVarInt((long)0);
			}
			if (this.StatelessResetToken.Length == 16)
			{
				buffer.WriteVarInt((long)2);
				buffer.WriteVarInt((long)16);
				buffer.WriteBytes(this.StatelessResetToken);
			}
			if (this.OriginalDestinationConnectionId.Length != 0)
			{
				buffer.WriteVarInt((long)0);
				buffer.WriteLengthPrefixedBytes(this.OriginalDestinationConnectionId);
			}
			buffer.WriteVarIntPair((long)14, (long)(this.ActiveConnectionIdLimit));
			if (this.InitialSourceConnectionId.Length != 0)
			{
				buffer.WriteVarInt((long)15);
				buffer.WriteLengthPrefixedBytes(this.InitialSourceConnectionId);
			}
			return buffer.ToArray();
		}
		public void Decode(byte[] data)
		{
			VarIntBuffer2 reader = new VarIntBuffer2(data);
			this.MaxIdleTimeout = 0;
			this.MaxUdpPayloadSize = 65527;
			this.InitialMaxData = 0;
			this.InitialMaxStreamDataBidiLocal = 0;
			this.InitialMaxStreamDataBidiRemote = 0;
			this.InitialMaxStreamDataUni = 0;
			this.InitialMaxStreamsBidi = 0;
			this.InitialMaxStreamsUni = 0;
			this.ActiveConnectionIdLimit = 0;
			while (reader.GetRemaining() > 0)
			{
				int id = (int)reader.ReadVarInt();
				switch (id)
				{
					case 0:
					{
						this.OriginalDestinationConnectionId = reader.ReadBytes((int)reader.ReadVarInt());
						break;
					}
					case 1:
					{
						this.MaxIdleTimeout = (int)reader.ReadSizedVarInt();
						break;
					}
					case 2:
					{
						this.StatelessResetToken = reader.ReadBytes((int)reader.ReadVarInt());
						break;
					}
					case 3:
					{
						this.MaxUdpPayloadSize = (int)reader.ReadSizedVarInt();
						break;
					}
					case 4:
					{
						this.InitialMaxData = (int)reader.ReadSizedVarInt();
						break;
					}
					case 5:
					{
						this.InitialMaxStreamDataBidiLocal = (int)reader.ReadSizedVarInt();
						break;
					}
					case 6:
					{
						this.InitialMaxStreamDataBidiRemote = (int)reader.ReadSizedVarInt();
						break;
					}
					case 7:
					{
						this.InitialMaxStreamDataUni = (int)reader.ReadSizedVarInt();
						break;
					}
					case 8:
					{
						this.InitialMaxStreamsBidi = (int)reader.ReadSizedVarInt();
						break;
					}
					case 9:
					{
						this.InitialMaxStreamsUni = (int)reader.ReadSizedVarInt();
						break;
					}
					case 10:
					{
						this.AckDelayExponent = (int)reader.ReadSizedVarInt();
						break;
					}
					case 11:
					{
						this.MaxAckDelay = (int)reader.ReadSizedVarInt();
						break;
					}
					case 12:
					{
						if (reader.ReadVarInt() != 0L)
						{
							throw new MailException(-1, "wrong length for disable_active_migration");
						}
						this.DisableActiveMigration = true;
						break;
					}
					case 13:
					{
						reader.ReadBytes((int)reader.ReadVarInt());
						break;
					}
					case 14:
					{
						this.ActiveConnectionIdLimit = (int)reader.ReadSizedVarInt();
						break;
					}
					case 15:
					{
						this.InitialSourceConnectionId = reader.ReadBytes((int)reader.ReadVarInt());
						break;
					}
					case 16:
					{
						this.RetrySourceConnectionId = reader.ReadBytes((int)reader.ReadVarInt());
						break;
					}
					default:
					{
						reader.ReadBytes((int)reader.ReadVarInt());
						break;
					}
				}
			}
		}
		public override string ToString()
		{
			return "original_destination_connection_id(" + TokenUtil.ToHex(this.OriginalDestinationConnectionId) + ") max_idle_timeout(" + this.MaxIdleTimeout + ") stateless_reset_token(" + TokenUtil.ToHex(this.StatelessResetToken) + ") max_udp_payload_size(" + this.MaxUdpPayloadSize + ") initial_max_data(" + this.InitialMaxData + ") initial_max_stream_data_bidi_local(" + this.InitialMaxStreamDataBidiLocal + ") initial_max_stream_data_bidi_remote(" + this.InitialMaxStreamDataBidiRemote + ") initial_max_stream_data_uni(" + this.InitialMaxStreamDataUni + ") initial_max_streams_bidi(" + this.InitialMaxStreamsBidi + ") initial_max_streams_uni(" + this.InitialMaxStreamsUni + ") ack_delay_exponent(" + this.AckDelayExponent + ") max_ack_delay(" + this.MaxAckDelay + ") disable_active_migration(" + this.DisableActiveMigration + ") preferred_address(...) active_connection_id_limit(" + this.ActiveConnectionIdLimit + ") initial_source_connection_id(" + TokenUtil.ToHex(this.InitialSourceConnectionId) + ") retry_source_connection_id(" + TokenUtil.ToHex(this.RetrySourceConnectionId) + ")";
		}
		public byte[] OriginalDestinationConnectionId = Defaults.EmptyBytes;
		public int MaxIdleTimeout = 30000;
		public byte[] StatelessResetToken = Defaults.EmptyBytes;
		public int MaxUdpPayloadSize = 1252;
		public int InitialMaxData = 786432;
		public int InitialMaxStreamDataBidiLocal = 524288;
		public int InitialMaxStreamDataBidiRemote = 524288;
		public int InitialMaxStreamDataUni = 524288;
		public int InitialMaxStreamsBidi = 100;
		public int InitialMaxStreamsUni = 100;
		public int AckDelayExponent = 3;
		public int MaxAckDelay = 26;
		public bool DisableActiveMigration = false;
		public int ReservedValue = 0;
		public int ActiveConnectionIdLimit = 4;
		public byte[] InitialSourceConnectionId = Defaults.EmptyBytes;
		public byte[] RetrySourceConnectionId = Defaults.EmptyBytes;
	}
#endif

	internal sealed class PathChallengeState
	{
		public PathChallengeState()
		{
			local = CreateEntry();
			remote = CreateEntry();
			localEntries.Add(local);
			this.remoteEntries.Add(remote);
		}
		public byte[] GetLocalToken()
		{
			return local.Bytes;
		}
		public byte[] GetCurrentRemote()
		{
			return remote.Bytes;
		}
		public byte[] GetLocalValue()
		{
			return local.Bytes;
		}
		public byte[] GetPreviousRemote()
		{
			return previousRemote;
		}
		public void SetRemote(byte[] value)
		{
			if (!ByteBuffer2.ContentEquals(value, this.remote.Bytes))
			{
				previousRemote = this.remote.Bytes;
				this.remote.Bytes = value;
			}
		}
		public void AddEntry(byte[] value, long sequence)
		{
			for (int index = 0; index < this.remoteEntries.Count; index++)
			{
				SequencedBytes entry = (SequencedBytes)this.remoteEntries[index];
				if (entry.Sequence > sequence)
				{
					this.remoteEntries.Insert(new SequencedBytes(value, sequence), index);
					return;
				}
			}
			this.remoteEntries.Add(new SequencedBytes(value, sequence));
		}
		private SequencedBytes CreateEntry()
		{
			return new SequencedBytes(CipherFactory.RandomBytes(8));
		}
		private ObjectList localEntries = new ObjectList();
		private ObjectList remoteEntries = new ObjectList();
		private SequencedBytes local = null;
		private SequencedBytes remote = null;
		private byte[] previousRemote = Defaults.EmptyBytes;
	}

	internal sealed class SequencedBytes
	{
		public SequencedBytes(byte[] bytes)
		{
			Bytes = bytes;
		}
		public SequencedBytes(byte[] bytes, long sequence)
		{
			Bytes = bytes;
			Sequence = sequence;
		}
		public byte[] Bytes = null;
		public long Sequence = 0L;
		public int Flags = 0;
	}

	internal sealed class RangeSet
	{
		public bool IsEmpty()
		{
			return this.head == null;
		}
		public RangeNode GetLastRange()
		{
			if (this.IsEmpty()) {
				return null;
			} else {
				return tail;
			}
		}
		public ObjectList GetRanges()
		{
			ObjectList ranges = new ObjectList();
			for (RangeNode node = this.head; node != null; node = node.Next)
			{
				ranges.Add(node);
			}
			return ranges;
		}
		public bool AddPacketNumber(long number)
		{
			if (tail == null)
			{
				tail = new RangeNode(number);
				this.head = tail;
				return true;
			}
			else
			{
				RangeNode added = null;
				RangeNode following = null;
				RangeNode current = tail;
				while (current != null)
				{
					if (number < current.Start - 1L)
					{
						current = current.Previous;
					}
					else
					{
						if (number == current.Start - 1L)
						{
							current.Start--;
							MergeWithPrevious(current);
							return true;
						}
						if (number >= current.Start && !(number > current.End))
						{
							return false;
						}
						if (number == current.End + 1L)
						{
							current.End++;
							MergeWithNext(current);
							return true;
						}
						added = new RangeNode(number);
						following = current.Next;
						added.Previous = current;
						added.Next = following;
						current.Next = added;
						if (following != null)
						{
							following.Previous = added;
						}
						else
						{
							tail = added;
						}
						return true;
					}
				}
				added = new RangeNode(number);
				following = this.head;
				added.Next = following;
				following.Previous = added;
				this.head = added;
				return true;
			}
		}
		public ObjectList SubtractRanges(long[] ranges)
		{
			ObjectList removed = new ObjectList();
			RangeNode node = this.head;
			int index = 0;
			while (node != null && index < ranges.Length)
			{
				long low = ranges[index];
				long high = ranges[index + 1];
				if (low < node.Start)
				{
					if (high < node.Start)
					{
						index += 2;
					}
					else if (high < node.End)
					{
						removed.Add(node.Start);
						removed.Add(high);
						node.Start = high + 1L;
						index += 2;
					}
					else
					{
						removed.Add(node.Start);
						removed.Add(node.End);
						RangeNode gone = node;
						node = node.Next;
						Remove(gone);
					}
				}
				else if (!(low > node.End))
				{
					if (high < node.End)
					{
						if (low == node.Start)
						{
							removed.Add(node.Start);
							removed.Add(high);
							node.Start = high + 1L;
							index += 2;
						}
						else
						{
							removed.Add(low);
							removed.Add(high);
							RangeNode before = new RangeNode(node.Start, low - 1);
							node.Start = high + 1L;
							InsertBefore(node, before);
							index += 2;
						}
					}
					else
					{
						if (low == node.Start)
						{
							removed.Add(node.Start);
							removed.Add(node.End);
							RangeNode gone = node;
							node = node.Next;
							Remove(gone);
						}
						else
						{
							removed.Add(low);
							removed.Add(node.End);
							node.End = low - 1;
							node = node.Next;
						}
					}
				}
				else
				{
					node = node.Next;
				}
			}
			return removed;
		}
		private void Remove(RangeNode node)
		{
			if (this.head == node)
			{
				this.head = node.Next;
			}
			if (tail == node)
			{
				tail = node.Previous;
			}
			if (node.Previous != null)
			{
				node.Previous.Next = node.Next;
			}
			if (node.Next != null)
			{
				node.Next.Previous = node.Previous;
			}
			node.Previous = null;
			node.Next = null;
		}
		private void InsertBefore(RangeNode node, RangeNode inserted)
		{
			if (this.head == node)
			{
				this.head = inserted;
			}
			inserted.Previous = node.Previous;
			inserted.Next = node;
			if (node.Previous != null)
			{
				node.Previous.Next = inserted;
			}
			node.Previous = inserted;
		}
		private void MergeWithPrevious(RangeNode node)
		{
			if (node.Previous != null && node.Previous.End + 1L == node.Start)
			{
				node.Previous.End = node.End;
				Remove(node);
			}
		}
		private void MergeWithNext(RangeNode node)
		{
			if (node.Next != null && node.End + 1L == node.Next.Start)
			{
				node.Next.Start = node.Start;
				Remove(node);
			}
		}
		private RangeNode head = null;
		private RangeNode tail = null;
	}

	internal sealed class RangeNode
	{
		public RangeNode(long value)
		{
			Start = value;
			End = value;
		}
		public RangeNode(long start, long end)
		{
			Start = start;
			End = end;
		}
		public long GetLength()
		{
			return End - Start + 1L;
		}
		public long Start = -1L;
		public long End = -1L;
		public RangeNode Previous = null;
		public RangeNode Next = null;
	}

#if QUIC2_STACK
	internal sealed class PacketInfo
	{
		public PacketInfo(QuicPacket2 packet, long size)
		{
			this.packet = packet;
			PacketNumber = packet.GetPacketNumber();
			this.Size = size;
			Version = packet.GetPayloadLength();
			this.HasSpinBit = packet.HasNonAckOrCloseFrames();
			IsRetransmittable = packet.HasAckElicitingFrame();
		}
		public bool IsShortHeader()
		{
			return this.packet is ShortHeaderPacket2;
		}
		public QuicPacket2 GetHeader()
		{
			return this.packet;
		}
		private QuicPacket2 packet;
		internal long PacketNumber;
		internal long Size;
		internal int Version;
		internal bool IsRetransmittable;
		internal bool HasSpinBit;
	}
#endif
}
