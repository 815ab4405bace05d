/*
 * Holds one user entry as plain strings, one per field. All values start null and can be assigned
 * only from inside this assembly.
 */
namespace nsoftware.@async.CloudStorage {
	using System;

	public class SharefileUserListEventArgs : EventArgs {

		public string Id { get { return _Id; } }

		public string FirstName { get { return _FirstName; } }

		public string LastName { get { return _LastName; } }

		public string Company { get { return _Company; } }

		public string Email { get { return _Email; } }

		/// <summary>
		/// Kept as text exactly as stored and never parsed into a date type here.
		/// </summary>
		public string CreationDate { get { return _CreationDate; } }

		internal string Charset = null;
		internal string _Id = null;
		internal string _FirstName = null;
		internal string _LastName = null;
		internal string _Company = null;
		internal string _Email = null;
		internal string _CreationDate = null;

		public SharefileUserListEventArgs() {
		}
	}

}
