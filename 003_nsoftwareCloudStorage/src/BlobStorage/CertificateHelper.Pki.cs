using System;
using System.Collections;
using System.IO;

namespace BlobStorage
{
	/// <summary>
	/// The members of CertificateHelper its callers (the certificate manager, the OCSP client, the store
	/// reader, CertificateHandle) use and no piece of it has: PEM blocks, files, and the key usage, extended
	/// key usage and subject alternative names extensions as text.
	/// </summary>
	internal sealed partial class CertificateHelper
	{
		// the EC public key parameters (EdKeyParameters) of a certificate, as the TLS key exchange takes them
		public static object S(CertificateHandle certificate)
		{
			return certificate.GetEcPublicKey();
		}

		public static object V(CertificateHandle certificate)
		{
			return certificate.GetEcPublicKey();
		}

		// the OCSP response's extensions as ExtensionItem
		public static ObjectList2 ToExtensionList(ExtensionCollection extensions)
		{
			ObjectList2 result = new ObjectList2();
			foreach (ExtensionEntry entry in extensions.Entries)
			{
				result.Add(new ExtensionItem(entry.ExtnId.Value, entry.ExtnValue.Data, entry.Critical.Value));
			}
			return result;
		}

		private static bool BytesEqual(byte[] first, byte[] second)
		{
			return ByteSlicer.AreEqual(first, second);
		}

		private static byte[] ReadFileBytes(string path)
		{
			return File.ReadAllBytes(path);
		}

		public static byte[] ReadFile(string path)
		{
			return File.ReadAllBytes(path);
		}

		// the PEM blocks of text: their labels, their headers (Proc-Type, DEK-Info...) and decoded bodies
		private static bool ParsePem(string text, ObjectList2 tags, ObjectList2 headers, ObjectList2 bodies)
		{
			int start = text.IndexOf("-----BEGIN ", StringComparison.Ordinal);
			while (start >= 0)
			{
				int labelEnd = text.IndexOf("-----", start + 11, StringComparison.Ordinal);
				if (labelEnd < 0) break;
				string label = text.Substring(start + 11, labelEnd - start - 11);
				string end = "-----END " + label + "-----";
				int stop = text.IndexOf(end, labelEnd, StringComparison.Ordinal);
				if (stop < 0) break;
				Hashtable fields = new Hashtable();
				System.Text.StringBuilder body = new System.Text.StringBuilder();
				foreach (string raw in text.Substring(labelEnd + 5, stop - labelEnd - 5).Split('\n'))
				{
					string line = raw.Trim();
					int colon = line.IndexOf(':');
					if (colon > 0 && body.Length == 0)
					{
						fields[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
					}
					else
					{
						body.Append(line);
					}
				}
				tags.Add(label);
				headers.Add(fields);
				bodies.Add(Convert.FromBase64String(body.ToString()));
				start = text.IndexOf("-----BEGIN ", stop + end.Length, StringComparison.Ordinal);
			}
			return tags.Count > 0;
		}

		// the body of the first PEM block with this label
		public static byte[] DecodePem(string pem, string label)
		{
			ObjectList2 tags = new ObjectList2();
			ObjectList2 headers = new ObjectList2();
			ObjectList2 bodies = new ObjectList2();
			ParsePem(pem ?? "", tags, headers, bodies);
			for (int i = 0; i < tags.Count; i++)
			{
				if (label.Equals(tags[i]))
				{
					return (byte[])bodies[i];
				}
			}
			throw new MailProtocolException(202, "No " + label + " found in the PEM data.");
		}

		// key usage: flags 0x80 digitalSignature ... 0x01 encipherOnly, 0x8000 decipherOnly, from the BIT STRING
		public static int DecodeKeyUsage(byte[] extension)
		{
			if (extension == null || extension.Length < 3) return 0;
			byte[] bits = new Asn1Detector(extension).GetBitString();
			int flags = bits.Length > 0 ? bits[0] : 0;
			if (bits.Length > 1) flags |= bits[1] << 8;
			return flags;
		}

		public static byte[] EncodeKeyUsage(int flags)
		{
			if (flags == 0) return null;
			byte[] bits = ByteSlicer.ToBitBytes(flags, 2);
			int unused = 0;
			while (unused < 7 && (bits[bits.Length - 1] & (1 << unused)) == 0) unused++;
			byte[] content = new byte[bits.Length + 1];
			content[0] = (byte)unused;
			Array.Copy(bits, 0, content, 1, bits.Length);
			return Asn1Detector.Tlv(3, content);
		}

		// key usage as the names of CertificateBuilder.KeyUsageNames ("Digital Signatures, Key Encryption")
		public static string FormatKeyUsage(int flags)
		{
			string result = "";
			for (int i = 0; i < CertificateBuilder.KeyUsageNames.Length; i++)
			{
				if ((flags & CertificateBuilder.KeyUsageBits[i]) != 0)
				{
					result += (result.Length > 0 ? ", " : "") + CertificateBuilder.KeyUsageNames[i];
				}
			}
			return result;
		}

		// key usage names separated by commas as flags
		public static int ParseKeyUsage(string names)
		{
			int flags = 0;
			foreach (string part in (names ?? "").Split(','))
			{
				for (int i = 0; i < CertificateBuilder.KeyUsageNames.Length; i++)
				{
					if (string.Equals(part.Trim(), CertificateBuilder.KeyUsageNames[i], StringComparison.OrdinalIgnoreCase))
					{
						flags |= CertificateBuilder.KeyUsageBits[i];
					}
				}
			}
			return flags;
		}

		// extended key usage: OIDs separated by commas, as the extension's SEQUENCE OF OID
		public static byte[] EncodeExtendedKeyUsage(string usage)
		{
			Asn1Detector writer = new Asn1Detector();
			writer.BeginSequence();
			foreach (string part in (usage ?? "").Split(','))
			{
				if (part.Trim().Length > 0) writer.WriteOid(part.Trim());
			}
			writer.EndSequence();
			return writer.GetEncoded();
		}

		public static string FormatExtendedKeyUsage(byte[] extension)
		{
			if (extension == null || extension.Length == 0) return "";
			Asn1Detector reader = new Asn1Detector(extension);
			reader.Decode();
			string result = "";
			for (int i = 0; i < reader.GetChildCount(); i++)
			{
				result += (result.Length > 0 ? "," : "") + reader.GetChild(i).ReadOid();
			}
			return result;
		}

		// subject alternative names separated by commas (DNS names, e-mail addresses, URIs, IP addresses)
		public static string FormatSubjectAltNames(byte[] extension)
		{
			if (extension == null || extension.Length == 0) return "";
			Asn1Detector reader = new Asn1Detector(extension);
			reader.Decode();
			string result = "";
			for (int i = 0; i < reader.GetChildCount(); i++)
			{
				Asn1Detector name = reader.GetChild(i);
				int kind = name.GetTag() & 0x1F;
				if ((name.GetTag() & 0x20) != 0 || kind == 0 || kind == 3 || kind == 5) continue;
				byte[] content = name.GetOctets();
				string text = kind == 7 ? new System.Net.IPAddress(content).ToString() : System.Text.Encoding.ASCII.GetString(content);
				result += (result.Length > 0 ? "," : "") + text;
			}
			return result;
		}

		// subject alternative names separated by commas: an IP address, an e-mail address, a URI or a DNS name each
		public static GeneralNames ParseSubjectAltNames(string names)
		{
			GeneralNames result = new GeneralNames();
			foreach (string part in (names ?? "").Split(','))
			{
				string name = part.Trim();
				if (name.Length == 0) continue;
				UriEntry entry = new UriEntry(name);
				System.Net.IPAddress address;
				entry.SetTag(System.Net.IPAddress.TryParse(name, out address) ? 0x87 : (name.IndexOf('@') > 0 ? 0x81 : (name.IndexOf("://", StringComparison.Ordinal) > 0 ? 0x86 : 0x82)));
				result.Add(entry);
			}
			return result;
		}

		public static byte[] EncodeSubjectAltNames(string names)
		{
			return (names ?? "").Trim().Length == 0 ? null : ParseSubjectAltNames(names).Encode();
		}

		// ---- certificates and requests: names, keys, times

		// the DSA key parameters of a certificate (DSAParameters; with the private part when there is one)
		private static object o(CertificateHandle certificate)
		{
			System.Security.Cryptography.X509Certificates.X509Certificate2 x509 = certificate.Certificate;
			if (x509.HasPrivateKey && x509.PrivateKey is System.Security.Cryptography.DSA)
			{
				return ((System.Security.Cryptography.DSA)x509.PrivateKey).ExportParameters(true);
			}
			return ((System.Security.Cryptography.DSA)x509.PublicKey.Key).ExportParameters(false);
		}

		// a distinguished name from its text, and back
		private static DistinguishedName T(string subject)
		{
			return CertificateBuilder.ParseDistinguishedName(subject);
		}

		private static string e(DistinguishedName name)
		{
			return CertificateBuilder.ToDistinguishedNameString(name);
		}

		// the SubjectPublicKeyInfo of a key, and a key from one
		private static Asn1Element bS(SigningKey key)
		{
			Asn1Element info = new Asn1Element();
			info.Decode(key.EncodePublicKeyInfo());
			return info;
		}

		private static void Xh(SigningKey key, Asn1Element publicKeyInfo)
		{
			key.LoadDer(publicKeyInfo.Encode());
		}

		// a validity time: UTCTime (23) for 1950 to 2049, else GeneralizedTime (24), format[0] the tag
		private static string Q(DateTime time, int[] format)
		{
			DateTime utc = time.ToUniversalTime();
			if (utc.Year >= 1950 && utc.Year < 2050)
			{
				format[0] = 23;
				return utc.ToString("yyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture) + "Z";
			}
			format[0] = 24;
			return utc.ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture) + "Z";
		}

		// the body of the first PEM block with this label, or null
		private static byte[] ag(string text, string label)
		{
			ObjectList2 tags = new ObjectList2();
			ObjectList2 headers = new ObjectList2();
			ObjectList2 bodies = new ObjectList2();
			try
			{
				ParsePem(text ?? "", tags, headers, bodies);
			}
			catch (FormatException)
			{
				return null;
			}
			for (int i = 0; i < tags.Count; i++)
			{
				if (label.Equals(tags[i])) return (byte[])bodies[i];
			}
			return null;
		}

		// the short names of the attribute OIDs of a distinguished name
		private static readonly Hashtable AttributeAliases = NewAttributeAliases();

		private static Hashtable NewAttributeAliases()
		{
			Hashtable aliases = new Hashtable();
			aliases["2.5.4.3"] = "CN";
			aliases["2.5.4.4"] = "SN";
			aliases["2.5.4.5"] = "SERIALNUMBER";
			aliases["2.5.4.6"] = "C";
			aliases["2.5.4.7"] = "L";
			aliases["2.5.4.8"] = "S";
			aliases["2.5.4.9"] = "STREET";
			aliases["2.5.4.10"] = "O";
			aliases["2.5.4.11"] = "OU";
			aliases["2.5.4.12"] = "T";
			aliases["2.5.4.42"] = "G";
			aliases["2.5.4.43"] = "I";
			aliases["1.2.840.113549.1.9.1"] = "E";
			aliases["0.9.2342.19200300.100.1.25"] = "DC";
			aliases["0.9.2342.19200300.100.1.1"] = "UID";
			return aliases;
		}

		private static string J(string oid)
		{
			return (string)AttributeAliases[oid];
		}

		// the text of an attribute value given as DER (#hex in a name): its string, else hex again
		private static string a(Asn1Element value)
		{
			switch (value.Tag)
			{
				case 0x0C: case 0x13: case 0x14: case 0x16: case 0x1A:
					return System.Text.Encoding.UTF8.GetString(value.Content);
				case 0x1E:
					return System.Text.Encoding.BigEndianUnicode.GetString(value.Content);
			}
			return "#" + ByteSlicer.ToHex(value.Encode());
		}

		// the name of a signature algorithm OID the named list above does not hold
		private static string YS(string oid)
		{
			switch (oid)
			{
				case "1.2.840.113549.1.1.2": return "RSA_MD2RSA";
				case "1.2.840.113549.1.1.3": return "RSA_MD4RSA";
				case "1.2.840.113549.1.1.11": return "RSA_SHA256RSA";
				case "1.2.840.113549.1.1.12": return "RSA_SHA384RSA";
				case "1.2.840.113549.1.1.13": return "RSA_SHA512RSA";
				case "1.2.840.113549.1.1.14": return "RSA_SHA224RSA";
				case "2.16.840.1.101.3.4.3.1": return "dsa-with-sha224";
				case "2.16.840.1.101.3.4.3.2": return "dsa-with-sha256";
			}
			return oid;
		}

		// a distinguished name as text (the OCSP responder's name)
		public static string FormatName(DistinguishedName name)
		{
			return CertificateBuilder.ToDistinguishedNameString(name);
		}

		// the extensions a certification request asks for (its extensionRequest attribute, or the
		// extensions it was given), and those as ExtensionItem
		private static ExtensionCollection Yn(RequestAttributes attributes)
		{
			ExtensionCollection result = new ExtensionCollection();
			foreach (object value in attributes.Values)
			{
				if (value is ExtensionItem)
				{
					ExtensionItem item = (ExtensionItem)value;
					ExtensionEntry entry = new ExtensionEntry();
					entry.ExtnId.Value = item.GetOid();
					entry.ExtnValue.Data = item.GetValue();
					entry.Critical.Value = item.IsCritical();
					result.AddEntry(entry);
				}
				else if (value is Attribute3 && ((Attribute3)value).Type.Value == "1.2.840.113549.1.9.14")
				{
					Attribute3 attribute = (Attribute3)value;
					for (int i = 0; i < attribute.Values.Count; i++)
					{
						ExtensionCollection requested = new ExtensionCollection();
						requested.Decode(attribute.Values.U(i).Encode());
						foreach (ExtensionEntry entry in requested.Entries)
						{
							result.AddEntry(entry);
						}
					}
				}
			}
			return result;
		}

		private static ObjectList2 Yp(ExtensionCollection extensions)
		{
			return ToExtensionList(extensions);
		}
	}
}
