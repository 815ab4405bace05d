/*
 * Reports transfer progress as a direction, a running byte count, a percent done and the raw bytes
 * of the text. All of these are read-only outside this assembly.
 */
namespace nsoftware.@async.CloudStorage {
	using System;

	public class SharefileTransferEventArgs : EventArgs {

		public int Direction { get { return _Direction; } }

		public long BytesTransferred { get { return _BytesTransferred; } }

		public int PercentDone { get { return _PercentDone; } }

		public byte[] TextB { get { return _TextB; } }

		/// <summary>
		/// Decodes TextB again on each read, using this instance's Charset.
		/// </summary>
		public string Text { get { return BlobStorage.TextConverter.GetString(TextB, this.Charset); } }

		internal string Charset = null;
		internal int _Direction = 0;
		internal long _BytesTransferred = 0;
		internal int _PercentDone = 0;
		internal byte[] _TextB = null;

		public SharefileTransferEventArgs() {
		}
	}
}
