namespace BlobStorage
{
	/// <summary>
	/// The transport below a TLS connection: it writes records to the socket, takes decrypted data and
	/// hears of the handshake end, errors and close.
	/// </summary>
	internal abstract class IDataSink
	{
		// handshake finished (or failed)
		public abstract void NE();

		// an error of the connection
		public abstract void NF(MailProtocolException error);

		// application data was sent (mode 2: the plain bytes, mode 3: null)
		public abstract void NK(byte[] sent);

		// the connection is closed
		public abstract void NN(bool closed);

		// let pending events run while the handshake is in progress
		public abstract void Ni();

		// decrypted data; returns how many bytes were taken
		public abstract int OE(byte[] data, int offset, int count);

		// bytes to write to the peer
		public abstract void Ol(byte[] data, int offset, int count, int mode, int total);
	}
}
