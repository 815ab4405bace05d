using System;

namespace BlobStorage
{
	/// <summary>
	/// An AlgorithmIdentifier (RFC 5280): the algorithm's OID and its parameters (NULL unless taken out),
	/// as a signature or a hash names it. The async code calls it SignOptions (SignOptions.cs); the OID is
	/// reached as AlgorithmId / g / Algorithm / algorithm, the parameters as N / parameters.
	/// </summary>
	internal sealed class SigningOptions
	{
		internal sealed class AlgorithmOid
		{
			private string oid = "";

			public string Value
			{
				get { return this.oid; }
				set { this.oid = value ?? ""; }
			}

			public string K
			{
				get { return this.oid; }
				set { this.oid = value ?? ""; }
			}

			public string Oid
			{
				get { return this.oid; }
				set { this.oid = value ?? ""; }
			}
		}

		internal sealed class AlgorithmParameters
		{
			private bool present = true;
			private byte[] encoded = new byte[] { 0x05, 0x00 };

			public void S(bool value) { this.present = value; }
			public void SetPresent(bool value) { this.present = value; }
			public bool IsPresent() { return this.present; }

			public byte[] Encoded
			{
				get { return this.encoded; }
				set { this.encoded = value ?? new byte[] { 0x05, 0x00 }; }
			}
		}

		public readonly AlgorithmOid AlgorithmId = new AlgorithmOid();
		public readonly AlgorithmParameters N = new AlgorithmParameters();

		public AlgorithmOid g { get { return this.AlgorithmId; } }
		public AlgorithmOid Algorithm { get { return this.AlgorithmId; } }
		public AlgorithmOid algorithm { get { return this.AlgorithmId; } }
		public AlgorithmParameters parameters { get { return this.N; } }

		public SigningOptions()
		{
		}

		public byte[] Encode()
		{
			Asn1Detector writer = new Asn1Detector();
			writer.BeginSequence();
			writer.WriteOid(this.AlgorithmId.Value);
			if (this.N.IsPresent())
			{
				writer.AddEncoded(this.N.Encoded);
			}
			writer.EndSequence();
			return writer.GetEncoded();
		}

		public void Decode(byte[] data)
		{
			this.DecodeAt(data, 0);
		}

		// the AlgorithmIdentifier at offset
		public void DecodeAt(byte[] data, int offset)
		{
			Asn1Detector reader = new Asn1Detector(Asn1Detector.ElementAt(data, offset));
			reader.Decode();
			this.AlgorithmId.Value = reader.QC();
			if (reader.Qw() >= 0)
			{
				this.N.Encoded = reader.L().GetEncoded();
				this.N.S(true);
			}
			else
			{
				this.N.S(false);
			}
		}

		public void Load(byte[] data, int offset)
		{
			this.DecodeAt(data, offset);
		}
	}
}
