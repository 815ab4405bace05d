/*
 * Holds a value string, a prefix string and a flag, compares itself with plain or prefixed
 * strings, and renders the pair as quoted text.
 */
using System;



namespace cs220U
{
	/// <summary>
	/// Summary description for XmlAttribute.
	/// </summary>
	internal sealed class XmlAttribute : GFa
	{
		private string value; // value
		private string prefix; // prefix
		private bool flagged;
		
		/// <summary>
		/// Both fields start as empty strings, not null.
		/// </summary>
		public XmlAttribute() : this("", "")
		{
		}
		
		public XmlAttribute(string attributeValue, string attributePrefix)
		{
			value = attributeValue;
			prefix = attributePrefix;
		}
		
		public string GetValue()
		{
			return value;
		}
		
		public string GetPrefix()
		{
			return prefix;
		}
		
		public bool IsFlagged()
		{
			return flagged;
		}
		
		public void SetFlagged( bool isFlagged)
		{
			flagged = isFlagged;
		}
		
		public override bool Equals(Object other)
		{
			if (other is string)
			{
				string text = (string) other;
				// A colon after the first character selects the prefixed form, so "a:b" equals
				// prefix "a" with value "b"; otherwise only the value is compared.
				if (text.IndexOf(":", StringComparison.Ordinal) > 0)
				{
					return text.Equals(prefix + ":" + value);
				}
				else
				{
					return text.Equals(value);
				}
			}
			else
			{
				return base.Equals(other);
			}
		}
		
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
		
		public override string ToString()
		{
			aeR builder = new aeR();
			builder.Aw("");
			// The "xmlns" prefix is left out of the text; any other prefix follows a colon.
			if (!prefix.Equals("xmlns"))
			{
				builder.Aw(":" + prefix);
			}
			builder.Aw("=\"" + value + "\"");
			return builder.Y();
		}
		
		public override System.Object Clone()
		{
			// Copies the value, prefix and flag into a new instance.
			return MemberwiseClone();
		}
		
		public bool Matches(string pattern)
		{
			return GFh.Ne(value, pattern);
		}
	}
}
