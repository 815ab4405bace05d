/*
 * Stores a byte range as mutable long start and end offsets plus a separate emptiness flag, with
 * accessors, a reset to zero, and copying through Clone.
 */
using System;

namespace BlobStorage
{
    internal sealed class ByteRange : System.ICloneable
    {
        /// <summary>
        /// Set only through SetEmpty or ResetRange; changing start or end leaves it unchanged.
        /// </summary>
        private bool empty = false;
        private long start = 0;
        private long end = 0;

        public ByteRange()
        {
            ResetRange();
        }

        public void ResetRange()
        {
            empty = false;
            start = 0;
            end = 0;
        }

        public bool IsEmpty()
        {
            return empty;
        }

        public void SetEmpty(bool value)
        {
            empty = value;
        }

        public long GetStart()
        {
            return start;
        }

        public void SetStart(long value)
        {
            start = value;
        }

        public long GetEnd()
        {
            return end;
        }

        public void SetEnd(long value)
        {
            end = value;
        }

        public object Clone()
        {
            // All three fields are value types, so changes to the copy do not affect the original.
            return MemberwiseClone();
        }
    }
}
