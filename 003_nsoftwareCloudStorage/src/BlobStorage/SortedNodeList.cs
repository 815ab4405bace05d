using System;
using BlobStorage;

namespace BlobStorage
{
	internal sealed class SortedNodeList
	{
        // access head node of internal list
        public DoublyLinkedList.Node getHead()
        {
            return list.getHead();
        }

        public bool IsEmpty()
        {
            return list.isEmpty();
        }
		// insert ordered by key
		public DoublyLinkedList.Node InsertSorted(long key, System.Object o)
		{
			// find the node before which to insert
			DoublyLinkedList.Node oldGuy = list.getTail();
			while (oldGuy != null)  // search the entire list
			{
				long sn = (long)(oldGuy.Key);
				if (sn < key)
					break;
				oldGuy = oldGuy.Next;
			}

			DoublyLinkedList.Node sortedGuy = null;
			if (oldGuy == null)     // no smaller key in list or list is empty
				sortedGuy = list.isEmpty() ? list.preInsert(o) : list.postInsert(list.getHead(), o);
			else                    // we're in the middle of the list
				sortedGuy = list.preInsert(oldGuy, o);

			// Key is unboxed as long when searching, so every node must get its key through this
			// method.
			sortedGuy.Key = key;
			return sortedGuy;
		}

		public System.Object deletePacket(DoublyLinkedList.Node packet)
		{
			return list.Remove(packet);
		}

		public void deleteRest(DoublyLinkedList.Node packet)
		{
			list.RemoveUIE(packet);
		}

		public void removeFromHeadTo(DoublyLinkedList.Node packet, DoublyLinkedList.Node guy)
		{
			list.RemoveAddAfter(packet, guy);
		}

		public void Clear()
		{
			list.Clear();
		}

		public ObjectList2 ToList()
		{
			return list.ToList();
		}

		private DoublyLinkedList list = new DoublyLinkedList();
	}

}
