using System;
using System.Globalization;

namespace BlobStorage
{
	/// <summary>
	/// A DER time (GeneralizedTime or UTCTime) as the OCSP response gives it, shown as UTC text.
	/// </summary>
	internal sealed class DateValue
	{
		private DateTime value;

		public DateValue()
		{
		}

		public void Decode(byte[] element)
		{
			Asn1Detector reader = new Asn1Detector(element);
			reader.Decode();
			string text = ByteSlicer.ToText(reader.GetOctets());
			string[] formats = reader.GetTag() == 0x17
				? new string[] { "yyMMddHHmmss'Z'", "yyMMddHHmm'Z'" }
				: new string[] { "yyyyMMddHHmmss'Z'", "yyyyMMddHHmmss.FFF'Z'", "yyyyMMddHHmm'Z'" };
			this.value = DateTime.ParseExact(text, formats, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
		}

		public string Format()
		{
			return this.value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		}
	}
}
