using System;

namespace nsoftware.@async.CloudStorage {

	/// <summary>
	/// The event arguments passed out with the Transfer event.
	/// </summary>
	public class DropboxTransferEventArgs : System.EventArgs {

		/// <summary>
		/// The direction of the file transfer.
		/// </summary>
		public int Direction {
			get { return _Direction; }
		}
		/// <summary>
		/// Fields are internal so the raising code in this assembly fills them; subscribers get
		/// read-only properties.
		/// </summary>
		internal int _Direction = 0;

		/// <summary>
		/// The number of bytes transfered.
		/// </summary>
		public long BytesTransferred {
			get { return _BytesTransferred; }
		}
		internal long _BytesTransferred = 0;

		/// <summary>
		/// The percent completion of the transfer.
		/// </summary>
		public int PercentDone {
			get { return _PercentDone; }
		}
		internal int _PercentDone = 0;

		/// <summary>
		/// The text being transfered.
		/// </summary>
		public byte[] TextB {
			get { return _TextB; }
		}
		internal byte[] _TextB = null;

		/// <summary>
		/// The text being transfered; this property contains the same data present in <see cref="TextB" />, using the pertinent character encoding.
		/// </summary>
		public string Text {
			// Text is derived afresh from TextB and Charset on every read, so it always reflects
			// their current values.
			get { return BlobStorage.TextConverter.J(TextB, Charset); }
		}
		internal string Charset = null;

	}

}
