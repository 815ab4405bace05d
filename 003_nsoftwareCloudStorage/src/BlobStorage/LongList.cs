/*
 * Keeps a growable list of longs in an array that starts with room for ten and is swapped for a
 * larger copy whenever it fills.
 */
using System;

namespace BlobStorage {
internal sealed class LongList {
  private int count = 0;
  private long[] items = null;
  public LongList() {
    Reset();
  }
  public void Reset() {
    count = 0;
    items = new long[10];
  }
  public int GetCount() {
    return count;
  }
  public long GetItem(int index) {
    return items[index];
  }
  public void Add(long value) {
    if (count == items.Length) {
      // Capacity grows by half: 10 becomes 15, then 22, and the existing items are copied across
      // before the new value is stored.
      long[] grown = new long[items.Length + items.Length / 2];
      System.Array.Copy((System.Array)(items), 0, (System.Array)(grown), 0, items.Length);
      items = grown;
    }
    items[count] = value;
    count++;
  }
}
}
