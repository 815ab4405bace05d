using System;
namespace BlobStorage
{
    // the names on a path of the JSON document with the position (1-based) of each among its same-named siblings
    internal sealed class NameStack
    {
        private ObjectList names = new ObjectList();
        private ObjectList indexes = new ObjectList();
        public void Push(string name, int index)
        {
            names.Add(name);
            indexes.Add(index);
        }
        public void Pop()
        {
            if (names.Count == 0) return;
            names.RemoveAt(names.Count - 1);
            indexes.RemoveAt(indexes.Count - 1);
        }
        public void Clear()
        {
            names.Clear();
            indexes.Clear();
        }
        public int GetCount()
        {
            return names.Count;
        }
        public string GetName(int index)
        {
            return (string)names[index];
        }
        public int GetIndex(int index)
        {
            return (int)indexes[index];
        }
    }
}
