/*
 * Carries one SSL status message, readable publicly and set only inside this assembly.
 */
namespace nsoftware.@async.CloudStorage {
	using System;

	public class SharefileSSLStatusEventArgs : EventArgs {

		public string Message { get { return _Message; } }

		internal string Charset = null;
		internal string _Message = null;

		public SharefileSSLStatusEventArgs() {
		}
	}
}
