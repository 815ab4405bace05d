using System;

namespace BlobStorage
{
	/// <summary>
	/// A certificate extension: its OID, DER value and critical flag (a certificate's extensions and the
	/// custom extensions a new certificate or an OCSP request is given). The async code calls it
	/// CustomExtension (CustomExtension.cs).
	/// </summary>
	internal sealed class ExtensionItem
	{
		private string oid = "";
		private byte[] value = new byte[0];
		private bool critical;

		public ExtensionItem()
		{
		}

		public ExtensionItem(string oid, byte[] value, bool critical)
		{
			this.oid = oid ?? "";
			this.value = value ?? new byte[0];
			this.critical = critical;
		}

		public string GetOid() { return this.oid; }
		public void SetOid(string value) { this.oid = value ?? ""; }
		public byte[] GetValue() { return this.value; }
		public void SetValue(byte[] value) { this.value = value ?? new byte[0]; }
		public bool IsCritical() { return this.critical; }
		public void SetCritical(bool value) { this.critical = value; }
	}
}
