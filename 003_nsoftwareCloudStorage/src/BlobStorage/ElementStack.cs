using System;

namespace BlobStorage
{
    // the stack of the elements an XML writer has open; index 0 is the innermost (current) element
    internal sealed class ElementStack
    {
        private ObjectList items = new ObjectList();

        public bool IsEmpty()
        {
            return items.Count == 0;
        }
        public bool a()
        {
            return IsEmpty();
        }
        public int GetCount()
        {
            return items.Count;
        }
        public int r()
        {
            return GetCount();
        }
        public void Clear()
        {
            items.Clear();
        }
        public void D()
        {
            Clear();
        }
        public void Push(OpenElement g)
        {
            items.Add(g);
        }
        public void I(AttributeSet g)
        {
            items.Add(g);
        }
        public object Peek()
        {
            if (items.Count == 0) return null;
            return items[items.Count - 1];
        }
        public object V()
        {
            return Peek();
        }
        public void Pop()
        {
            if (items.Count > 0) items.RemoveAt(items.Count - 1);
        }
        public void I()
        {
            Pop();
        }
        // the element g levels below the current one
        public object GetAt(int g)
        {
            return items[items.Count - 1 - g];
        }
        public object V(int g)
        {
            return GetAt(g);
        }
    }
}
