namespace BlobStorage
{
	/// <summary>
	/// Doubly linked list whose head and tail are kept in step: both are null when it is empty, and
	/// both are the same node when it holds one item.
	/// </summary>
	internal sealed class DoublyLinkedList2
	{
		public ListNode GetHead()
		{
			return head;
		}

	/**
	* Returns last node
	*/
		public ListNode GetTail()
		{
			return tail;
		}

	/**
	* Returns true if empty
	*/
		public bool IsEmpty()
		{
			return head == null;
		}

	/**
	* Adds to end (append)
	*/
		public ListNode Append(object d)
		{
			// A null tail marks an empty list, so the first node becomes both head and tail.
			if (tail == null) {
				head = new ListNode(d);

				tail = head;
				return head;
			}
			else
				return this.InsertAfter(tail, d);
		}

	/**
	* Inserts a new node just before the given node
	*/
		public ListNode InsertBefore(ListNode d, object e)
		{
			ListNode f;
			f = new ListNode(e);

			// A new head has no previous node to relink, so only the old head's back link and the
			// head field change.
			if (d == head) {
				if (head == tail) {
					head = f;
					head.next = tail;
					tail.previous = head;
				}
				else
				{
					head.previous = f;
					f.next = head;
					head = f;
				}
			}
			else
			{
				// d is not the head here, so d.previous is non-null and can be relinked.
				ListNode k = d.previous;
				f.next = d;
				d.previous = f;
				k.next = f;
				f.previous = k;
			}
			return f;
		}

	/**
	* Inserts a new node just after the given node
	*/
		public ListNode InsertAfter(ListNode d, object e)
		{
			ListNode f;
			f = new ListNode(e);

			if (d == tail) {
				if (head == tail) {
					tail = f;
					head.next = tail;
					tail.previous = head;
				}
				else
				{
					tail.next = f;
					f.previous = tail;
					tail = f;
				}
			}
			else
			{
				// d is not the tail here, so d.next is non-null and can be relinked.
				ListNode k = d.next;
				d.next = f;
				f.previous = d;
				f.next = k;
				k.previous = f;
			}
			return f;
		}

	/**
	* remove node - assumed to be part of this
	* meant to simulate iterator.remove().
	*/
		public object RemoveNode(ListNode d)
		{
			if (d == head) {
				head = head.next;
				if (head == null)
		  tail = null;
				else
		  head.previous = null;
			}
			else if (d == tail) {
				tail = d.previous;
				if (tail == null)
		  head = null;
				else
		  tail.next = null;
			}
			else
			{
				ListNode k = d.previous;
				ListNode m = d.next;
				k.next = m;
				m.previous = k;
			}
			// The removed node's links are cleared so that a stale reference to it cannot walk
			// back into the list.
			d.previous = d.next = null;
			return d.value;
		}

	/***
	* Removes the nodes from the head up to, but not including, the given node
	*/
		public void RemoveUntil(ListNode d)
		{
			// If d is not in the list, every node is removed and the list ends empty.
			while (head != null && head != d)
		RemoveNode(head);
		}

	/***
	* Unlinks the nodes from d through e from this list
	*/
		public void ReplaceNode(ListNode d, ListNode e)
		{
			// The nodes d through e are unlinked, but d.previous and e.next are left set, so those
			// nodes still point into the list.
			if (head == d) head = e.next;
			if (tail == e) tail = d.previous;

			if (d.previous != null) d.previous.next = e.next;
			if (e.next != null) e.next.previous = d.previous;
		}

		/// <summary>
		/// Only head and tail are dropped; the nodes keep their links to each other.
		/// </summary>
		public void Clear()
		{
			head = null;
			tail = null;
		}

	/*
	* returns a collection of all objects in this
	*/
		public ObjectList ToList()
		{
			ObjectList d;
			ListNode e;

			d = new ObjectList();
			for (e = head; e != null; e = e.next) {
				d.Add(e.value);
			}
			return d;
		}

		private ListNode head = null;
		private ListNode tail = null;

	/*
	* Node of a doubly linked list.
	*/
		internal sealed class ListNode 
		{
	/*
	* pointer to previous node in this list.
	*/
			public ListNode previous = null;
	/*
	* pointer to next node in this list.
	*/
			public ListNode next=null;
	/*
	* user-specified object
	*/
			public object value=null;
	/*
	* optional ordering key (provided by user)
	*/
			public object key=null;
			public ListNode(object d) 
			{
				value = d;
			}
		}
	}
}
