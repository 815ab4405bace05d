using System;

#nullable disable
namespace BlobStorage;

/// <summary>
/// XML node.
/// </summary>
/// <remarks>
/// This class represents a generic XML node.  It provides methods 
/// that allow movement and retrieval of both the node and its attributes.
/// This type is locked and cannot be changed by the user.
/// Do not instantiate directly.
/// </remarks>
internal sealed class XPathNode : CloneableBase
{     
  private XPathNode parent;
  private XPathNode previousSibling;
  private XPathNode nextSibling;
  private XPathNode firstChild;
  private XPathNode lastChild;

  /// <summary>
  ///  The list of attributes.
  /// </summary>
  internal ObjectList Attributes;

  internal ObjectList Namespaces;
  internal ObjectList ChildList;
  internal string UserData;

  internal int Depth;

  /// <summary>
  ///  Current position.
  /// </summary>
  internal int Index;

  /// <summary>
  ///  Start position.
  /// </summary>
  internal int Position;

  internal int Weight;

  private int childCount;
  private bool isRoot;
  private QualifiedName qualifiedName;

  public XPathNode()
  {
    Attributes = new ObjectList();
    Namespaces = new ObjectList();
    qualifiedName = new QualifiedName();
    isRoot = true;
    UserData = "";
  }

  /// <summary>
  ///  Create a new node object with the specified parent node and position.
  /// </summary>
  internal XPathNode(
    XPathNode parent,
    QualifiedName name,
    ObjectList namespaces,
    ObjectList attributes,
    int depth,
    int start)
  {
    this.parent = parent;
    qualifiedName = name;
    isRoot = false;
    Namespaces = namespaces;
    Attributes = attributes;
    Depth = depth;
    Position = start;
    UserData = "";
  }

  /// <summary>
  ///  Get node label.  For element nodes this is the same as TagName.
  /// </summary>
  /// <returns>Node label.</returns>
  public string GetLocalName()
  {
    return qualifiedName.v;
  }
  
  /// <summary>
  ///  Get node tag name.  For element nodes this is the same as NodeName.
  /// </summary>
  /// <returns>Node tag name.</returns>
  public string GetRuntimeName()
  {
    return qualifiedName.H;
  }

  /// <summary>
  ///  Get the full XPath to this node.
  /// </summary>
  /// <returns>Full XPath.</returns>
  public string GetPath()
  {
    string result = "";
    if(parent != null)
    {
      result = parent.GetPath();
    }
    
    return result + "/" + GetLocalName();
  }

  /// <summary>
  ///  Get first child.
  /// </summary>
  /// <returns>First child.</returns>
  public XPathNode GetFirstChild()
  {
    return this.firstChild;
  }
  
  /// <summary>
  ///  Get next sibling.
  /// </summary>
  /// <returns>Next sibling.</returns>
  public XPathNode GetNextSibling()
  {
    return nextSibling;
  }

  /// <summary>
  ///  Get parent node.
  /// </summary>
  /// <returns>Parent.</returns>
  public XPathNode GetParent()
  {
    return parent;
  }

  /// <summary>
  ///  Get number of children.
  /// </summary>
  /// <returns>Number of children.</returns>
  public int GetChildCount()
  {
    return childCount;
  }

  /// <summary>
  ///  Get list of child nodes.
  /// </summary>
  /// <returns>List of child nodes.</returns>
  public ObjectList GetOsMajorVersion()
  {
    if(ChildList == null)
    {
      ChildList = new ObjectList(childCount);
      for(XPathNode child = this.firstChild; child != null; child = child.nextSibling)
      {
        ChildList.Add(child);
      }
    }
    
    return ChildList;    
  }

  /// <summary>
  ///  Get namespace prefix for the specified URI.
  /// </summary>
  /// <param name="uri">The namespace URI.</param>
  /// <returns>Namespace prefix.</returns>
  public string LookupNamespace (string uri)
  {
    for(int i = 0; i < Attributes.Count; i++)
    {
      XmlAttribute attribute = (XmlAttribute)Attributes[i];
      if (attribute.GetNewLine().Equals(uri) || attribute.GetValue().Equals(uri))
        return attribute.GetValue ();
    }
    
    return parent != null ? parent.LookupNamespace(uri) : "";
  }

  /// <summary>
  ///  Evaluate XPath.
  /// </summary>
  /// <param name="step">
  /// The XPath.
  /// </param>
  /// <param name="matchSelf">
  /// True to test this node itself against the step.
  /// False to search the children of this node.
  /// </param>
  /// <returns>
  /// The node that was found.  If no node was found this will be null.
  /// </returns>
  public XPathNode Select (PathStep step, bool matchSelf)
  {
    XPathNode result = null;
    string name = step.I();
    
    // XPath help: http://www.w3schools.com/xpath/xpath_syntax.asp
    
    if (name.Equals(".")) 
    {
      result = this;
    } 
    else if (name.Equals("..")) 
    {
      result = parent;
    } 
    else 
    {
      int index = 0;
      int end = 0;
      string modifier = "";

      // The XPath must be located on this node; check to see if there
      // are any modifiers being used to alter the result set (e.g. book[1])
      if ((index = name.IndexOf("[", System.StringComparison.Ordinal)) > -1) 
      {
        end = name.IndexOf("]", index, System.StringComparison.Ordinal);
        modifier = ByteSlicer.Slice(name, index + 1, end).Trim();
        name = ByteSlicer.Slice(name, 0, index).Trim();
      }
      
      // Handle namespaces
      if ((index = name.IndexOf(":", System.StringComparison.Ordinal)) > -1) 
      {
        // Namespaces following ':', e.g, ns:book
        string prefix = this.LookupNamespace(ByteSlicer.Slice(name, 0, index).Trim());
        if (prefix.Length == 0) 
        {
          return null;
        }
        
        if (!prefix.EndsWith("/", System.StringComparison.Ordinal)) 
        {
          prefix += "/";
        }
        
        name = prefix + ByteSlicer.SubstringFrom(name, index + 1).Trim();
      }
      
      // Attempt to locate the node in this node by using the 'xxx' part of 'xxx[yyy]'
      if (matchSelf && name.Length > 0 && !this.MatchesName(name)) 
      {
        // Testing this node itself (matchSelf = true), but this node
        // doesn't match; fail right away
        return null;
      }
      
      if (modifier.Length > 0 && (this.firstChild != null | matchSelf)) 
      {
        // Check the modifier
        if (IsInteger(modifier)) 
        {
          // e.g. book[1]  (integer)
          index = ParseInteger(modifier);
          if ((this.firstChild == null & matchSelf)) 
          {
            // Without children only the first position can match.
            if (index != 1)
            {
              return null;
            }
          }
          else
          {
            if (index < 1 || index > childCount) 
            {
              // Out of bounds integer search, e.g. book[500]
              return null;
            }
            
            if (!matchSelf) 
            {
              if (name.Length == 0) 
              {
                result = (XPathNode)this.GetOsMajorVersion()[index - 1];
              }
              else 
              {
                // e.g. book[5]
                result = this.firstChild;
                for (; result != null; result = result.nextSibling) 
                {
                  if (result.MatchesName(name)) 
                  {
                    index--;
                  }
                  
                  if (index == 0) 
                  {
                    break;
                  }
                }
              }
            }
            else if(index != 1)
            {
              return null;
            }
          }
        } 
        else if (modifier.StartsWith("@", System.StringComparison.Ordinal)) 
        {
          // Attribute - e.g. author[@private]
          string attributeName = "";
          string attributeValue = null;
          
          if ((index = modifier.IndexOf("=", 1, System.StringComparison.Ordinal)) > 1)
          {            
            // href[@class="editing"]
            attributeName = ByteSlicer.Slice(modifier, 1, index).Trim();
            index++;
            
            end = modifier.Length - 1;
            
            // If quotes used, skip it.
            char quote = modifier[end];
            if (quote == '"' || quote == '\'') 
            {
              while (index < end && modifier[index] == quote) 
              {
                index++;
              }
            }

            quote = modifier[end];
            if (quote == '"' || quote == '\'') 
            {
              while (end >= index && modifier[end] == quote) 
              {
                end--;
              }
            }            

            attributeValue = ByteSlicer.Slice(modifier, index, end + 1).Trim();
          } 
          else 
          {
            // href[@class]
            attributeName = ByteSlicer.SubstringFrom(modifier, 1).Trim();
          }
          
          if (!matchSelf) 
          {
            result = this.firstChild;
            for (; result != null; result = result.nextSibling) 
            {
              if (result.MatchesName(name) && result.HasAttributeValue(attributeName, attributeValue)) 
              {
                break;
              }
            }
          }
          else if(!this.HasAttributeValue(attributeName, attributeValue))
          {
            return null;
          }
        } 
        else if (modifier.StartsWith("last()", System.StringComparison.Ordinal))
        {
          // Last child matching 'book'
          end = 0;

          // If there's a minus, find the next xx of last()-xx
          if ((index = modifier.IndexOf("-", System.StringComparison.Ordinal)) > -1) 
          {
            string offsetText = ByteSlicer.SubstringFrom(modifier, index + 1).Trim();
            
            if (IsInteger(offsetText)) 
            {
              end = ParseInteger(offsetText);
            }
            else
            {
              // Not a valid number
              return null;
            }
          }
          
          result = lastChild;
          for (; result != null; result = result.previousSibling) 
          {
            if (result.MatchesName(name)) 
            {
              if (end == 0) 
              {
                break;
              }
              
              end--;
            }
          }
        }
        else
        {
          // Unknown modifier
          return null;
        }
      } 
      else 
      {
        // Without a modifier, find the first matching node (that matches
        // what is being searched for)
        if(!matchSelf)
        {
          result = this.firstChild;
          for(; result != null; result = result.nextSibling) 
          {
            if(result.MatchesName(name)) 
            {
              break;
            }
          }
        }         
      }
    }
    
    // If only a subsearch was done, save the result in this node
    if(matchSelf)
    {
      result = this;
    }
    
    if(step.c() && result != null)
    {
      return result.Select(step, false);
    }
    else
    {
      return result;
    }
  }

  /// <summary>
  ///  Check if node matches the supplied name.
  /// </summary>
  /// <param name="nodeName">
  /// Node name.
  /// </param>
  /// <returns>
  /// True if node matches supplied name, false otherwise.
  /// </returns>
  public bool MatchesName (string nodeName)
  {
    if (nodeName.Length == 0 || nodeName.Equals("*")) 
    {
      return true;
    } 
    else 
    {
      return qualifiedName.a(nodeName);
    }
  }

  /// <summary>
  ///  Check if the string contains an integer.
  /// </summary>
  /// <param name="text">
  /// Input string.
  /// </param>
  /// <returns>
  /// True if integer, false otherwise.
  /// </returns>
  private static bool IsInteger (string text)
  {
    for (int i = 0; i < text.Length; i++) 
    {
      if (!char.IsDigit(text[i]))
      {
        return false;
      }
    }
    
    return true;
  }

  /// <summary>
  ///  Parse integer.
  /// </summary>
  /// <param name="text">
  /// String to parse.
  /// </param>
  /// <returns>
  /// The integer from the supplied string.
  /// </returns>
  private static int ParseInteger (string text)
  {
    int value = 0;
    for (int i = 0; i < text.Length; i++) 
    {
      value = value * 10 + (text[i] - '0');
    }
    
    return value;
  }

  /// <summary>
  ///  Check if the supplied attribute name/value pair matches this node.
  /// </summary>
  /// <param name="attributeName">
  /// The attribute name to check against.  Names can have namespaces,
  /// so this could also contain something like 'ns:href', where
  /// ns is a defined namespace.
  /// </param>
  /// <param name="attributeValue">
  /// The attribute value to check against; null matches any value
  /// (e.g. href[@class]).
  /// </param>
  /// <returns>
  /// True if attributes are found in this node that match, false otherwise.
  /// </returns>
  public bool HasAttributeValue (string attributeName, string attributeValue)
  {
    string prefix = "";
    int colon = attributeName.IndexOf(":", System.StringComparison.Ordinal);
    
    if (!(colon < 0))
    {
      // Namespace - e.g. linguist:blah
      prefix = ByteSlicer.Slice(attributeName, 0, colon);
      attributeName = ByteSlicer.SubstringFrom(attributeName, colon + 1);
    }
    
    int i = 0;
    while (i < Namespaces.Count) 
    {
      NamespaceDeclaration declaration = (NamespaceDeclaration)Namespaces[i];
      
      if (!(prefix.Length > 0 && !declaration.B().Equals(prefix))) 
      {
        if ((declaration.P().Equals(attributeName) && (attributeValue == null || declaration.c().Equals(attributeValue))))
        {
          return true;
        }
      }
      
      i++;
    }
    
    return false;
  }

  /// <summary>
  ///  Add child to this node.
  /// </summary>
  /// <param name="child">The child node to append.</param>
  public void AppendChild (XPathNode child)
  {
    child.parent = this;
    this.InsertAfter(lastChild, child);
  }

  /// <summary>
  ///  Add child to this node after the specified node.
  ///  If the node is null, makes it the first child.
  /// </summary>
  /// <param name="previous">
  /// The node to append the child to.
  /// </param>
  /// <param name="child">The child node to append.</param>
  private void InsertAfter (XPathNode previous, XPathNode child)
  {
    childCount++;
    
    if((!(this.firstChild != null && lastChild != null))
      || previous == null)
    {
      InsertFirst(child);
    }
    else
    {
      XPathNode next = previous.nextSibling;
      previous.nextSibling = child;
      child.previousSibling = previous;
      child.nextSibling = next;
      if(next == null)
      {
        lastChild = child;
      }
      
      ChildList = null;
    }
  }
 
  /// <summary>
  ///  Insert a child at the start of the list.
  /// </summary>
  /// <param name="child">The child node to insert.</param>
  private void InsertFirst (XPathNode child)
  {
    XPathNode first = this.firstChild;
    if(first == null)
    {
      lastChild = child;
      this.firstChild = child;
      child.nextSibling = null;
      child.previousSibling = null;
    }
    else
    {
      child.nextSibling = this.firstChild;
      this.firstChild.previousSibling = child;
      this.firstChild = child;
    }
    
    ChildList = null;
  }

  /// <summary>
  ///  Remove the specified child node.
  /// </summary>
  /// <param name="child">The child to remove.</param>
  public void RemoveChild (XPathNode child)
  {
    if (child.parent != this) return;
    
    // Fix node count
    childCount--;

    XPathNode previous = child.previousSibling;
    XPathNode next = child.nextSibling;
    if(previous == null)
    {
      this.firstChild = next;
    }
    else
    {
      previous.nextSibling = next;
    }
    if(next == null)
    {
      lastChild = previous;
    }
    else
    {
      next.previousSibling = previous;
    }
    ChildList = null;
  }

  /// <summary>
  ///  Find the first child matching the specified name.
  /// </summary>
  /// <param name="nodeName">The name.</param>
  /// <returns>The child found, or null.</returns>
  public XPathNode FindChild (string nodeName)
  {
    for(XPathNode child = this.firstChild; child != null; child = child.nextSibling)
    {
      if(child.MatchesName(nodeName))
        return child;
    }
    
    return null;
  }

  /// <summary>
  ///  Get child node at specified index.
  /// </summary>
  /// <param name="index">The index.</param>
  /// <returns>The child at the index, or null.</returns>
  public XPathNode ItemAt (int index)
  {
    XPathNode child = this.firstChild;
    for(; index-- > 0 && child != null; child = child.nextSibling);
    
    return child;
  }

  /// <summary>
  ///  Remove all children, detaching them from this node.
  /// </summary>
  public void RemoveAllChildren()
  {
    for (XPathNode child = this.firstChild; child != null; child = child.nextSibling)
    {
      child.parent = null;
    }
    
    this.firstChild = null;
    lastChild = null;
    ChildList = null;
    childCount = 0;
  }

  /// <summary>
  ///  Get user data.
  /// </summary>
  /// <returns>String.</returns>
  public string GetUserData()
  {
    return UserData.ToString();
  }
  
  public void SetUserData(string value)
  {
    UserData=value;
  }

  /// <summary>
  ///  Shallow copies the node. This method is ONLY for the internal use,
  ///  and SHOULD NOT be called by user code.
  /// </summary>
  public override Object Clone()
  {
    return MemberwiseClone();
  }
}
