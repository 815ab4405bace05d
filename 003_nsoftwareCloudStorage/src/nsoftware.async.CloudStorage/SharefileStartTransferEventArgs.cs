/*
 * Event data holding only a transfer direction as an int, zero until set internally.
 */
namespace nsoftware.@async.CloudStorage {
	using System;

	public class SharefileStartTransferEventArgs : EventArgs {

		public int Direction { get { return _Direction; } }

		internal string Charset = null;
		internal int _Direction = 0;

		public SharefileStartTransferEventArgs() {
		}
	}
}
