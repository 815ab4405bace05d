/*
 * Holds the options for the XML declaration at the top of a written document: the version, whether
 * an encoding attribute appears, and standalone. Reset restores the field defaults, and an empty
 * version tells the caller to write no declaration at all.
 */
using System;

namespace BlobStorage
{
    internal sealed class WriterSettings : ConfigBase
    {
        // Options
        // Version is assumed.
        private string version = "1.0";
        private string encoding = "utf-8";
        private bool standalone = true;
        public WriterSettings()
        {
            ;
        }
        public void Reset()
        {
            version = "1.0";
            encoding = "utf-8";
            this.standalone = true;
        }
        public string GetVersion()
        {
            // GetVersion
            return version;
        }
        public string GetEncoding()
        {
            // GetEncoding
            return encoding;
        }
        public bool IsStandalone()
        {
            // GetStandalone
            return this.standalone;
        }
        public bool IsVersionEmpty()
        {
            // true if no xml declaration should be written
            return version.Length <= 0;
        }
        /// <summary>
        /// MemberwiseClone copies the two strings and the bool, so later Reset calls on either
        /// object leave the other alone.
        /// </summary>
        public override object Clone()
        {
            return MemberwiseClone();
        }
    }
}
