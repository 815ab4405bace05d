using System;

namespace BlobStorage
{
	/// <summary>
	/// A request header read from a "Name: value" line; folded continuation lines are appended to its value.
	/// </summary>
	internal sealed class HeaderLine : TextPair
	{
		public void AppendValue(string text)
		{
			SetValue(GetValue() + text);
		}
	}
}
