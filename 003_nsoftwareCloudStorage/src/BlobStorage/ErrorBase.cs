using System;

namespace BlobStorage
{
	/// <summary>
	/// Name/value pair (headers, query parameters, error details) in the short dialect: P name, r value.
	/// </summary>
	internal class ErrorBase : TextPair
	{
		public ErrorBase()
		{
		}

		protected ErrorBase(string name, string value) : base(name, value)
		{
		}

		public string P() { return GetName(); }
		public string r() { return GetValue(); }
		public void I(string name) { SetName(name); }
		public void T(string text, int length) { SetNameAt(text, length); }
		public void V(string value) { SetValue(value); }
		public void D(string text) { AppendValue(text); }
		public void a(long value) { SetValueLong(value); }
		public void r(int value) { SetValueLength(value); }
		public int n(ErrorBase other, bool ignoreCase) { return CompareTo(other, ignoreCase); }
	}
}
