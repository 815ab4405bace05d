using System;

namespace BlobStorage
{
	/// <summary>
	/// One X.509 extension as DER structure (RFC 5280): extnID, critical, extnValue. The certificate code
	/// reaches the fields as ExtnId / ExtnValue / Critical, the request code as t / qay / q; the async code
	/// calls the class Extension (Extension.cs) and the fields ExtensionId / ExtensionValue / Critical.
	/// </summary>
	internal sealed class ExtensionEntry
	{
		internal sealed class OidField
		{
			private string oid = "";
			public string Value { get { return this.oid; } set { this.oid = value ?? ""; } }
			public string K { get { return this.oid; } set { this.oid = value ?? ""; } }
			public string Oid { get { return this.oid; } set { this.oid = value ?? ""; } }
		}

		internal sealed class OctetsField
		{
			private byte[] data = new byte[0];
			public byte[] Data { get { return this.data; } set { this.data = value ?? new byte[0]; } }
			public byte[] Y { get { return this.data; } set { this.data = value ?? new byte[0]; } }
			// the names CertificateBuilder uses
			public byte[] Content { get { return this.data; } set { this.data = value ?? new byte[0]; } }
		}

		// the critical flag: p / Value, and its BOOLEAN content Y
		internal sealed class CriticalField
		{
			public bool p;
			public byte[] Y = new byte[0];
			public bool Value { get { return this.p; } set { this.p = value; this.Y = value ? new byte[] { 255 } : new byte[0]; } }
			// the names CertificateBuilder uses
			public bool IsPresent { get { return this.p; } set { this.p = value; } }
			public byte[] Content { get { return this.Y; } set { this.Y = value ?? new byte[0]; } }
		}

		public readonly OidField ExtnId = new OidField();
		public readonly OctetsField ExtnValue = new OctetsField();
		public readonly CriticalField Critical = new CriticalField();

		public OidField t { get { return this.ExtnId; } }
		public OctetsField qay { get { return this.ExtnValue; } }
		public CriticalField q { get { return this.Critical; } }
		public OidField ExtensionId { get { return this.ExtnId; } }
		// the names CertificateBuilder uses
		public OidField extnId { get { return this.ExtnId; } }
		public OctetsField extnValue { get { return this.ExtnValue; } }
		public CriticalField critical { get { return this.Critical; } }
		public OctetsField ExtensionValue { get { return this.ExtnValue; } }

		public ExtensionEntry()
		{
		}

		public byte[] Encode()
		{
			Asn1Detector writer = new Asn1Detector();
			writer.BeginSequence();
			writer.WriteOid(this.ExtnId.Value);
			if (this.Critical.p)
			{
				writer.AddValue(new byte[] { 255 }, 1);
			}
			writer.WriteOctetString(this.ExtnValue.Data);
			writer.EndSequence();
			return writer.GetEncoded();
		}

		public void Decode(byte[] data)
		{
			Asn1Detector reader = new Asn1Detector(data);
			reader.Decode();
			this.ExtnId.Value = reader.QC();
			this.Critical.Value = false;
			if (reader.Qw() == 1)
			{
				byte[] flag = reader.QT();
				this.Critical.Value = flag.Length > 0 && flag[0] != 0;
			}
			this.ExtnValue.Data = reader.QT();
		}

		// ---- the certificate of an entry CertificateBuilder.SortByChainOrder orders
		public ChainLink N = null;
}
}
