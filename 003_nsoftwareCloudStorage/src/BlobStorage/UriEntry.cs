using System;

namespace BlobStorage
{
	/// <summary>
	/// A general name of a certificate (RFC 5280): its text and its context tag (1 e-mail, 2 DNS,
	/// 6 URI, 7 IP address, 8 registered ID). The certificate's access locations are of this type.
	/// </summary>
	internal sealed class UriEntry
	{
		public string t = "";
		private int tag = 0x86;

		public UriEntry()
		{
		}

		public UriEntry(string value)
		{
			this.t = value;
		}

		public string Value
		{
			get { return this.t; }
			set { this.t = value ?? ""; }
		}

		public void SetTag(int value)
		{
			this.tag = value;
		}

		// DER of the general name: [tag] IMPLICIT with the IP address's octets or the text's bytes
		public byte[] Encode()
		{
			byte[] content;
			System.Net.IPAddress address;
			if ((this.tag & 0x1F) == 7 && System.Net.IPAddress.TryParse(this.t, out address))
			{
				content = address.GetAddressBytes();
			}
			else if ((this.tag & 0x1F) == 8)
			{
				content = System.Security.Cryptography.CryptoConfig.EncodeOID(this.t);
				content = ByteSlicer.T(content, 2, content.Length - 2);
			}
			else
			{
				content = System.Text.Encoding.ASCII.GetBytes(this.t);
			}
			System.IO.MemoryStream result = new System.IO.MemoryStream();
			result.WriteByte((byte)this.tag);
			if (content.Length < 0x80)
			{
				result.WriteByte((byte)content.Length);
			}
			else
			{
				result.WriteByte(0x82);
				result.WriteByte((byte)(content.Length >> 8));
				result.WriteByte((byte)content.Length);
			}
			result.Write(content, 0, content.Length);
			return result.ToArray();
		}
	}
}
