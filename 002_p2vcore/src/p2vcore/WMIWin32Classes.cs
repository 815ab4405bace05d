using DiskCloningClasses;
using System.Management;


namespace ValviTia
{
    public class Win32_ConstantsAndEnums
    {
    //https://social.technet.microsoft.com/Forums/Lync/en-US/c259b840-b118-48c4-9f14-523c3acd4c30/getting-the-physical-volume-names-via-wmi-powershell?forum=winserverpowershell

        /// <summary>
        /// The following numbers correspond to the various capabilities of Disk Devices. A
        /// disk device can have multiple capabilities. The property which holds this value
        /// is called "Capabilities"
        /// </summary>
        public enum Capabilitity
        {
            /// <summary>
            /// Used to indicate that the device's capabilities are unknown.
            /// </summary>
            Unknown = 0,
            /// <summary>
            /// Used to indicate that the device uses a type of access not covered by the other enumerated values
            /// </summary>
            Other = 1,
            /// <summary>
            /// Used to indicate that the device only supports sequential access
            /// </summary>
            SequentialAccess = 2,
            /// <summary>
            /// Used to indicate that the device supports random device access.
            /// </summary>
            RandomAccess = 3,
            /// <summary>
            /// Used to indicate that the device can be written to.
            /// </summary>
            SupportsWriting = 4,
            /// <summary>
            /// Used to indicate that the device can encrypt data before storing the data.
            /// </summary>
            Encryption = 5,
            /// <summary>
            /// Used to indicate that the device can compress data before storing the data.
            /// </summary>
            Compression = 6,
            /// <summary>
            /// Used to indicate that the device supports removable media.
            /// </summary>
            SupportsRemoveableMedia = 7,
            /// <summary>
            /// Used to indicate that the cleaning of the device is manually performed.
            /// </summary>
            ManualCleaning = 8,
            /// <summary>
            /// Used to indicate that the device periodically cleans itself automatically.
            /// </summary>
            AutomaticCleaning = 9,
            /// <summary>
            /// Used to indicate that the device can automatically notify the client of
            /// impending device failures.
            /// </summary>
            SMARTNotification = 10,
            /// <summary>
            /// Used to indicate that the device is capable of writing on both sides of the media
            /// (e.g standard diskettes)
            /// </summary>
            SupportsDualSidedMedia = 11
        }
    }
}
