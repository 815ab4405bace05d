/*
 * Holds a text key, an integer length and a slot index, where the slot reads -1 until SetSlot is
 * called. Reset restores that empty state, and Duplicate returns a shallow copy that shares the
 * key buffer.
 */
namespace BlobStorage
{
    internal sealed class KeyedSlot
    {

        public KeyedSlot()
        {
            Reset();
        }

        public KeyedSlot(string key, int length)
        {
            // Reset runs first so that the slot starts at -1 and the key buffer is empty before
            // the key and length are set.
            Reset();
            SetKey(key);
            SetLength(length);
        }
        private int slot;

        private int length;

        private TextBuffer key = new TextBuffer();

        public void Reset()
        {
            slot = -1;
            length = 0;
            key.Clear();
        }

        public void CopyTo(TextBuffer target)
        {
            // Clearing first makes target hold only this key, not the key appended to its old
            // text.
            target.Clear();
            target.Append(key.GetValue(), key.GetLength());
        }

        public string GetKey()
        {
            return key.GetValue();
        }

        public void SetKey(string str)
        {
            key.SetValue(str);
        }

        public int GetSlot()
        {
            return slot;
        }

        public void SetSlot(int value)
        {
            slot = value;
        }

        public int GetLength()
        {
            return length;
        }

        public void SetLength(int value)
        {
            length = value;
        }

        public object Duplicate()
        {
            return MemberwiseClone();
        }
    }

}
