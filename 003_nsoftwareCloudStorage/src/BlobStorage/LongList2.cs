/*
 * Growable list of longs using the same scheme as IntList2. Reset starts over with capacity 10,
 * and Add on a full list replaces the array with one half again as large (10, 15, 22, 33) before
 * storing the item. GetAt indexes the array directly.
 */
namespace BlobStorage 
{
	sealed class LongList2
	{
		private int count = 0;
		private long[] items = null;


        //Constructor
        public LongList2()
        {
            this.Reset();
        }

        public void Reset()
        {
            this.count = 0;
            this.items = new long[10];
        }

        public int GetCount()
        {
            return this.count;
        }

        public long GetAt(int index)
        {
            return this.items[index];
        }

        public void Add(long item)
        {
            if (this.count == this.items.Length)
            {
                long[] larger = new long[this.items.Length + this.items.Length / 2];
                Clock2.T(this.items, 0, larger, 0, this.items.Length);
                this.items = larger;
            }
            this.items[this.count] = item;
            this.count++;
        }
        //-- End of public methods
    }
}
