using System;
using BlobStorage;

namespace BlobStorage
{
	/// <summary>
	/// Next points toward the head and Previous toward the tail; head.Next and tail.Previous are
	/// null, so every walk from head to tail follows Previous.
	/// </summary>
	internal sealed class DoublyLinkedList
	{
		public Node getHead()
		{
			return head;
		}
		public Node getTail()
		{
			return tail;
		}
        // return true if empty.
        public bool isEmpty()
        {
            return (head == null);
        }
		// Adds a node before the tail of the list
		public Node preInsert(System.Object o)
		{
			if (tail == null)       // case for empty list
			{
				head = new Node(o);
				tail = head;
				return head;
			}
			else
				return preInsert(tail, o);  // normal case
		}

		// Adds a node after a given node
		public Node postInsert(Node reference, System.Object o)
		{
			Node newGuy = new Node(o);

			if (reference == head)  // case for node after head
			{
				if (head == tail)  // special case - inserting after head in a single element list
				{
					head = newGuy;
					head.Previous = tail;
					tail.Next = head;
				}
				else
				{
					head.Next = newGuy;
					newGuy.Previous = head;
					head = newGuy;
				}
			}
			else            // normal case in the middle of the list
			{
				Node nextOne = reference.Next;
				newGuy.Previous = reference;
				reference.Next = newGuy;
				nextOne.Previous = newGuy;
				newGuy.Next = nextOne;
			}
			return newGuy;
		}

		// Adds a node before a given node
		public Node preInsert(Node reference, System.Object o)
		{
			Node newGuy = new Node(o);
			if (reference == tail) // case for node before tail
			{
				if (head == tail)  // special case - inserting before tail in a single element list
				{
					tail = newGuy;
					head.Previous = tail;
					tail.Next = head;
				}
				else
				{
					tail.Previous = newGuy;
					newGuy.Next = tail;
					tail = newGuy;
				}
			}
			else            // normal case in the middle of the list
			{
				Node prevOne = reference.Previous;
				reference.Previous = newGuy;
				newGuy.Next = reference;
				newGuy.Previous = prevOne;
				prevOne.Next = newGuy;
			}
			return newGuy;
		}

		// Deletes a given node from the list
		// Returns the value of the node that was deleted
		public System.Object Remove(Node reference)
		{
			if (reference == head) 				// case for removing head
			{
				head = head.Previous;
				if (head == null)   			// case for removing only element in list
					tail = null;
				else
					head.Next = null;
			}
			else if (reference == tail)			// case for removing tail
			{
				tail = reference.Next;
				if (tail == null) 				// case for removing only element in list
					head = null;
				else
					tail.Previous = null;
			}
			else								// normal case
			{
				Node prevOne = reference.Next;
				Node nextOne = reference.Previous;
				prevOne.Previous = nextOne;
				nextOne.Next = prevOne;
			}
			reference.Next = reference.Previous = null;   // dereference deleted nodes
			return reference.Value;
		}

		// Removes nodes from the head up to, but not including, a certain node
		public void RemoveUIE(Node reference)
		{
			// If reference is not in the list, every node is removed.
			while (head != null && head != reference) // the "head != null" check ends the loop if the node is not in the list
				Remove(head);
		}

		//Given List A - HEAD <-> A1 <-> A2 <-> TAIL, and List B - HEAD <-> B1 <-> B2 <-> B3 <-> TAIL.
		//  List A will then become: HEAD <-> B3 <-> A1 <-> A2 <-> TAIL.
		//  Observe, the B list does not exist anymore.
		public void RemoveAddAfter(Node referenceA, Node referenceB)
		{
			if (head == referenceA) head = referenceB.Previous;
			if (tail == referenceB) tail = referenceA.Next;

			if (referenceA.Next != null) referenceA.Next.Previous = referenceB.Previous;
			if (referenceB.Previous != null) referenceB.Previous.Next = referenceA.Next;
		}

		// Makes the list be empty
		public void Clear()
		{
			head = null;
			tail = null;
		}

		// Copies all the values, from head to tail, into a list
		public ObjectList2 ToList()
		{
			ObjectList2 returnValue = new ObjectList2();
			// Values come out in head-to-tail order.
			for (Node i = head; i != null; i = i.Previous)
			{
				returnValue.Add(i.Value);
			}
			return returnValue;
		}

		// The most basic element in a linked list
		internal sealed class Node
		{

			public Node Next = null;		// link to the node on the left side (or null)
			public Node Previous = null; 		// link to the node on the right side (or null)
			public System.Object Value = null;       // the object stored in this position
			public System.Object Key = null;       // key used for ordering

			public Node(System.Object t)
			{
				this.Value = t;
			}

		}

		// Everything in a doubly-linked list
		private Node head = null, tail = null;
	}

}
