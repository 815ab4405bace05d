using System;
using System.Collections;

namespace BlobStorage
{
	/// <summary>
	/// Growable object list of the ObjectList2 dialect (V set, D insert, n remove, W get).
	/// </summary>
	internal class ObjectList2 : ObjectList
	{
		public ObjectList2()
		{
		}

		public ObjectList2(int capacity) : base(capacity)
		{
		}

		public object GetItem(int index) { return this[index]; }
		public object W(int index) { return this[index]; }
		public int Size() { return Count; }
		public bool G() { return Count == 0; }
		public void V(object value, int index) { this[index] = value; }
		public void D(object value, int index) { Insert(index, value); }
		public void InsertAt(object value, int index) { Insert(index, value); }
		public void n(int index) { RemoveAt(index); }
		public void k(object value) { Remove(value); }
	}
}
