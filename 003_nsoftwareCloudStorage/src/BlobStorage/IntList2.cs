/*
 * Growable list of ints: Add appends, GetAt reads by index, and Reset empties the list with
 * capacity 10. When full, Add switches to an array half again as large: 10, 15, 22.
 */
namespace BlobStorage 
{
	sealed class IntList2
	{
		private int count = 0;
		private int[] items = null;


		//Constructors

		public IntList2()
		{
			Reset();
		}

		public void Reset()
		{
			count = 0;
			items = new int[10];
		}

		public int GetCount()
		{
			return count;
		}

		public int GetAt(int index)
		{
			return items[index];
		}

		public void Add(int item)
		{
			if (count == items.Length)
			{
				int[] larger =new int[items.Length + items.Length / 2];
				Clock2.T(items, 0, larger, 0, items.Length);
				items = larger;
			}
            items[count] = item;
			count++;
		}
        //-- End of public methods
    }
}
