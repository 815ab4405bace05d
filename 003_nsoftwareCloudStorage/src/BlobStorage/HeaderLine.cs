using System;

namespace BlobStorage
{
	/// <summary>
	/// One header line parsed from a raw header text; folded continuation lines are appended to its value.
	/// </summary>
	class HeaderLine : TextPair
	{
		public void AppendValue(string text)
		{
			SetValue(GetValue() + text);
		}
	}
}
