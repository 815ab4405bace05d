/*
 * Keeps a growable list of ints in an array that starts with room for ten and is swapped for a
 * larger copy whenever it fills.
 */
using System;

namespace BlobStorage {
internal sealed class IntList {
  private int count = 0;
  private int[] items = null;
  public IntList() {
    Reset();
  }
  public void Reset() {
    count = 0;
    items = new int[10];
  }
  public int GetCount() {
    return count;
  }
  public int GetItem(int index) {
    return items[index];
  }
  public void Add(int value) {
    if (count == items.Length) {
      // Capacity grows by half: 10 becomes 15, then 22, and the existing items are copied across
      // before the new value is stored.
      int[] grown = new int[items.Length + items.Length / 2];
      System.Array.Copy((System.Array)(items), 0, (System.Array)(grown), 0, items.Length);
      items = grown;
    }
    items[count] = value;
    count++;
  }
}
}
