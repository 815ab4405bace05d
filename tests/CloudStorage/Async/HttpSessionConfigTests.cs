using System.Threading.Tasks;
using BlobStorage;
using Xunit;

namespace BackEnd.Tests.CloudStorage.Async
{
	// HttpClientSession's option handler (HttpClientSession.Options.cs) as a component sets it: the value parsed, the setting reaching
	// the request headers, and a name it does not know handed on to the base classes.
	public class HttpSessionConfigTests
	{
		[Fact]
		public async Task SettingsReachTheRequestAndUnknownNamesGoToTheBase()
		{
			HttpClientSession session = new HttpClientSession(null, new object());
			await session.ConfigureAsync("UserAgent=abc");
			await session.ConfigureAsync("UseChunkedEncoding=yes");
			Assert.Equal("True", await session.ConfigureAsync("UseChunkedEncoding"));
			Assert.Contains("User-Agent: abc\r\n", await session.U("GET", false));
			MailException error = await Assert.ThrowsAsync<MailException>(() => session.ConfigureAsync("NoSuchSetting=1"));
			Assert.Equal(202, error.GetCode());
		}
	}
}
