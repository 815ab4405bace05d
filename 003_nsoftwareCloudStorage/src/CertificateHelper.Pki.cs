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
		private static readonly string[] KeyUsageNames = { "digitalSignature", "nonRepudiation", "keyEncipherment", "dataEncipherment", "keyAgreement", "keyCertSign", "cRLSign", "encipherOnly", "decipherOnly" };

		// the OCSP response's extensions as ExtensionItem
		public static ObjectList2 ToExtensionList(ExtensionCollection extensions)
		{
			ObjectList2 result = new ObjectList2();
			foreach (ExtensionEntry entry in extensions.c())
			{
				result.Add(new ExtensionItem(entry.ExtnId.Value, entry.ExtnValue.Data, entry.Critical.Value));
			}
			return result;
		}

		private static bool BytesEqual(byte[] first, byte[] second)
		{
			return ByteSlicer.gv(first, second);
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

		public static string FormatKeyUsage(int flags)
		{
			string result = "";
			for (int i = 0; i < KeyUsageNames.Length; i++)
			{
				if ((flags & KeyUsageFlag(i)) != 0)
				{
					result += (result.Length > 0 ? "," : "") + KeyUsageNames[i];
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
				for (int i = 0; i < KeyUsageNames.Length; i++)
				{
					if (string.Equals(part.Trim(), KeyUsageNames[i], StringComparison.OrdinalIgnoreCase))
					{
						flags |= KeyUsageFlag(i);
					}
				}
			}
			return flags;
		}

		private static int KeyUsageFlag(int index)
		{
			return index == 8 ? 0x8000 : 0x80 >> index;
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
	}
}
