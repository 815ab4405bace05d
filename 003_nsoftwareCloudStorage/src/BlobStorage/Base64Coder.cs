using System;
using System.IO;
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
		public void SetMode(int codingMode) { mode = codingMode; }

		// fold long encoded output into lines
		public void SetFolding(bool fold) { folding = fold; }

		// the data to code
		public void SetInput(byte[] data) { input = data ?? new byte[0]; }

		// the coded result
		public byte[] GetOutput() { return output; }

		// run: 1 decode, 2 encode
		public void Run(int action)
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
	
		// digest modes (SetMode): 4 SHA-256; whether the digest is given hex-encoded
		private bool encodeDigest = true;

		public void SetEncodeDigest(bool encode) { encodeDigest = encode; }

		// compute the digest of the input (digest modes)
		public void ComputeDigest()
		{
			if (mode != 4) throw new MailProtocolException(202, "Unsupported hash algorithm.");
			using (System.Security.Cryptography.SHA256 sha = System.Security.Cryptography.SHA256.Create())
			{
				byte[] digest = sha.ComputeHash(input);
				output = encodeDigest ? ByteSlicer.Base64Encode(digest, false) : digest;
			}
		}

		// transport (MIME: MimeMessage): stream coding of a part's body, from InputStream to OutputStream
		public IStreamAdapter InputStream { get; set; }
		public IStreamAdapter OutputStream { get; set; }

		private bool uuencoded = false;

		// quoted-printable decoding; invalid escapes are kept as they are when asked to
		public void DecodeQuotedPrintable(bool ignoreInvalid)
		{
			byte[] data = ReadAll();
			MemoryStream result = new MemoryStream();
			for (int i = 0; i < data.Length; i++)
			{
				byte b = data[i];
				if (b != '=')
				{
					result.WriteByte(b);
					continue;
				}
				if (i + 2 < data.Length && Uri.IsHexDigit((char)data[i + 1]) && Uri.IsHexDigit((char)data[i + 2]))
				{
					result.WriteByte(Convert.ToByte(((char)data[i + 1]).ToString() + (char)data[i + 2], 16));
					i += 2;
				}
				else if (i + 1 < data.Length && (data[i + 1] == '\r' || data[i + 1] == '\n'))
				{
					if (data[i + 1] == '\r' && i + 2 < data.Length && data[i + 2] == '\n') i++;
					i++;
				}
				else if (i + 1 >= data.Length)
				{
				}
				else if (ignoreInvalid)
				{
					result.WriteByte(b);
				}
				else
				{
					throw new MailProtocolException(305, "Invalid quoted-printable encoding.");
				}
			}
			WriteAll(result.ToArray());
		}

		// base64 decoding
		public void DecodeBase64()
		{
			string text = Encoding.ASCII.GetString(ReadAll());
			StringBuilder clean = new StringBuilder(text.Length);
			foreach (char c in text)
			{
				if (!char.IsWhiteSpace(c)) clean.Append(c);
			}
			try
			{
				WriteAll(Convert.FromBase64String(clean.ToString()));
			}
			catch (FormatException)
			{
				throw new MailProtocolException(305, "Invalid base64 encoding.");
			}
		}

		// uuencoding: UseUuencoding() chooses it, DecodeUuencoded() decodes
		public void UseUuencoding()
		{
			uuencoded = true;
		}

		public void DecodeUuencoded()
		{
			if (!uuencoded) throw new MailProtocolException(202, "Unsupported encoding.");
			string[] lines = Encoding.ASCII.GetString(ReadAll()).Replace("\r", "").Split('\n');
			MemoryStream result = new MemoryStream();
			bool inBody = false;
			foreach (string line in lines)
			{
				if (!inBody)
				{
					inBody = line.StartsWith("begin ", StringComparison.Ordinal);
					continue;
				}
				if (line == "end" || line.Length == 0) break;
				int count = (line[0] - 32) & 63;
				for (int i = 1, done = 0; done < count; i += 4)
				{
					int[] v = new int[4];
					for (int k = 0; k < 4; k++) v[k] = i + k < line.Length ? (line[i + k] - 32) & 63 : 0;
					byte[] three = { (byte)((v[0] << 2) | (v[1] >> 4)), (byte)((v[1] << 4) | (v[2] >> 2)), (byte)((v[2] << 6) | v[3]) };
					for (int k = 0; k < 3 && done < count; k++, done++) result.WriteByte(three[k]);
				}
			}
			uuencoded = false;
			WriteAll(result.ToArray());
		}

		// quoted-printable encoding, lines of at most 76 characters
		public void EncodeQuotedPrintable()
		{
			byte[] data = ReadAll();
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
				bool last = i + 1 >= data.Length || data[i + 1] == '\r';
				string piece = (b >= 33 && b <= 126 && b != '=') || ((b == ' ' || b == '\t') && !last) ? ((char)b).ToString() : "=" + b.ToString("X2");
				if (lineLength + piece.Length > 75)
				{
					text.Append("=\r\n");
					lineLength = 0;
				}
				text.Append(piece);
				lineLength += piece.Length;
			}
			WriteAll(Encoding.ASCII.GetBytes(text.ToString()));
		}

		// base64 encoding, lines of 76 characters
		public void EncodeBase64()
		{
			string text = Convert.ToBase64String(ReadAll(), Base64FormattingOptions.InsertLineBreaks);
			WriteAll(Encoding.ASCII.GetBytes(text));
		}

		private byte[] ReadAll()
		{
			MemoryStream data = new MemoryStream();
			byte[] buffer = new byte[65536];
			int count;
			while ((count = InputStream.Read(buffer)) > 0) data.Write(buffer, 0, count);
			return data.ToArray();
		}

		private void WriteAll(byte[] data)
		{
			OutputStream.Write(data, 0, data.Length);
		}
	}
}
