using System;

namespace BlobStorage
{
	/// <summary>
	/// A DER BIT STRING of flag bytes (the key usage extension's value): the unused trailing bits counted.
	/// </summary>
	internal sealed class Asn1BitString
	{
		public byte[] Bits = new byte[0];

		public Asn1BitString()
		{
		}

		public byte[] Encode()
		{
			int unused = 0;
			if (this.Bits.Length > 0)
			{
				byte last = this.Bits[this.Bits.Length - 1];
				while (unused < 7 && (last & (1 << unused)) == 0) unused++;
				if (last == 0) unused = 0;
			}
			byte[] content = new byte[this.Bits.Length + 1];
			content[0] = (byte)unused;
			Array.Copy(this.Bits, 0, content, 1, this.Bits.Length);
			return Asn1Detector.Tlv(3, content);
		}
	}
}
