/*
 * Immutable record of one file's name, source path, destination URL, datastore path, kind and
 * size, all set once by the constructor and exposed through getter-only properties.
 */
using System;

namespace ZenneTo
{
    public class FileToUpload
    {
        public string _name { get; }
        public string _source { get; }
        public string _destinationURL { get; }
        public string _datastorePath { get; }

        public Int64 _size { get; }
        public tipofile _tipo { get; }

        public FileToUpload(string name, string source, string destinationURL, string datastorePath,tipofile tipo, Int64 size)
        {
            this._name = name;
            this._source = source;
            this._destinationURL = destinationURL;
            this._datastorePath = datastorePath;
            this._tipo = tipo;
            this._size = size;
        }

        /// <summary>
        /// Nested enum, so outside code refers to it as FileToUpload.tipofile.
        /// </summary>
        public enum tipofile
        {
            disco,
            config,
            gen
        }


    }
}
