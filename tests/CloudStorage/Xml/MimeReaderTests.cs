using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using BlobStorage;
using Xunit;

namespace BackEnd.Tests.CloudStorage.Xml
{
	// MimeReader (the MIME engine) reading a multipart body from a stream and building one.
	public class MimeReaderTests
	{
		internal sealed class Handler : IStreamHandler
		{
			public readonly List<string> Headers = new List<string>();
			public void Begin(int id) { }
			public void Handle(int id, string name) { }
			public void Handle(int id, string name, byte[] data) { Headers.Add(id + ":" + name + "=" + Encoding.ASCII.GetString(data)); }
		}

		private const string Body =
			"Content-Type: multipart/mixed; boundary=\"b-1\"\r\n" +
			"\r\n" +
			"preamble\r\n" +
			"--b-1\r\n" +
			"Content-Type: text/plain; charset=utf-8\r\n" +
			"\r\n" +
			"hello\r\nworld\r\n" +
			"--b-1\r\n" +
			"Content-Disposition: attachment; filename=\"data.bin\"\r\n" +
			"Content-Transfer-Encoding: base64\r\n" +
			"\r\n" +
			"AAEC/w==\r\n" +
			"--b-1\r\n" +
			"Content-Transfer-Encoding: quoted-printable\r\n" +
			"\r\n" +
			"caf=C3=A9 =\r\nau lait\r\n" +
			"--b-1--\r\n";

		[Fact]
		public async Task ReadsTheParts()
		{
			Handler handler = new Handler();
			MimeReader reader = new MimeReader(handler, new object());
			await reader.SetInputStreamAsync(new ByteArrayContent(Encoding.ASCII.GetBytes(Body)));

			Assert.Equal("b-1", reader.GetBoundary());
			Assert.Equal(3, reader.GetParts().Count);
			Assert.Equal("hello\r\nworld", Encoding.ASCII.GetString(await reader.GetPartBytesAsync(0)));
			Assert.Equal(new byte[] { 0, 1, 2, 255 }, await reader.GetPartBytesAsync(1));
			Assert.Equal("café au lait", Encoding.UTF8.GetString(await reader.GetPartBytesAsync(2)));
			Assert.Contains("-1:Content-Type=multipart/mixed; boundary=\"b-1\"", handler.Headers);
			Assert.Contains(handler.Headers, h => h.EndsWith(":Content-Disposition=attachment; filename=\"data.bin\"", StringComparison.Ordinal));
		}

		[Fact]
		public async Task MissingBoundaryIsAnErrorUnlessAllowed()
		{
			string cut = Body.Substring(0, Body.IndexOf("--b-1--", StringComparison.Ordinal) - 2);
			MimeReader reader = new MimeReader(null, new object());
			MailException error = await Assert.ThrowsAsync<MailException>(() => reader.SetInputStreamAsync(new ByteArrayContent(Encoding.ASCII.GetBytes(cut))));
			Assert.Equal(282, error.GetCode());

			reader = new MimeReader(null, new object());
			reader.SetAllowMissingBoundary(true);
			await reader.SetInputStreamAsync(new ByteArrayContent(Encoding.ASCII.GetBytes(cut)));
			Assert.Equal(3, reader.GetParts().Count);
		}

		[Fact]
		public async Task KeepsThePartHeadersBeforeTheContentType()
		{
			string body = "Content-Type: multipart/mixed; boundary=b-2\r\n\r\n--b-2\r\nContent-ID: <a>\r\nContent-Type: text/plain\r\n\r\nhi\r\n--b-2--\r\n";
			Handler handler = new Handler();
			MimeReader reader = new MimeReader(handler, new object());
			await reader.SetInputStreamAsync(new ByteArrayContent(Encoding.ASCII.GetBytes(body)));

			Assert.Equal("Content-ID: <a>\r\nContent-Type: text/plain\r\n", reader.GetPart(0).tq());
			Assert.Contains("0:Content-ID=<a>", handler.Headers);
		}

		[Fact]
		public async Task BuildsAMessageThatReadsBack()
		{
			MimeReader writer = new MimeReader(null, new object());
			writer.SetBoundary("xyz");
			MimePart text = new MimePart(true, writer);
			text.H("text/plain");
			text.gza = Encoding.ASCII.GetBytes("line one");
			writer.AddPart(text);
			MimePart binary = new MimePart(true, writer);
			binary.T(new ObjectList { new NameValueEntry("Content-Type", "application/octet-stream"), new NameValueEntry("Content-Transfer-Encoding", "base64") }, true, false);
			binary.gza = new byte[] { 9, 8, 7 };
			writer.AddPart(binary);
			await writer.HandleOptionAsync(new ConfigEntry2("IncludeHeaders=true"));
			await writer.SaveToBufferAsync();
			byte[] message = writer.GetOutputBytes();

			MimeReader reader = new MimeReader(null, new object());
			await reader.SetInputStreamAsync(new ByteArrayContent(message));
			Assert.Equal(2, reader.GetParts().Count);
			Assert.Equal("line one", Encoding.ASCII.GetString(await reader.GetPartBytesAsync(0)));
			Assert.Equal(new byte[] { 9, 8, 7 }, await reader.GetPartBytesAsync(1));
		}
	}
}
