/*
 * A name and value pair for one metadata item; the request class keeps these in its metadata list,
 * sends each as an x-ms-meta- header and rebuilds the list from response headers. Clone builds a
 * fresh entry from the current name and value, so the copy shares no buffers.
 */
using System;

namespace BlobStorage
{
    internal sealed class MetadataEntry : System.ICloneable
    {
        private TextBuffer name = new TextBuffer();
        private TextBuffer value = new TextBuffer();

        public MetadataEntry()
        {
        }

        public MetadataEntry(string entryName, string entryValue)
        {
            name.k(entryName);
            value.k(entryValue);
        }

        public string GetName()
        {
            return name.n();
        }

        public void SetName(string text)
        {
            name.k(text);
        }

        public string GetValue()
        {
            return value.n();
        }

        public void SetValue(string text)
        {
            value.k(text);
        }

        public object Clone()
        {
            return new MetadataEntry(GetName(), GetValue());
        }

    }
}
