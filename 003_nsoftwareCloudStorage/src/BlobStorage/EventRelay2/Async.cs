/*
 * Forwards connection callbacks to the owner when it implements IChunkedUploader and otherwise
 * does nothing. Each override is a one-line hand-off, and the pairing is fixed here, e.g.
 * OnMaxDataUpdated goes to OnStreamAborted and OnStreamDataReceived goes to OnStreamEnded.
 */
using System;
using System.Threading.Tasks;

namespace BlobStorage
{
	internal sealed partial class EventRelay2 : QuicConnection
	{
		public EventRelay2(object owner, object syncRoot) :
			base(owner, syncRoot, null)
		{
			this.sink = null;
			// The sink is chosen once here, so an owner that is not an IChunkedUploader, including
			// null, leaves it null and turns every override into a no-op.
			if (owner is IChunkedUploader)
			{
				this.sink = (IChunkedUploader)owner;
			}
		}

		public override async Task CloseConnectionAsync(int code, string reason)
		{
			if (this.sink != null) await this.sink.CloseConnectionAsync(code, reason);
		}

		public override void OnCloseReceived(string address, int code, string message)
		{
			if (this.sink != null) this.sink.FireConnectionStatus(address, code, message);
		}

		public override async Task NotifyCloseAsync(int code, string message)
		{
			if (this.sink != null) await this.sink.CloseWithErrorAsync(code, message);
		}

		public override void FireError(int code, string message)
		{
			if (this.sink != null) this.sink.RaiseError(code, message);
		}

		public override void WriteLog(int level, string message, string logType)
		{
			if (this.sink != null) this.sink.LogQuic(level, message, logType);
		}

		public override void OnMaxDataUpdated(long streamId)
		{
			if (this.sink != null) this.sink.OnStreamAborted(streamId);
		}

		public override void OnStreamDataReceived(long streamId)
		{
			if (this.sink != null) this.sink.OnStreamEnded(streamId);
		}

		/// <summary>
		/// The byte range goes to the sink's ReceiveStreamDataAsync unchanged, offset and count
		/// included.
		/// </summary>
		public override async Task SendStreamChunkAsync(long streamId, byte[] data, int offset, int count)
		{
			if (this.sink != null) await this.sink.ReceiveStreamDataAsync(streamId, data, offset, count);
		}

		public override void OnStreamClosed(long streamId)
		{
			if (this.sink != null) this.sink.OnStreamClosed(streamId);
		}

		public override void OnPeerSettingReceived(string status)
		{
			if (this.sink != null) this.sink.FireSSLStatus(status);
		}

		/// <summary>
		/// The accept array is passed by reference, so a value the sink writes into it is visible
		/// to the caller after this returns.
		/// </summary>
		public override void OnHandshakeMessage(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
		{
			if (this.sink != null) this.sink.FireSSLServerAuthentication(certEncoded, certSubject, certIssuer, status, accept);
		}
	}
}
