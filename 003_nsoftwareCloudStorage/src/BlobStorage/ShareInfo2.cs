/*
 * Holds one share's ETag, last-modified text, name, quota and a usage number, filled either from a
 * share listing or from a share's properties and stats responses. The request class stores these
 * objects in its shares list and reads them back to raise share events. Clone gives a copy with
 * its own text buffers.
 */
using System;

namespace BlobStorage
{
    internal sealed class ShareInfo2 : System.ICloneable
    {
        // holds information about a share
        private int quota = 0;
        /// <summary>
        /// Set through SetStatsType from the ShareUsage element of a stats response; stays 0 for
        /// shares that come from a listing.
        /// </summary>
        private int shareUsage = 0;
        private TextBuffer etag = new TextBuffer();
        private TextBuffer lastModified = new TextBuffer();
        private TextBuffer name = new TextBuffer();

        public ShareInfo2()
        {
            this.ResetShareInfo();
        }

        public void ResetShareInfo()
        {
            quota = 0;
            shareUsage = 0;
            etag.o();
            lastModified.o();
            name.o();
        }

        public string GetShareEtag()
        {
            return etag.n();
        }

        public void SetShareEtag(string value)
        {
            etag.k(value);
        }

        public string GetShareLastModified()
        {
            return lastModified.n();
        }

        public void SetShareLastModified(string value)
        {
            lastModified.k(value);
        }

        public string GetShareName()
        {
            return name.n();
        }

        public void SetShareName(string value)
        {
            name.k(value);
        }

        public int GetQuota()
        {
            return quota;
        }

        public void SetQuota(int value)
        {
            quota = value;
        }

        public int GetStatsType()
        {
            return shareUsage;
        }

        public void SetStatsType(int value)
        {
            shareUsage = value;
        }

        public object Clone()
        {
            // MemberwiseClone alone would leave both objects sharing the three TextBuffers, so
            // each one is replaced by a new buffer holding the same text.
            ShareInfo2 copy = (ShareInfo2)MemberwiseClone();
            copy.etag = new TextBuffer();
            copy.etag.k(etag.n());
            copy.lastModified = new TextBuffer();
            copy.lastModified.k(lastModified.n());
            copy.name = new TextBuffer();
            copy.name.k(name.n());
            return copy;
        }
    }
}
