using System;
using System.Collections.Generic;
using System.IO;

namespace BlobStorage
{
	/// <summary>
	/// DER reader and writer of the certificate code. A reader is made from bytes: at first a list of
	/// elements (read in turn with QT/k/L/QC or by index with Q/GetChild); Decode makes it the one
	/// element the bytes hold, whose children are its inner elements. A writer is made empty: elements
	/// are added in turn, constructed ones opened and closed (GetEncoded closes what is still open).
	/// </summary>
	internal sealed class Asn1Detector
	{
		private byte[] data;
		private bool single;
		private List<byte[]> items;
		private int cursor;

		private readonly List<KeyValuePair<int, MemoryStream>> open = new List<KeyValuePair<int, MemoryStream>>();
		private int ownTag = -1;

		public Asn1Detector()
		{
			this.open.Add(new KeyValuePair<int, MemoryStream>(-1, new MemoryStream()));
		}

		public Asn1Detector(byte[] data)
		{
			this.data = data ?? new byte[0];
		}

		private Asn1Detector(byte[] element, bool single)
		{
			this.data = element;
			this.single = single;
		}

		// ---- reading

		// the bytes hold one element: its inner elements become the children
		public void Decode()
		{
			if (!this.single)
			{
				this.data = ElementAt(this.data, 0);
				this.single = true;
				this.items = null;
				this.cursor = 0;
			}
		}

		public void DecodeInner()
		{
			this.Decode();
		}

		public byte[] Encoded
		{
			get { return this.GetEncoded(); }
		}

		public int GetChildCount()
		{
			return this.Items().Count;
		}

		public Asn1Detector GetChild(int index)
		{
			List<byte[]> list = this.Items();
			if (index < 0 || index >= list.Count)
			{
				throw new MailProtocolException(280, "ASN.1 element " + index + " not found.");
			}
			return new Asn1Detector(list[index], true);
		}

		public Asn1Detector Q(int index)
		{
			return this.GetChild(index);
		}

		// the first child with this tag, or null
		public Asn1Detector FindTagged(int tag)
		{
			foreach (byte[] item in this.Items())
			{
				if (item[0] == tag)
				{
					return new Asn1Detector(item, true);
				}
			}
			return null;
		}

		public int GetTag()
		{
			return this.Element()[0];
		}

		// the content of the element
		public byte[] GetOctets()
		{
			return ContentOf(this.Element());
		}

		// the content of the element, as a list of elements to read
		public Asn1Detector GetContent()
		{
			return new Asn1Detector(ContentOf(this.Element()));
		}

		public int ReadInt()
		{
			return ToInt(ContentOf(this.Element()));
		}

		public string ReadOid()
		{
			return DecodeOid(ContentOf(this.Element()));
		}

		// the bits of a BIT STRING (without the unused-bits count)
		public byte[] GetBitString()
		{
			byte[] content = ContentOf(this.Element());
			return content.Length == 0 ? content : ByteSlicer.T(content, 1, content.Length - 1);
		}

		// reading in turn: the next element's content, integer, tag (-1 at the end), element, OID
		public byte[] QT()
		{
			return ContentOf(this.Next());
		}

		public int k()
		{
			return ToInt(ContentOf(this.Next()));
		}

		public int Qw()
		{
			List<byte[]> list = this.Items();
			return this.cursor < list.Count ? list[this.cursor][0] : -1;
		}

		public Asn1Detector L()
		{
			return new Asn1Detector(this.Next(), true);
		}

		public string QC()
		{
			return DecodeOid(ContentOf(this.Next()));
		}

		// whether the bytes are one whole DER element (strict: nothing after it)
		public static bool IsAsn1(byte[] data, bool strict)
		{
			try
			{
				if (data == null || data.Length < 2)
				{
					return false;
				}
				byte[] element = ElementAt(data, 0);
				if (strict && element.Length != data.Length)
				{
					return false;
				}
				if ((element[0] & 0x20) != 0)
				{
					Split(ContentOf(element));
				}
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public static bool Qw(byte[] data)
		{
			return IsAsn1(data, true);
		}

		private byte[] Element()
		{
			if (this.single)
			{
				return this.data;
			}
			return ElementAt(this.data, 0);
		}

		private List<byte[]> Items()
		{
			if (this.items == null)
			{
				this.items = Split(this.single ? ContentOf(this.data) : this.data);
			}
			return this.items;
		}

		private byte[] Next()
		{
			List<byte[]> list = this.Items();
			if (this.cursor >= list.Count)
			{
				throw new MailProtocolException(280, "Unexpected end of ASN.1 data.");
			}
			return list[this.cursor++];
		}

		// ---- writing

		public void BeginSequence()
		{
			this.BeginContext(0x30);
		}

		public void EndSequence()
		{
			this.EndContext();
		}

		public void BeginContext(int tag)
		{
			this.open.Add(new KeyValuePair<int, MemoryStream>(tag, new MemoryStream()));
		}

		public void EndContext()
		{
			if (this.open.Count > 1)
			{
				KeyValuePair<int, MemoryStream> top = this.open[this.open.Count - 1];
				this.open.RemoveAt(this.open.Count - 1);
				this.AddEncoded(Tlv(top.Key, top.Value.ToArray()));
			}
		}

		public void AddEncoded(byte[] encoded)
		{
			MemoryStream current = this.open[this.open.Count - 1].Value;
			current.Write(encoded, 0, encoded.Length);
		}

		public void AddChild(Asn1Detector child)
		{
			this.AddEncoded(child.GetEncoded());
		}

		public void Append(Asn1Detector child)
		{
			this.AddChild(child);
		}

		public void AddValue(byte[] content, int tag)
		{
			this.AddEncoded(Tlv(tag, content));
		}

		public void AddBytes(byte[] content, int tag)
		{
			this.AddValue(content, tag);
		}

		public void H(byte[] content, int tag)
		{
			this.AddValue(content, tag);
		}

		// a BIT STRING (or a bit string under another tag) with no unused bits
		public void AddBits(byte[] bits, int tag)
		{
			byte[] content = new byte[bits.Length + 1];
			Array.Copy(bits, 0, content, 1, bits.Length);
			this.AddValue(content, tag);
		}

		public void AddInteger(byte[] value)
		{
			this.AddValue(value == null || value.Length == 0 ? new byte[] { 0 } : value, 2);
		}

		// text under a tag: an OID (6) is encoded as one, other tags take the UTF-8 bytes
		public void AddString(string value, int tag)
		{
			this.AddValue(tag == 6 ? EncodeOid(value) : System.Text.Encoding.UTF8.GetBytes(value), tag);
		}

		public void WriteOid(string oid)
		{
			this.AddString(oid, 6);
		}

		public void WriteOctetString(byte[] value)
		{
			this.AddValue(value, 4);
		}

		// the whole output gets this tag
		public void SetTag(int tag)
		{
			this.ownTag = tag;
		}

		// what was written so far becomes one SEQUENCE
		public void WrapSequence()
		{
			MemoryStream current = this.open[this.open.Count - 1].Value;
			byte[] content = current.ToArray();
			current.SetLength(0);
			this.AddEncoded(Tlv(0x30, content));
		}

		// the encoding: a reader's bytes; a writer's output, open elements closed
		public byte[] GetEncoded()
		{
			if (this.data != null)
			{
				return this.data;
			}
			while (this.open.Count > 1)
			{
				this.EndContext();
			}
			byte[] content = this.open[0].Value.ToArray();
			return this.ownTag >= 0 ? Tlv(this.ownTag, content) : content;
		}

		public byte[] Qx()
		{
			return this.GetEncoded();
		}

		// ---- DER

		internal static byte[] Tlv(int tag, byte[] content)
		{
			MemoryStream result = new MemoryStream();
			result.WriteByte((byte)tag);
			int length = content.Length;
			if (length < 0x80)
			{
				result.WriteByte((byte)length);
			}
			else
			{
				int count = length > 0xFFFFFF ? 4 : (length > 0xFFFF ? 3 : (length > 0xFF ? 2 : 1));
				result.WriteByte((byte)(0x80 | count));
				for (int i = count - 1; i >= 0; i--)
				{
					result.WriteByte((byte)(length >> (8 * i)));
				}
			}
			result.Write(content, 0, content.Length);
			return result.ToArray();
		}

		private static int HeaderLength(byte[] data, int offset, out int length)
		{
			if (offset + 2 > data.Length)
			{
				throw new MailProtocolException(280, "Bad ASN.1 data.");
			}
			int first = data[offset + 1];
			if ((first & 0x80) == 0)
			{
				length = first;
				return 2;
			}
			int count = first & 0x7F;
			if (count == 0 || count > 4 || offset + 2 + count > data.Length)
			{
				throw new MailProtocolException(280, "Bad ASN.1 length.");
			}
			length = 0;
			for (int i = 0; i < count; i++)
			{
				length = (length << 8) | data[offset + 2 + i];
			}
			return 2 + count;
		}

		internal static byte[] ElementAt(byte[] data, int offset)
		{
			int length;
			int header = HeaderLength(data, offset, out length);
			if (length < 0 || offset + header + length > data.Length)
			{
				throw new MailProtocolException(280, "Bad ASN.1 length.");
			}
			return ByteSlicer.T(data, offset, header + length);
		}

		internal static byte[] ContentOf(byte[] element)
		{
			int length;
			int header = HeaderLength(element, 0, out length);
			return ByteSlicer.T(element, header, length);
		}

		internal static List<byte[]> Split(byte[] data)
		{
			List<byte[]> result = new List<byte[]>();
			int offset = 0;
			while (offset < data.Length)
			{
				byte[] element = ElementAt(data, offset);
				result.Add(element);
				offset += element.Length;
			}
			return result;
		}

		private static int ToInt(byte[] content)
		{
			int value = content.Length > 0 && (content[0] & 0x80) != 0 ? -1 : 0;
			foreach (byte b in content)
			{
				value = (value << 8) | b;
			}
			return value;
		}

		internal static byte[] EncodeOid(string oid)
		{
			byte[] encoded = System.Security.Cryptography.CryptoConfig.EncodeOID(oid);
			return ContentOf(encoded);
		}

		internal static string DecodeOid(byte[] content)
		{
			System.Text.StringBuilder text = new System.Text.StringBuilder();
			long value = 0;
			for (int i = 0; i < content.Length; i++)
			{
				value = (value << 7) | (long)(content[i] & 0x7F);
				if ((content[i] & 0x80) == 0)
				{
					if (text.Length == 0)
					{
						long first = Math.Min(value / 40, 2);
						text.Append(first).Append('.').Append(value - first * 40);
					}
					else
					{
						text.Append('.').Append(value);
					}
					value = 0;
				}
			}
			return text.ToString();
		}
	}
}
