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
	}
}
