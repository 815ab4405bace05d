using System;

namespace BlobStorage
{
	/// <summary>
	/// One DER element kept whole: its tag and content (an algorithm's parameters, an attribute's value).
	/// When tag checking is on and a tag was set, Decode refuses an element of another tag. The PKCS#12
	/// reader calls it Asn1StringDecoder (Asn1StringDecoder.cs).
	/// </summary>
	internal sealed class Asn1Element
	{
		private int tag = -1;
		private byte[] content = new byte[0];
		private bool tagged = true;

		public Asn1Element()
		{
		}

		public int Tag
		{
			get { return this.tag; }
			set { this.tag = value; }
		}

		public int N
		{
			get { return this.tag; }
		}

		public byte[] Content
		{
			get { return this.content; }
			set { this.content = value ?? new byte[0]; }
		}

		public byte[] Data
		{
			get { return this.content; }
		}

		public byte[] fpj
		{
			get { return this.content; }
		}

		public byte[] Y
		{
			get { return this.content; }
		}

		public void SetTag(int value)
		{
			this.tag = value;
		}

		public void SetTagged(bool value)
		{
			this.tagged = value;
		}

		public void H(bool value)
		{
			this.SetTagged(value);
		}

		public void Decode(byte[] data)
		{
			byte[] element = Asn1Detector.ElementAt(data, 0);
			if (this.tagged && this.tag >= 0 && element[0] != this.tag)
			{
				throw new MailProtocolException(280, "Unexpected ASN.1 tag " + element[0] + " (expected " + this.tag + ").");
			}
			this.tag = element[0];
			this.content = Asn1Detector.ContentOf(element);
		}

		// an element given whole (EncodedElement: a request attribute's value)
		public void SetEncoded(byte[] data)
		{
			this.Decode(data);
		}

		public void f(byte[] data)
		{
			this.Decode(data);
		}

		public byte[] Encode()
		{
			return Asn1Detector.Tlv(this.tag < 0 ? 4 : this.tag, this.content);
		}

		public byte[] n()
		{
			return this.Encode();
		}

		public byte[] c()
		{
			return this.Encode();
		}

		// ---- CertificateBuilder: the whole element
		public OctetString GetEncoded()
		{
			return new OctetString(this.Encode());
		}
}
}
