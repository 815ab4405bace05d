/*
 * Holds the properties of one file-share resource as a listing or a properties request reports
 * them: a kind number, a content length and several text values, each kept in its own TextBuffer.
 * The request class fills it through the setters and then reads it back through the getters to
 * raise its resource event. The constructor calls Reset, which returns every field to its starting
 * state. Clone produces a copy whose text buffers are not shared with the original.
 */
using System;

namespace BlobStorage
{
    internal sealed class FileResourceInfo : System.ICloneable
    {
        // holds information about a resource
        private long contentLength = 0;
        /// <summary>
        /// The request class sets 0 here for a file and 1 for a directory.
        /// </summary>
        private int kind = 0;
        private TextBuffer eTag = new TextBuffer();
        private TextBuffer contentType = new TextBuffer();
        private TextBuffer contentMd5 = new TextBuffer();
        private TextBuffer lastModified = new TextBuffer();
        private TextBuffer name = new TextBuffer();
        private TextBuffer path = new TextBuffer();
        private TextBuffer copySource = new TextBuffer();

        public FileResourceInfo()
        {
            Reset();
        }

        public void Reset()
        {
            contentLength = 0;
            kind = 0;
            eTag.o();
            contentType.o();
            contentMd5.o();
            lastModified.o();
            name.o();
            path.o();
            copySource.o();
        }

        public string GetETag()
        {
            return eTag.n();
        }

        public void SetETag(string value)
        {
            eTag.k(value);
        }

        public string GetContentType()
        {
            return contentType.n();
        }

        public void SetContentType(string value)
        {
            contentType.k(value);
        }

        public string GetContentMd5()
        {
            return contentMd5.n();
        }

        public void SetContentMd5(string value)
        {
            contentMd5.k(value);
        }

        public string GetLastModified()
        {
            return lastModified.n();
        }

        public void SetLastModified(string value)
        {
            lastModified.k(value);
        }

        public string GetName()
        {
            return name.n();
        }

        public void SetName(string value)
        {
            name.k(value);
        }

        public string GetPath()
        {
            return path.n();
        }

        public void SetPath(string value)
        {
            path.k(value);
        }

        public string GetCopySource()
        {
            return copySource.n();
        }

        public void SetCopySource(string value)
        {
            copySource.k(value);
        }

        public long GetContentLength()
        {
            return contentLength;
        }

        public void SetContentLength(long value)
        {
            contentLength = value;
        }

        public int GetKind()
        {
            return kind;
        }

        public void SetKind(int value)
        {
            kind = value;
        }

        public object Clone()
        {
            // MemberwiseClone copies the two numeric fields by value but leaves every TextBuffer
            // field pointing at the original's object, so each buffer is replaced below.
            FileResourceInfo copy = (FileResourceInfo)MemberwiseClone();
            copy.eTag = CopyBuffer(eTag);
            copy.contentType = CopyBuffer(contentType);
            copy.contentMd5 = CopyBuffer(contentMd5);
            copy.lastModified = CopyBuffer(lastModified);
            copy.name = CopyBuffer(name);
            copy.path = CopyBuffer(path);
            copy.copySource = CopyBuffer(copySource);
            return copy;
        }

        /// <summary>
        /// Builds a new buffer from the source's current text, so later writes to either object do
        /// not reach the other.
        /// </summary>
        private static TextBuffer CopyBuffer(TextBuffer source)
        {
            TextBuffer copy = new TextBuffer();
            copy.k(source.n());
            return copy;
        }
    }
}
