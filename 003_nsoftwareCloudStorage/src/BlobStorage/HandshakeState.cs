namespace BlobStorage
{
	/// <summary>
	/// Where ProxyConnection's authentication exchange with a firewall stands (firewall type 8 starts it over).
	/// </summary>
	internal sealed class HandshakeState
	{
		// the step of the exchange: 0 not started
		private int step = 0;

		// start the exchange over
		public void n()
		{
			step = 0;
		}
	}
}
