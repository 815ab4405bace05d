using System;
using System.Text;

namespace BlobStorage
{
	/// <summary>
	/// The encoder of the transport (credentials and percent-escapes): format 1 base64, run with action 2
	/// encode or 1 decode, the output wrapped at the line length asked for.
	/// </summary>
	internal sealed class CryptoStream
	{
		private int format = 1;
		private int lineLength = 76;
		private byte[] input = new byte[0];
		private byte[] output = new byte[0];

		public CryptoStream(object owner, object syncRoot)
		{
		}

		// the format: 1 base64
		public void Q(int value)
		{
			format = value;
		}

		// longest output line
		public void c(int value)
		{
			lineLength = value;
		}

		// the data
		public void n(byte[] data)
		{
			input = data ?? new byte[0];
		}

		// run: 2 encode, 1 decode
		public void XE(int action)
		{
			// TransferEngine's EncryptionKey/EncryptionIV: format 8, hexadecimal text, decoded
			if (format == 8 && action == 1)
			{
				try
				{
					output = StringUtil.FromHex(Encoding.ASCII.GetString(input).Trim());
				}
				catch (FormatException e)
				{
					throw new MailException(202, "Invalid hex data: " + e.Message);
				}
				return;
			}
			if (format != 1) throw new MailException(202, "Unsupported encoding format: " + format);
			if (action == 2)
			{
				string text = Convert.ToBase64String(input);
				if (lineLength > 0 && text.Length > lineLength)
				{
					StringBuilder wrapped = new StringBuilder();
					for (int i = 0; i < text.Length; i += lineLength)
					{
						if (i > 0) wrapped.Append("\r\n");
						wrapped.Append(text, i, Math.Min(lineLength, text.Length - i));
					}
					text = wrapped.ToString();
				}
				output = Encoding.ASCII.GetBytes(text);
			}
			else
			{
				try
				{
					output = Convert.FromBase64String(Encoding.ASCII.GetString(input));
				}
				catch (FormatException e)
				{
					throw new MailException(202, "Invalid base64 data: " + e.Message);
				}
			}
		}

		// the result
		public byte[] r()
		{
			return output;
		}

		// the byte of the two hex digits at pos
		public static byte ON(byte[] data, int pos)
		{
			return Convert.ToByte(Encoding.ASCII.GetString(data, pos, 2), 16);
		}

		// RequestSigner (s3compat): bytes base64-encoded; bytes hex-encoded (upper-case digits when upper)
		public static byte[] XR(byte[] data)
		{
			return Encoding.ASCII.GetBytes(Convert.ToBase64String(data));
		}

		public static byte[] OF(byte[] data, bool upper)
		{
			string hex = BitConverter.ToString(data).Replace("-", "");
			return Encoding.ASCII.GetBytes(upper ? hex : hex.ToLowerInvariant());
		}

		// transport (MIME: MimeHeaderCodec2): whether encoded output is folded into lines, the data, the result
		public void Xj(bool fold)
		{
			if (!fold) lineLength = 0;
		}

		public void U(byte[] data)
		{
			n(data);
		}

		public byte[] P()
		{
			return r();
		}

		// --- MimeReader's part coder: what is read from N is decoded or encoded into gzl ---
		public BodyStream N;
		public BodyStream gzl;

		private byte[] ReadAll()
		{
			System.IO.MemoryStream data = new System.IO.MemoryStream();
			byte[] buffer = new byte[65536];
			int count;
			while ((count = N.Read(buffer, 0, buffer.Length)) > 0) data.Write(buffer, 0, count);
			return data.ToArray();
		}

		private async System.Threading.Tasks.Task<byte[]> ReadAllAsync()
		{
			System.IO.MemoryStream data = new System.IO.MemoryStream();
			byte[] buffer = new byte[65536];
			int count;
			while ((count = await N.ReadAsync(buffer, 0, buffer.Length)) > 0) data.Write(buffer, 0, count);
			return data.ToArray();
		}

		private static int HexValue(byte b)
		{
			if (b >= '0' && b <= '9') return b - '0';
			if (b >= 'A' && b <= 'F') return b - 'A' + 10;
			if (b >= 'a' && b <= 'f') return b - 'a' + 10;
			return -1;
		}

		// decode quoted-printable; a bad escape is kept as it is when ignoreInvalid, else refused
		public void Xf(bool ignoreInvalid)
		{
			byte[] data = ReadAll();
			System.IO.MemoryStream result = new System.IO.MemoryStream(data.Length);
			for (int i = 0; i < data.Length; i++)
			{
				byte b = data[i];
				if (b != '=')
				{
					result.WriteByte(b);
					continue;
				}
				if (i + 2 < data.Length && data[i + 1] == '\r' && data[i + 2] == '\n') { i += 2; continue; }
				if (i + 1 < data.Length && data[i + 1] == '\n') { i += 1; continue; }
				int high = i + 1 < data.Length ? HexValue(data[i + 1]) : -1;
				int low = i + 2 < data.Length ? HexValue(data[i + 2]) : -1;
				if (high < 0 || low < 0)
				{
					if (!ignoreInvalid) throw new MailException(202, "Invalid quoted-printable data.");
					result.WriteByte(b);
					continue;
				}
				result.WriteByte((byte)(high * 16 + low));
				i += 2;
			}
			gzl.Write(result.GetBuffer(), 0, (int)result.Length);
		}

		// decode base64
		public void QM()
		{
			byte[] data;
			try
			{
				data = Convert.FromBase64String(Encoding.ASCII.GetString(ReadAll()).Replace("\r", "").Replace("\n", "").Replace(" ", "").Replace("\t", ""));
			}
			catch (FormatException e)
			{
				throw new MailException(202, "Invalid base64 data: " + e.Message);
			}
			gzl.Write(data, 0, data.Length);
		}

		// decode uuencoded data (the lines between "begin" and "end")
		public void QC()
		{
			string[] lines = Encoding.ASCII.GetString(ReadAll()).Replace("\r", "").Split('\n');
			bool inside = false;
			foreach (string line in lines)
			{
				if (!inside)
				{
					if (line.StartsWith("begin", StringComparison.Ordinal)) inside = true;
					continue;
				}
				if (line.StartsWith("end", StringComparison.Ordinal) || line.Length == 0) break;
				int count = (line[0] - 32) & 63;
				if (count == 0) continue;
				byte[] decoded = new byte[count];
				int n = 0;
				for (int i = 1; n < count && i + 3 < line.Length + 3; i += 4)
				{
					int c0 = Sextet(line, i), c1 = Sextet(line, i + 1), c2 = Sextet(line, i + 2), c3 = Sextet(line, i + 3);
					if (n < count) decoded[n++] = (byte)((c0 << 2) | (c1 >> 4));
					if (n < count) decoded[n++] = (byte)((c1 << 4) | (c2 >> 2));
					if (n < count) decoded[n++] = (byte)((c2 << 6) | c3);
				}
				gzl.Write(decoded, 0, count);
			}
		}

		private static int Sextet(string line, int i)
		{
			return i < line.Length ? (line[i] - 32) & 63 : 0;
		}

		// the decoded output is complete
		public void Cx()
		{
			gzl.Flush();
		}

		private static byte[] EncodeQuotedPrintable(byte[] data)
		{
			System.IO.MemoryStream result = new System.IO.MemoryStream(data.Length + data.Length / 8);
			int column = 0;
			for (int i = 0; i < data.Length; i++)
			{
				byte b = data[i];
				if (b == '\r' && i + 1 < data.Length && data[i + 1] == '\n')
				{
					result.WriteByte(13); result.WriteByte(10);
					column = 0;
					i++;
					continue;
				}
				bool plain = (b >= 33 && b <= 126 && b != '=') || ((b == ' ' || b == '\t') && i + 1 < data.Length && data[i + 1] != '\r');
				int width = plain ? 1 : 3;
				if (column + width > 75)
				{
					result.WriteByte((byte)'='); result.WriteByte(13); result.WriteByte(10);
					column = 0;
				}
				if (plain) result.WriteByte(b);
				else
				{
					byte[] escape = Encoding.ASCII.GetBytes("=" + b.ToString("X2"));
					result.Write(escape, 0, 3);
				}
				column += width;
			}
			return result.ToArray();
		}

		private static byte[] EncodeBase64Lines(byte[] data)
		{
			string text = Convert.ToBase64String(data);
			StringBuilder wrapped = new StringBuilder(text.Length + text.Length / 38);
			for (int i = 0; i < text.Length; i += 76)
			{
				if (i > 0) wrapped.Append("\r\n");
				wrapped.Append(text, i, Math.Min(76, text.Length - i));
			}
			return Encoding.ASCII.GetBytes(wrapped.ToString());
		}

		// encode quoted-printable
		public void CL()
		{
			byte[] data = EncodeQuotedPrintable(ReadAll());
			gzl.Write(data, 0, data.Length);
		}

		// encode base64 in lines of 76
		public void Qd()
		{
			byte[] data = EncodeBase64Lines(ReadAll());
			gzl.Write(data, 0, data.Length);
		}

		public async System.Threading.Tasks.Task Ck()
		{
			byte[] data = EncodeQuotedPrintable(await ReadAllAsync());
			await gzl.WriteAsync(data, 0, data.Length);
		}

		public async System.Threading.Tasks.Task Qx()
		{
			byte[] data = EncodeBase64Lines(await ReadAllAsync());
			await gzl.WriteAsync(data, 0, data.Length);
		}

		// the async forms of the decoders: quoted-printable, base64, uuencode and its end
		public async System.Threading.Tasks.Task XQ(bool ignoreInvalid)
		{
			await Buffered(() => Xf(ignoreInvalid));
		}

		public async System.Threading.Tasks.Task QA()
		{
			await Buffered(QM);
		}

		public async System.Threading.Tasks.Task Qb()
		{
			await Buffered(QC);
		}

		public async System.Threading.Tasks.Task CP()
		{
			await gzl.FlushAsync();
		}

		// read N to its end asynchronously, run the decoder on what was read, write its output to gzl
		private async System.Threading.Tasks.Task Buffered(Action decode)
		{
			BodyStream source = N, target = gzl;
			N = new ByteArrayContent(await ReadAllAsync());
			ByteCollector output = new ByteCollector();
			gzl = output;
			try
			{
				decode();
			}
			finally
			{
				N = source;
				gzl = target;
			}
			byte[] data = output.o();
			await gzl.WriteAsync(data, 0, data.Length);
		}
	}
}
