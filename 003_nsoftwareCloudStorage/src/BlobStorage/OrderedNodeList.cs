/*
 * Keeps a DoublyLinkedList2 ordered by the long key on each node, smallest at the head; the other
 * members forward straight to the wrapped list.
 */
namespace BlobStorage
{
	internal sealed class OrderedNodeList
	{
		public DoublyLinkedList2.ListNode GetHead()
		{
			return list.GetHead();
		}
	
		public bool IsEmpty()
		{
			return list.IsEmpty();
		}

		/// <summary>
		/// Walks back from the tail to the last node whose key is below d and inserts after it,
		/// else at the head. For example, keys 1,3,5 with d=4 lands between 3 and 5, and a key
		/// equal to existing ones goes before them.
		/// </summary>
		public DoublyLinkedList2.ListNode InsertOrdered(long d, object e)
		{
			DoublyLinkedList2.ListNode t;

			t = list.GetTail();
			while (t != null) {
				long u = (long)t.key;
				if (u < d) break;
				t = t.previous;
			}

			DoublyLinkedList2.ListNode x;
			x = null;
			if (t == null) {
				x = list.IsEmpty() ? list.Append(e) : list.InsertBefore(list.GetHead(), e);
			} else {
				x = list.InsertAfter(t, e);
			}
			x.key = d;
			return x;
		}

		public object RemoveNode(DoublyLinkedList2.ListNode d)
		{
			return list.RemoveNode(d);
		}

		public void TrimTo(DoublyLinkedList2.ListNode d)
		{
			list.RemoveUntil(d);
		}

		public void ReplaceNode(DoublyLinkedList2.ListNode d, DoublyLinkedList2.ListNode e)
		{
			list.ReplaceNode(d, e);
		}

		public void Clear()
		{
			list.Clear();
		}

		public ObjectList ToList()
		{
			return list.ToList();
		}
		
		private DoublyLinkedList2 list = new DoublyLinkedList2();
	}
}
