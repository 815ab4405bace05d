using System;
using System.Text;

namespace BlobStorage
{
	/// <summary>
	/// Encoder/decoder of the MIME codecs: mode 1 base64, mode 2 the "Q" (quoted-printable) encoding of RFC 2047.
	/// </summary>
	internal sealed class Base64Coder
	{
		private int mode = 1;
		private bool folding = true;
		private byte[] input = new byte[0];
		private byte[] output = new byte[0];

		public Base64Coder(object owner, object syncRoot)
		{
		}

		// choose the coding: 1 base64, 2 Q encoding
		public void f(int codingMode) { mode = codingMode; }

		// fold long encoded output into lines
		public void av(bool fold) { folding = fold; }

		// the data to code
		public void H(byte[] data) { input = data ?? new byte[0]; }
		public void S(byte[] data) { input = data ?? new byte[0]; }

		// the coded result
		public byte[] y() { return output; }
		public byte[] P() { return output; }

		// run: 1 decode, 2 encode
		public void aa(int action)
		{
			if (action == 2) output = mode == 1 ? Encode64() : EncodeQ();
			else output = mode == 1 ? Convert.FromBase64String(Encoding.ASCII.GetString(input).Trim()) : DecodeQ();
		}

		private byte[] Encode64()
		{
			string text = Convert.ToBase64String(input, folding ? Base64FormattingOptions.InsertLineBreaks : Base64FormattingOptions.None);
			return Encoding.ASCII.GetBytes(text);
		}

		private byte[] EncodeQ()
		{
			StringBuilder text = new StringBuilder();
			foreach (byte b in input)
			{
				if (b == ' ') text.Append('_');
				else if ((b >= 'a' && b <= 'z') || (b >= 'A' && b <= 'Z') || (b >= '0' && b <= '9') || b == '!' || b == '*' || b == '+' || b == '-' || b == '/') text.Append((char)b);
				else text.Append('=').Append(b.ToString("X2"));
			}
			return Encoding.ASCII.GetBytes(text.ToString());
		}

		private byte[] DecodeQ()
		{
			System.IO.MemoryStream result = new System.IO.MemoryStream();
			for (int i = 0; i < input.Length; i++)
			{
				byte b = input[i];
				if (b == '_') result.WriteByte((byte)' ');
				else if (b == '=' && i + 2 < input.Length && Uri.IsHexDigit((char)input[i + 1]) && Uri.IsHexDigit((char)input[i + 2]))
				{
					result.WriteByte(Convert.ToByte(((char)input[i + 1]).ToString() + (char)input[i + 2], 16));
					i += 2;
				}
				else if (b == '=' && i + 1 < input.Length && (input[i + 1] == '\r' || input[i + 1] == '\n'))
				{
					// soft line break
					while (i + 1 < input.Length && (input[i + 1] == '\r' || input[i + 1] == '\n')) i++;
				}
				else result.WriteByte(b);
			}
			return result.ToArray();
		}
	
		// digest modes (f): 4 SHA-256; whether the digest is given hex-encoded
		private bool encodeDigest = true;

		public void a(bool encode) { encodeDigest = encode; }

		// compute the digest of the input (digest modes)
		public void r()
		{
			if (mode != 4) throw new MailProtocolException(202, "Unsupported hash algorithm.");
			using (System.Security.Cryptography.SHA256 sha = System.Security.Cryptography.SHA256.Create())
			{
				byte[] digest = sha.ComputeHash(input);
				output = encodeDigest ? ByteSlicer.Od(digest, false) : digest;
			}
		}
	}
}
