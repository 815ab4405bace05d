using BackEnd.Tests.CloudStorage.Dropbox;

namespace BackEnd.Tests.CloudStorage.Box
{
	// The Box API stand-in, started as the Dropbox one is.
	public sealed class BoxStandIn : ProxiedApiStandIn
	{
		public BoxStandIn() : base("BoxApi") { }
	}
}
