using System;

using nsoftware.CloudStorage;
using BlobStorage;

namespace BlobStorage {
internal sealed class StringList2 {
  // get item at index, empty string when out of range or null
  public string GetItem(int index) {
    if (index < 0 || !(index < this.items.Count)) return "";
    else if (this.items[index] == null) return "";
    else return this.items[index].ToString();
  }  // GetItem(int)

  // append string onto list
  public int Add(string value) {
    this.items.Add(value);
    return 0;
  }  // Add(string)

  // append the first characters of a string onto list
  public int AddPrefix(string value, int length) {
    if (length > value.Length) length = value.Length;
    this.items.Add(ByteSlicer.Slice(value, 0, length));  // add first substring onto list
    return 0;
  }  // AddPrefix(string, int)

  public int RemoveAt(int index) {
    this.items.n(index);
    return 0;
  }  // RemoveAt(int)

  public int InsertAt(int index, string value) {
    this.items.V(value, index);
    return 0;
  }  // InsertAt(int, string)

  // get number of items
  public int GetCount() {
    return this.items.Count;
  }  // GetCount()

  public void Clear() {
    this.items.Clear();
  }  // Clear()

  // get item at index as integer, 0 when not a number
  public int GetInt(int index) {
    int result = 0;
    try {
      result = int.Parse(this.GetItem(index));
    } catch (Exception) {
      return 0;
    }
    return result;
  }  // GetInt(int)

  // get length of item at index
  public int GetLength(int index) {
    return this.GetItem(index).Length;
  }  // GetLength(int)

  public int FindIndex(string value) {
    return this.items.IndexOf(value);
  }  // FindIndex(string)

  // remove item at index when in range
  public int TryRemoveAt(int index) {
    if (index >= 0 && index < this.items.Count) {
      this.items.RemoveAt(index);
    }
    return 0;
  }  // TryRemoveAt(int)

  public string[] ToArray() {
    return (string[])this.items.ToArray(typeof(string));
  }  // ToArray()

  public override string ToString() {
    System.Text.StringBuilder text = new System.Text.StringBuilder("[");
    if (this.items.Count > 0) {
      text.Append(this.GetItem(0));
      for (int i = 1; i < this.items.Count; i++) {
        text.Append(",");
        text.Append(this.GetItem(i));
      }
    }
    text.Append("]");
    return text.ToString();
  }  // ToString()

  private ObjectList2 items = new ObjectList2();

  public StringList2() {
  }

}  // StringList2
}  // namespace BlobStorage
