using System.Threading.Tasks;

namespace BlobStorage
{
	/// <summary>
	/// Runs what a ProxyConnection has pending while its master thread waits for the connection to end
	/// (NegotiateAsync): the error an event left is raised, the other work gets its turn.
	/// </summary>
	internal sealed class HandshakeContext
	{
		private readonly ProxyConnection owner;

		public HandshakeContext(ProxyConnection owner)
		{
			this.owner = owner;
		}

		public Task ProcessAsync()
		{
			return owner.PollAsync(0);
		}
	}
}
