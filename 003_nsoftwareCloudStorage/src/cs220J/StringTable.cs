/*
 * Interns character ranges of a StringBuilder, so equal text returns the same String instance. It
 * uses a chained hash table whose bucket count is a power of two and doubles as it fills. Entries
 * are never removed, and the TickCount seed makes hash values differ between instances.
 */
using System;
using System.Text;

namespace cs220J
{
    /// <summary>
    /// Simple impl of canonicalizedString to produce unique Strings.
    /// this Isn't a full-blown symbol table, as it does not remove things.
    /// </summary>
    internal sealed class StringTable
    {
        internal sealed class Entry
        {
            public String Value;
            public int Hash;
            public Entry Next;

            public Entry(String value, int hash, Entry next) { Value = value; Hash = hash; Next = next; }
        }

        private Entry[] buckets;
        private int count;
        private int mask;
        private int seed;

		public StringTable()
        { 
            // The bucket index is hash & mask, so the bucket count (mask + 1) has to stay a power
            // of two.
            mask = 31; 
            buckets = new Entry[mask + 1]; 
            seed = System.Environment.TickCount; 
        }

        public String GetString(StringBuilder text, int start, int end)
        {
            int length = end - start;
            // An empty or reversed range returns "" without touching the table.
            if (length <= 0)
                return "";
            int hash = seed + length;
            hash += text[start] ^ hash << 7; for (int o = start + 1; o < end; o++)
            {
                hash += text[o] ^ hash << 7;
            }
            // These shifts fold the high bits into the low bits that the mask selects, so texts
            // differing only in early characters still spread across buckets.
            hash -= hash >> 17; hash -= hash >> 11; hash -= hash >> 5; Entry entry = buckets[hash & mask];
            for (; entry != null; entry = entry.Next)
            {
                if (entry.Hash == hash && Matches(entry.Value, text, start, end))
                {
                    return entry.Value;
                }
            }
            // A new String is allocated only on a miss.
            return Add(text.ToString(start, length), hash);
        }

        private String Add(String value, int hash)
        {
            int index = hash & mask;
            // The count is compared before it is incremented, so with mask 31 the 32nd add
            // triggers a rehash to 64 buckets.
            Entry entry = new Entry(value, hash, buckets[index]); buckets[index] = entry; if (count++ == mask)
            {
                Rehash();
            }
            return value;
        }

        private void Rehash()
        {
            int newMask = (mask << 1) + 1;
            Entry[] newBuckets = new Entry[newMask + 1]; Entry[] oldBuckets = buckets; Entry entry; Entry next; int k = 0;
            for ( ; k < oldBuckets.Length; k++)
            {
                entry = oldBuckets[k]; for (; entry != null; entry = next)
                {
                    // The stored hash is reused, so nothing is rehashed from text. Chain order
                    // reverses, which lookups tolerate because they match exactly.
                    int n = entry.Hash & newMask; next = entry.Next; entry.Next = newBuckets[n]; newBuckets[n] = entry;
                }
            }
            buckets = newBuckets; mask = newMask;
        }

        public static bool Matches(String value, StringBuilder text, int start, int end)
        {
            int length = end - start;
            // Compares the length first, then each character ordinally.
            if (!(length == value.Length)) return false; for (int n = 0; n < length; n++) { if (!(value[n] == text[start + n])) return false; } return true;
        }
    }
}
