using System;

#nullable disable
namespace BlobStorage;

/// <summary>
/// XML Attribute
/// </summary>
/// <remarks>
/// This class represents a node attribute with a name/value pair.
/// This type is locked and cannot be changed by the user.
/// Do not instantiate directly.
/// </remarks>
internal sealed class XmlAttribute : CloneableBase
{  
  private string value;
  
  private string prefix;
  
  private bool isDefault;

  public XmlAttribute() : this("", "")
  {
  }

  /// <summary>
  ///  Instantiate the class with the specified value and prefix strings
  /// </summary>
  /// <param name="value">Value of attribute</param>
  /// <param name="prefix">Prefix of attribute</param>
  public XmlAttribute(string value, string prefix)
  {
    this.value = value;
    this.prefix = prefix;
  }

  /// <summary>
  ///  Gets the attribute value.
  /// </summary>
  /// <returns>The value of the attribute.</returns>
  public string GetValue()
  {
    return value;
  }
  
  /// <summary>
  ///  Gets the attribute prefix.
  /// </summary>
  /// <returns>The prefix of the attribute.</returns>
  public string GetNewLine()
  {
    return prefix;
  }
  
  /// <summary>
  ///  Gets the default flag of this attribute.
  /// </summary>
  /// <returns>The default flag.</returns>
  public bool IsDefault() 
  {
    return isDefault;
  }
  
  /// <summary>
  ///  Sets the default flag of this attribute.
  /// </summary>
  /// <param name="isDefault">The default flag.</param>
  public void SetDefault (bool isDefault)
  {
    this.isDefault = isDefault;
  }

  /// <summary>
  ///  Check if Attribute is equal to supplied parameter
  /// </summary>
  /// <param name="other">Value to compare (type Attribute or String)</param>
  /// <returns>True if equal false if unequal</returns>
  public override bool Equals (object other)
  {
    if (other is string)
    {
      string text = (string) other;
      
      if (text.IndexOf(":", System.StringComparison.Ordinal) > 0)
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

  /// <summary>
  ///  Return a string representation of the object
  /// </summary>
  /// <returns>The string value of the object</returns>
  public override string ToString()
  {
    HeaderWriter sb = new HeaderWriter();
    sb.pq("");
    
    if (!prefix.Equals("xmlns"))
    {
      sb.pq(":" + prefix);
    }
    
    sb.pq("=\"" + value + "\"");
    
    return sb.I();
  }

  public override Object Clone()
  {
    return MemberwiseClone();
  }

  public bool IsMatch (string text)
  {
    return StringUtil.Xd(value, text);
  }
}
