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

		// MimeMessage: a part's content coded from the stream ptn into the stream pto
		public IStreamAdapter ptn;
		public IStreamAdapter pto;

		private byte[] ReadSource()
		{
			System.IO.MemoryStream data = new System.IO.MemoryStream();
			byte[] buffer = new byte[65536];
			int count;
			while ((count = ptn.Read(buffer)) > 0) data.Write(buffer, 0, count);
			return data.ToArray();
		}

		private void WriteTarget(byte[] data)
		{
			if (data.Length > 0) pto.Ou(data, 0, data.Length);
		}

		// quoted-printable (RFC 2045) decoding; an invalid escape is kept as it is when ignoreInvalid, else an error
		public void ad(bool ignoreInvalid)
		{
			byte[] data = ReadSource();
			System.IO.MemoryStream result = new System.IO.MemoryStream();
			for (int i = 0; i < data.Length; i++)
			{
				byte b = data[i];
				if (b != '=') { result.WriteByte(b); continue; }
				if (i + 2 < data.Length && Uri.IsHexDigit((char)data[i + 1]) && Uri.IsHexDigit((char)data[i + 2]))
				{
					result.WriteByte(Convert.ToByte(((char)data[i + 1]).ToString() + (char)data[i + 2], 16));
					i += 2;
					continue;
				}
				int j = i + 1;
				while (j < data.Length && (data[j] == ' ' || data[j] == '\t')) j++;
				if (j >= data.Length) { i = j; continue; }
				if (data[j] == '\r' || data[j] == '\n')
				{
					// soft line break
					if (data[j] == '\r' && j + 1 < data.Length && data[j + 1] == '\n') j++;
					i = j;
					continue;
				}
				if (!ignoreInvalid) throw new MailProtocolException(305, "Invalid quoted-printable encoding.");
				result.WriteByte(b);
			}
			WriteTarget(result.ToArray());
		}

		// base64 decoding (line breaks and other characters outside the alphabet are skipped)
		public void Ty()
		{
			StringBuilder text = new StringBuilder();
			foreach (byte b in ReadSource())
			{
				if ((b >= 'A' && b <= 'Z') || (b >= 'a' && b <= 'z') || (b >= '0' && b <= '9') || b == '+' || b == '/') text.Append((char)b);
			}
			while (text.Length % 4 != 0) text.Append('=');
			WriteTarget(Convert.FromBase64String(text.ToString()));
		}

		// uuencoded content: U reads it and skips up to the "begin" line, Td decodes the lines up to "end"
		private string[] uuLines = new string[0];
		private int uuLine = 0;

		public void U()
		{
			uuLines = Encoding.ASCII.GetString(ReadSource()).Replace("\r\n", "\n").Split('\n');
			uuLine = 0;
			while (uuLine < uuLines.Length && !uuLines[uuLine].StartsWith("begin", StringComparison.Ordinal)) uuLine++;
			if (uuLine < uuLines.Length) uuLine++;
			else uuLine = 0;
		}

		public void Td()
		{
			System.IO.MemoryStream result = new System.IO.MemoryStream();
			for (; uuLine < uuLines.Length; uuLine++)
			{
				string line = uuLines[uuLine];
				if (line.StartsWith("end", StringComparison.Ordinal)) break;
				if (line.Length == 0) continue;
				int length = (line[0] - ' ') & 63;
				int pos = 1;
				while (length > 0)
				{
					int[] c = new int[4];
					for (int k = 0; k < 4; k++) c[k] = pos + k < line.Length ? (line[pos + k] - ' ') & 63 : 0;
					byte[] three = { (byte)((c[0] << 2) | (c[1] >> 4)), (byte)((c[1] << 4) | (c[2] >> 2)), (byte)((c[2] << 6) | c[3]) };
					result.Write(three, 0, Math.Min(3, length));
					length -= 3;
					pos += 4;
				}
			}
			WriteTarget(result.ToArray());
		}

		// quoted-printable (RFC 2045) encoding: line breaks kept, lines folded at 76 characters
		public void TG()
		{
			byte[] data = ReadSource();
			StringBuilder text = new StringBuilder();
			int lineLength = 0;
			for (int i = 0; i < data.Length; i++)
			{
				byte b = data[i];
				if (b == '\r' && i + 1 < data.Length && data[i + 1] == '\n')
				{
					text.Append("\r\n");
					lineLength = 0;
					i++;
					continue;
				}
				bool lineEnd = i + 1 == data.Length || data[i + 1] == '\r';
				string piece = (b >= 33 && b <= 126 && b != '=') || ((b == ' ' || b == '\t') && !lineEnd) ? ((char)b).ToString() : "=" + b.ToString("X2");
				if (lineLength + piece.Length > 75)
				{
					text.Append("=\r\n");
					lineLength = 0;
				}
				text.Append(piece);
				lineLength += piece.Length;
			}
			WriteTarget(Encoding.ASCII.GetBytes(text.ToString()));
		}

		// base64 encoding in lines of 76 characters
		public void TE()
		{
			WriteTarget(Encoding.ASCII.GetBytes(Convert.ToBase64String(ReadSource(), Base64FormattingOptions.InsertLineBreaks)));
		}
	}
}
