using System;
using System.Security.Cryptography;

namespace BlobStorage 
{
	/// <summary>
	/// Name/value pair.
	/// </summary>
    class TextPair : ICloneable
    {
        // ---------------------- Private Fields
		private TextBuffer name = new TextBuffer();
		private TextBuffer value = new TextBuffer();
		//-- End of private fields

		//-- Constructors
		public TextPair()
		{
		}

		/// <summary>
		/// This constructor creates a new pair and sets the name and value parameters.
		/// </summary>
		/// <param name = "name"></param>
		/// <param name = "value"></param>
		public TextPair(String name, String value)
		{
			this.name.k(name);
			this.value.k(value);
		}
		//-- End of constructors

		//-- Methods
		/// <summary>
		/// Returns the name.
		/// </summary>
		public String GetName()
		{
			return this.name.n();
		}

		/// <summary>
		/// Sets the name.
		/// </summary>
		/// <param name = "text"> the new name</param>
		public void SetName(String text)
		{
			this.name.k(text);
		}

		public void SetNameAt(String text, int offset)
		{
			this.name.SetLeft(text, offset);
		}

		public void SetPair(String first, String second)
		{
			this.name.Replace(first, second);
		}

		/// <summary>
		/// Returns the value.
		/// </summary>
		public String GetValue()
		{
			return this.value.n();
		}
		/// <summary>
		/// Sets the value.
		/// </summary>
		public void SetValue(String text)
		{
			this.value.k(text);
		}

		/// <summary>
		/// Sets the value to the given number.
		/// </summary>
		/// <param name = "number"></param>
		public void SetValueLength(int number)
		{
			// The old value is cleared first, so the value holds only the decimal digits of
			// number.
			this.value.o();
			this.value.AppendInt(number);
		}

		public void SetValueLong(long number)
		{
			this.value.SetNumber(number);
		}


		/// <summary>
		/// MemberwiseClone would share both TextBuffers, so fresh buffers are built. Later edits to
		/// the copy then leave the original unchanged.
		/// </summary>
		public virtual Object Clone()
		{
			TextPair copy = (TextPair)MemberwiseClone();
			copy.name = new TextBuffer();
			copy.name.k(this.name.n());
			copy.value = new TextBuffer();
			copy.value.k(this.value.n());
			return copy;
		}

		internal void AppendValue(String text)
		{
			this.value.x(text);
		}

		internal int CompareTo(TextPair other, bool compareMode)
		{
			return TextPair.CompareParts(this.name.n(), this.value.n(), other.name.n(), other.value.n(), compareMode);
		}

		/// <summary>
		/// Names are compared first, and values only break ties. When compareMode is true both
		/// comparisons ignore case, so ("a","2") and ("A","1") are ordered by their values.
		/// </summary>
		internal static int CompareParts(String firstName, String firstValue, String secondName, String secondValue, bool compareMode)
		{
			int result = (compareMode) ? TextBuffer.CompareIgnoreCase(firstName, secondName) : TextBuffer.CompareOrdinal(firstName, secondName);
			return (result != 0) ? result : ((compareMode) ? TextBuffer.CompareIgnoreCase(firstValue, secondValue) : TextBuffer.CompareOrdinal(firstValue, secondValue));
		}
		//-- End of methods
    }
}
