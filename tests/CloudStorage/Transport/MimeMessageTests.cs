using System;
using System.Text;
using BlobStorage;
using Xunit;

namespace BackEnd.Tests.CloudStorage.Transport
{
	// The multipart body the Box engine (BoxApiClient2) builds with MimeMessage for its uploads, and the
	// transfer encodings a part's body goes through.
	public class MimeMessageTests
	{
		private static MimePart2 Part(string headers, int encoding, byte[] content)
		{
			MimePart2 part = new MimePart2();
			part.SetEncodingIndex(encoding);
			part.ParseHeaders(headers);
			part.SetContent(content);
			return part;
		}

		[Fact]
		public void MultipartFormBodyHoldsEachPartWithItsHeadersAndEncoding()
		{
			MimeMessage multipart = new MimeMessage(null, new object());
			multipart.ClearMessage();
			multipart.GetParts().Add(Part("Content-Disposition: form-data; name=\"attributes\"\r\nContent-Type: application/json\r\n", 4, Encoding.ASCII.GetBytes("{\"name\":\"a.txt\"}")));
			byte[] data = new byte[300];
			for (int i = 0; i < data.Length; i++) data[i] = (byte)i;
			multipart.GetParts().Add(Part("Content-Disposition: form-data; name=\"b64\"\r\n", 2, data));
			multipart.GetParts().Add(Part("Content-Disposition: form-data; name=\"qp\"\r\n", 1, Encoding.GetEncoding("ISO-8859-1").GetBytes("caf\u00e9=ok")));
			multipart.WriteMessageToMemory();

			string boundary = multipart.GetBoundary();
			Assert.False(string.IsNullOrEmpty(boundary));
			string body = Encoding.GetEncoding("ISO-8859-1").GetString(multipart.GetBodyBytes());
			string[] sections = body.Split(new[] { "--" + boundary }, StringSplitOptions.None);
			Assert.Equal(5, sections.Length);
			Assert.Contains("name=\"attributes\"", sections[1]);
			Assert.Contains("\r\n\r\n{\"name\":\"a.txt\"}\r\n", sections[1]);
			string b64 = sections[2].Substring(sections[2].IndexOf("\r\n\r\n", StringComparison.Ordinal) + 4).Trim();
			Assert.Equal(data, Convert.FromBase64String(b64.Replace("\r\n", "")));
			Assert.Contains("caf=E9=3Dok", sections[3]);
			Assert.StartsWith("--", sections[4]);
		}
	}
}
