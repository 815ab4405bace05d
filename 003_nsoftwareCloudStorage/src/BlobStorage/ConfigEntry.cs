/*
 * Parses one setting string of the form name[qualifier]=value into its parts and converts the
 * value on demand. The constructor does all of the parsing. It splits at the first '=', strips
 * surrounding double quotes from the value and can expand backslash escapes, then moves a
 * bracketed qualifier out of the name. The getters only read stored fields, except
 * GetQualifierInt, which parses the qualifier and caches the number.
 */
using System;

namespace BlobStorage {
    #region  ConfigEntry class 

internal sealed class ConfigEntry
{
	/// <summary>
	/// Parses without escape expansion; the quotes are still stripped.
	/// </summary>
	public ConfigEntry(string sourceKey): this(sourceKey, false)
	{
	}

		#region Data members 

	private string name = "";
	private string value = "";
	private bool isFlag = false;
	/// <summary>
	/// Cache for GetQualifierInt; -1 means not parsed yet, or the last parse failed.
	/// </summary>
	private int itemIndex = -1;
	private string qualifier = "";

		#endregion Data members 
		#region Simple constructor 

	public ConfigEntry(string sourceKey, bool isXmlItem)
		{
		if (sourceKey == null || sourceKey.Length == 0)
			{
			// A null or empty key leaves an empty name and value, and the entry is not a flag.
			return;
			}

		int eqPos = sourceKey.IndexOf("=", StringComparison.Ordinal);
		if (eqPos == -1)
			{
			// Text with no '=' is a bare name and counts as a flag; its value stays empty.
			isFlag = true;
			name = sourceKey.Trim();
			}
		else
			{
			name = ByteSlicer.Slice(sourceKey, 0, eqPos).Trim();
			// A key that ends in '=' keeps an empty value.
			if (eqPos < sourceKey.Length - 1)
				{
				value = ByteSlicer.SubstringFrom(sourceKey, eqPos + 1).Trim();
				}

				#region Unbracketize (Simple) 

			// The quotes are stripped after trimming. The closing quote is dropped only when the
			// last character is a quote, so "abc loses just its opening quote.
			if (value.StartsWith("\"", StringComparison.Ordinal))
				{
				var lastPos = value.Length;
				if (value[lastPos - 1] == '"')
					{
					lastPos--;
					}
				value = ByteSlicer.Slice(value, 1, lastPos);
				if (isXmlItem)
					{
					CharBuilder buf = new CharBuilder();
					for (var i = 0; i < value.Length; i++)
						{
						// Only with isXmlItem: \r, \n and \t become CR, LF and tab, and any other
						// escaped character is passed on without its backslash. A backslash in the
						// last position is kept as it is.
						if (value[i] == '\\' && i + 1 < value.Length)
							{
							i++;
							if (value[i] == 'r')
								{
								buf.hs('\r');
								}
							else if (value[i] == 'n')
								{
								buf.hs('\n');
								}
							else if (value[i] == 't')
								{
								buf.hs('\t');
								}
							else
								{
								buf.hs(value[i]);
								}
							}
						else
							{
							buf.hs(value[i]);
							}
						}
					value = buf.r();
					}
				}
				#endregion Unbracketize (Simple) 

			}

		#region Subscript access 

		// The qualifier is cut from the parsed name. For example "Item[3]=x" gives name "Item" and
		// qualifier "3", and "A[2]B" gives name "AB".
		eqPos = name.IndexOf("[", StringComparison.Ordinal);
		if (eqPos != -1)
			{
			var rightSub = name.IndexOf("]", eqPos, StringComparison.Ordinal);
			if (rightSub < 0)
				{
				// With no closing bracket, everything after '[' becomes the qualifier.
				rightSub = name.Length;
				}
			if (rightSub != eqPos)
				{
				qualifier = ByteSlicer.Slice(name, eqPos + 1, rightSub).Trim();
				}
			name = ByteSlicer.Slice(name, 0, eqPos) + (rightSub == name.Length ? "" : ByteSlicer.SubstringFrom(name, rightSub + 1));
			}
		#endregion Subscript access 

		}

		#endregion Simple constructor 

		#region EditableArray item number 

	public int GetQualifierInt()
		{
		// Only a negative cache is parsed again, so a qualifier that fails to parse is retried on
		// every call.
		if (itemIndex < 0)
			{
			try
				{
				itemIndex = int.Parse(qualifier);
				}
			catch (Exception)
				{
				/* itemIndex remains with -1 */
				}
			}
		return itemIndex;
		}

		#endregion EditableArray item number 
		#region Access to members 
		#region Notification markers 

	public string GetQualifier()
		{
		return qualifier;
		}

	public bool IsFlag()
		{
		return isFlag;
		}

		#endregion Notification markers 
		#region Name extraction & tests 

	public bool NameEquals(string input)
		{
		return ByteSlicer.EqualsIgnoreCase(name, input);
		}

	public string GetName()
		{
		return name;
		}

		#endregion Name extraction & tests 
		#region Value extraction (string) 

	public string GetValue()
		{
		return value;
		}

		#endregion Value extraction (string) 

	/// <summary>
	/// Returns the same stored value as GetValue, after quote stripping and any escape expansion.
	/// </summary>
	public string GetRawValue()
		{
		return value;
		}

		#region Value extraction (bool) 

	/// <summary>
	/// Case-insensitive after trimming; anything other than 1/yes/true or 0/no/false throws error
	/// 202.
	/// </summary>
	public bool AsBool()
		{
		var s = value.ToLower(System.Globalization.CultureInfo.InvariantCulture).Trim();
		if (s.Equals("1") || s.Equals("yes") || s.Equals("true"))
			{
			return true;
			}
		if (s.Equals("0") || s.Equals("no") || s.Equals("false"))
			{
			return false;
			}
		throw new MailProtocolException(202, "Error parsing boolean value \"" + name + "\": [" + value + "]");
		}

		#endregion Value extraction (bool) 
		#region Value extraction (int) 

	/// <summary>
	/// The boolean words map to 1 and 0 first. A "0x" prefix is read as hex and cast to int;
	/// otherwise decimal. Any parse failure is rethrown as error 202.
	/// </summary>
	public int AsInt()
		{
		var s = value.ToLower(System.Globalization.CultureInfo.InvariantCulture).Trim();
		if (s.Equals("1") || s.Equals("yes") || s.Equals("true"))
			{
			return 1;
			}
		if (s.Equals("0") || s.Equals("no") || s.Equals("false"))
			{
			return 0;
			}
		try
			{
			if (s.StartsWith("0x", StringComparison.Ordinal))
				{
				return (int)ByteSlicer.ParseHex(ByteSlicer.SubstringFrom(s, 2));
				}
			return int.Parse(s);
			}
		catch (Exception)
			{
			throw new MailProtocolException(202, "Error parsing integer value \"" + name + "\": [" + value + "]");
			}
		}

		#endregion Value extraction (int) 
		#region Value extraction (Int64) 

	/// <summary>
	/// Unlike AsInt, the words yes/no/true/false are not accepted here and throw error 202.
	/// </summary>
	public Int64 AsLong()
		{
		var s = value.ToLower(System.Globalization.CultureInfo.InvariantCulture).Trim();
		try
			{
			if (s.StartsWith("0x", StringComparison.Ordinal))
				{
				return ByteSlicer.ParseHex(ByteSlicer.SubstringFrom(s, 2));
				}
			return Int64.Parse(s);
			}
		catch (Exception)
			{
			throw new MailProtocolException(202, "Error parsing long value \"" + name + "\": [" + value + "]");
			}
		}
		#endregion Value extraction (Int64) 

		#endregion Access to members 
	}

	#endregion  ConfigEntry class 

}
