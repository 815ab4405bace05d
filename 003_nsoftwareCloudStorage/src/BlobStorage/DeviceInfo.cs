/*
 * Holds one device's identity and descriptive fields, with value-based equality, hashing and a
 * one-line text form, plus an event argument type that carries an integer and a flag.
 */
using System;

namespace BlobStorage
{
    internal sealed class DeviceInfo
    {
        public int Id;
        public string Category;
        public string Vendor;
        public bool IsEnabled;
        public string ModelName;
        public string Model;
        public string SerialNumber;
        public DeviceInfo(int Id, string Category, string Vendor, bool IsEnabled, string ModelName, string Model, string SerialNumber)
        {
            this.Id = Id;
            this.Category = Category;
            this.Vendor = Vendor;
            this.IsEnabled = IsEnabled;
            this.ModelName = ModelName;
            this.Model = Model;
            this.SerialNumber = SerialNumber;

        }
        /// <summary>
        /// Category and IsEnabled are left out of the text, so Id 3, ModelName "X", Model "Y",
        /// SerialNumber "Z" and Vendor "V" give "3: X(Y, s/n: Z, V)".
        /// </summary>
        public override string ToString()
        {
            return this.Id.ToString() + ": " + this.ModelName + "(" + this.Model + ", s/n: " + this.SerialNumber + ", " + this.Vendor + ")";
        }
        /// <summary>
        /// Two devices are equal only when every field matches, and string fields compare by value.
        /// A null argument or one that is not a DeviceInfo yields false.
        /// </summary>
        public override bool Equals(object obj)
        {
            DeviceInfo rhs = obj as DeviceInfo;
            if (rhs == null)
                return false;
            else
                return this.Id == rhs.Id && this.Category == rhs.Category && this.Vendor == rhs.Vendor && this.IsEnabled == rhs.IsEnabled && this.ModelName == rhs.ModelName && this.Model == rhs.Model && this.SerialNumber == rhs.SerialNumber;
        }
        public override int GetHashCode()
        {
            // XOR of all field hashes keeps equal objects hashing alike. Any null string field
            // throws here.
            return this.Id.GetHashCode() ^ this.Category.GetHashCode() ^ this.Vendor.GetHashCode() ^ this.IsEnabled.GetHashCode() ^ this.ModelName.GetHashCode() ^ this.Model.GetHashCode() ^ this.SerialNumber.GetHashCode();
        }
    }
    internal sealed class DeviceEventArgs : EventArgs
    {
        public int Value;
        public bool IsFlagged;
    }
}
