using System;
using System.Collections;

namespace BlobStorage
{
	/// <summary>
	/// Growable object list: ArrayList plus the short and readable aliases its callers use.
	/// </summary>
	internal class ObjectList : ArrayList
	{
		public ObjectList()
		{
		}

		public ObjectList(int capacity) : base(capacity)
		{
		}

		public int GetCount() { return Count; }
		public int a() { return Count; }
		public object r(int index) { return this[index]; }
		public object Get(int index) { return this[index]; }
		public object ItemAt(int index) { return this[index]; }
		public void SetAt(object value, int index) { this[index] = value; }
		public void T(object value, int index) { Insert(index, value); }
		public void L(object value, int index) { this[index] = value; }
		public void Insert(object value, int index) { Insert(index, value); }
		public void T(int index) { RemoveAt(index); }
		public void m(int index) { RemoveAt(index); }
		public void RemoveItem(int index) { RemoveAt(index); }
	}
}
