namespace ZenneTo
{
    partial class VMWVddk
    {
        internal static bool isValidDevice(VirtualDevice d)
        {
            return d != null;
        }

        internal static bool isValidBackingInfo(VirtualDeviceBackingInfo b)
        {
            return b != null;
        }
    }
}
