using System;
using System.Text;
using BlobStorage;
using Xunit;

namespace BackEnd.Tests.CloudStorage.Box
{
	// The multipart/form-data body Box's small upload sends (BoxApiClient2.UploadMultipart builds it with MimeMessage:
	// an "attributes" JSON part and the file part, both unencoded, written to memory).
	public class BoxMultipartTests
	{
		static MimeMessage UploadBody(byte[] content)
		{
			MimeMessage multipart = new MimeMessage(null, new object());
			multipart.ClearMessage();
			MimePart2 attributesPart = new MimePart2();
			attributesPart.SetEncodingIndex(4);
			attributesPart.ParseHeaders("Content-Disposition: form-data; name=\"attributes\"\r\nContent-Type: application/json\r\n");
			attributesPart.SetContent(Encoding.UTF8.GetBytes("{\"name\":\"a.txt\",\"parent\":{\"id\":\"0\"}}"));
			multipart.GetParts().Add(attributesPart);
			MimePart2 filePart = new MimePart2();
			filePart.Content = content;
			filePart.SetEncodingIndex(4);
			filePart.ParseHeaders("Content-Disposition: form-data; name=\"file\"; filename=\"a.txt\"\r\nContent-Type: application/octet-stream\r\n");
			multipart.GetParts().Add(filePart);
			multipart.WriteMessageToMemory();
			return multipart;
		}

		[Fact]
		public void TheUploadBodyHoldsEachPartBetweenItsBoundaries()
		{
			byte[] content = new byte[300];
			for (int i = 0; i < content.Length; i++) content[i] = (byte)i;
			MimeMessage multipart = UploadBody(content);
			string boundary = multipart.GetBoundary();
			Assert.NotEqual("", boundary);
			string body = Encoding.GetEncoding("ISO-8859-1").GetString(multipart.GetBodyBytes());

			string[] parts = body.Split(new[] { "--" + boundary }, StringSplitOptions.None);
			Assert.Equal(4, parts.Length);
			Assert.StartsWith("--", parts[3]);
			Assert.Contains("Content-Disposition: form-data; name=\"attributes\"\r\nContent-Type: application/json\r\n\r\n{\"name\":\"a.txt\",\"parent\":{\"id\":\"0\"}}\r\n", parts[1]);
			int start = parts[2].IndexOf("\r\n\r\n", StringComparison.Ordinal) + 4;
			Assert.Contains("filename=\"a.txt\"", parts[2].Substring(0, start));
			Assert.Equal(Encoding.GetEncoding("ISO-8859-1").GetString(content) + "\r\n", parts[2].Substring(start));
		}
	}
}
