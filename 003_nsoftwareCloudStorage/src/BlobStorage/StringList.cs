using System;
using System.Text;

namespace BlobStorage {
internal sealed class StringList {
  // Get item at position as a string.
  public string GetString(int position) {
    if (position < 0 || !(position < items.Count))
      return "";
    else if (items[position] == null)
      return "";
    else
      return items[position].ToString();
  }
  
  // Add a new item string to the end of the string list.
  public int AddText(string text) {
    items.Add((object)(text));
    return 0;
  }
  
  // Add a new item substring to the end of the string list.
  public int AddPrefix(string text, int length) {
    if (length > text.Length)
      length = text.Length;
    items.Add((object)(ByteSlicer.Slice(text, 0, length)));
    return 0;
  }
  
  public int DropAt(int position) {
    items.T(position);
    return 0;
  }
  
  public int InsertAt(int position, string text) {
    items.L((object)(text), position);
    return 0;
  }
  
  // Return the number of items in the list.
  public int GetCount() {
    return items.Count;
  }
  
  // Remove all items in the list.
  public void Clear() {
    items.Clear();
  }
  
  // Return item at position as an int.
  public int GetInt(int position) {
    int res = 0;
    try {
      res = int.Parse(GetString(position));
    } catch (System.Exception) {
      return 0;
    }
    return res;
  }
  
  // Return length of item at position.
  public int GetLengthAt(int position) {
    return GetString(position).Length;
  }
  
  // Return position of text. Return -1 if not found.
  public int IndexOf(string text) {
    return items.IndexOf((object)(text));
  }
  
  // If index is between 0 and length-1, remove the specified item
  // from the string list.
  public int RemoveAt(int index) {
    if (index >= 0 && index < items.Count) {
      items.RemoveAt(index);
    }
    return 0;
  }
  
  // An array of strings.
  private ObjectList items = new ObjectList();
  // return the items in the string list as an array
  // of strings.
  public string[] ToArray() {
    return items.ToArray(typeof(string)) as string[];
  }
  
  public override string ToString() {
    StringBuilder builder = new StringBuilder("[");
    if (items.Count > 0) {
      builder.Append(GetString(0));
      for (int i = 1; i < items.Count; i++) {
        builder.Append(",");
        builder.Append(GetString(i));
      }
    }
    builder.Append("]");
    return builder.ToString();
  }
}
}
