using System;

namespace BlobStorage
{
	/// <summary>
	/// The async code's DER reader and writer (OCSP requests and responses, extensions, PKCS#8 and
	/// PKCS#12 parameters): the names it calls, over the DER reader and writer Asn1Detector. A reader
	/// made from bytes is a list of elements until ParseSequence makes it the one element they hold;
	/// an element from GetChild reads its own value when primitive, else its children in turn.
	/// </summary>
	internal sealed class SignatureWriter
	{
		private Asn1Detector node;
		private bool element;

		public SignatureWriter()
		{
			this.node = new Asn1Detector();
		}

		public SignatureWriter(byte[] data)
		{
			this.node = new Asn1Detector(data);
		}

		private SignatureWriter(Asn1Detector node, bool element)
		{
			this.node = node;
			this.element = element;
		}

		// ---- reading

		public void ParseSequence()
		{
			this.node.Decode();
			this.element = true;
		}

		public void ParseContents()
		{
			this.ParseSequence();
		}

		public byte[] Data
		{
			get { return this.node.GetEncoded(); }
		}

		public int GetChildCount()
		{
			return this.node.GetChildCount();
		}

		public SignatureWriter GetChild(int index)
		{
			return new SignatureWriter(this.node.GetChild(index), true);
		}

		public SignatureWriter T(int index)
		{
			return this.GetChild(index);
		}

		public SignatureWriter FindTag(int tag)
		{
			Asn1Detector found = this.node.FindTagged(tag);
			return found == null ? null : new SignatureWriter(found, true);
		}

		public int GetTag()
		{
			return this.node.GetTag();
		}

		// the element's content, and the content as a list of elements
		public byte[] GetContent()
		{
			return this.node.GetOctets();
		}

		public SignatureWriter Unwrap()
		{
			return new SignatureWriter(this.node.GetContent(), false);
		}

		public byte[] GetBitString()
		{
			return this.node.GetBitString();
		}

		private bool IsPrimitive()
		{
			return this.element && (this.node.GetTag() & 0x20) == 0;
		}

		// a primitive element's own value, else the next element's
		public int GetInt()
		{
			return this.IsPrimitive() ? this.node.ReadInt() : this.node.k();
		}

		public string GetOid()
		{
			return this.IsPrimitive() ? this.node.ReadOid() : this.node.QC();
		}

		public byte[] GetBytes()
		{
			return this.IsPrimitive() ? this.node.GetOctets() : this.node.QT();
		}

		// reading in turn
		public byte[] o() { return this.node.QT(); }
		public int W() { return this.node.k(); }
		public int TP() { return this.node.Qw(); }
		public int PeekTag() { return this.node.Qw(); }
		public string Ta() { return this.node.QC(); }
		public SignatureWriter G() { return new SignatureWriter(this.node.L(), true); }
		public SignatureWriter Next() { return this.G(); }

		public static bool IsAsn1(byte[] data) { return Asn1Detector.IsAsn1(data, true); }
		public static bool Ty(byte[] data) { return Asn1Detector.IsAsn1(data, true); }
		public static bool aK(byte[] data, bool strict) { return Asn1Detector.IsAsn1(data, strict); }

		// ---- writing

		// start again, with a SEQUENCE open
		public void Reset()
		{
			this.node = new Asn1Detector();
			this.element = false;
			this.node.BeginSequence();
		}

		public void BeginSequence() { this.node.BeginSequence(); }
		public void EndSequence() { this.node.EndSequence(); }
		public void BeginTag(int tag) { this.node.BeginContext(tag); }
		public void EndTag() { this.node.EndContext(); }
		public void BeginContext(int tag) { this.node.BeginContext(tag); }
		public void EndContext() { this.node.EndContext(); }
		public void Q(int tag) { this.node.SetTag(tag); }
		public void Tn() { this.node.WrapSequence(); }

		public void WriteRaw(byte[] encoded) { this.node.AddEncoded(encoded); }
		public void AddChild(SignatureWriter child) { this.node.AddEncoded(child.ToArray()); }
		public void TE(SignatureWriter child) { this.AddChild(child); }

		public void SetOid(string oid) { this.node.WriteOid(oid); }
		public void SetValue(byte[] value) { this.node.WriteOctetString(value); }
		public void WriteOctetString(byte[] value) { this.node.WriteOctetString(value); }
		public void J(byte[] value) { this.node.WriteOctetString(value); }

		public void WriteBytes(byte[] value, int tag) { this.node.AddValue(value, tag); }
		public void WritePrimitive(byte[] value, int tag) { this.node.AddValue(value, tag); }
		public void AddTagged(byte[] value, int tag) { this.node.AddValue(value, tag); }
		public void f(byte[] value, int tag) { this.node.AddValue(value, tag); }
		public void W(byte[] value, int tag) { this.node.AddValue(value, tag); }
		public void d(string value, int tag) { this.node.AddString(value, tag); }

		public void WriteBits(byte[] bits, int tag) { this.node.AddBits(bits, tag); }
		public void WriteBitString(byte[] bits, int tag) { this.node.AddBits(bits, tag); }

		public void WriteInteger(byte[] value) { this.node.AddInteger(value); }
		public void WriteInteger(int value) { this.o((long)value); }
		public void U(int value) { this.o((long)value); }

		// an INTEGER of a number, in the fewest bytes
		public void o(long value)
		{
			byte[] bytes = BitConverter.GetBytes(value);
			Array.Reverse(bytes);
			int start = 0;
			while (start < bytes.Length - 1 && ((bytes[start] == 0 && (bytes[start + 1] & 0x80) == 0) || (bytes[start] == 0xFF && (bytes[start + 1] & 0x80) != 0)))
			{
				start++;
			}
			this.node.AddInteger(ByteSlicer.T(bytes, start, bytes.Length - start));
		}

		public byte[] ToArray() { return this.node.GetEncoded(); }
		public byte[] Tm() { return this.node.GetEncoded(); }
	
		// ---- CertStoreManager: the extensions of a certificate request: the elements written, each as
		// its DER encoding
		public ObjectList GetChildren()
		{
			Asn1Detector written = new Asn1Detector(this.ToArray());
			written.Decode();
			ObjectList children = new ObjectList();
			for (int i = 0; i < written.GetChildCount(); i++)
			{
				children.Add(written.GetChild(i).GetEncoded());
			}
			return children;
		}
	}
}
