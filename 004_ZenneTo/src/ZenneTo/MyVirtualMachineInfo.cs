namespace ZenneTo
{

    public class MyVirtualMachineInfo
    {
        public string _virtualMachineMoRef { get; }
        public VirtualMachineConfigInfo _virtualMachineConfigInfo { get; }
        public VirtualMachineSummary _summary { get; }
        public VirtualMachineCapability _capability { get; }
        public GuestInfo _guestinfo { get; }
        public bool _hasSnapshot { get; }

        public MyVirtualMachineInfo(string virtualMachineMoRef, VirtualMachineConfigInfo virtualMachineConfigInfo, VirtualMachineFileLayoutExFileInfo[] files, VirtualMachineSummary summary, VirtualMachineCapability capability, GuestInfo guestinfo, bool hasSnapshot)
        {
            _virtualMachineMoRef = virtualMachineMoRef;
            _virtualMachineConfigInfo = virtualMachineConfigInfo;
            _summary = summary;
            _capability = capability;
            _guestinfo = guestinfo;
            _hasSnapshot = hasSnapshot;
        }

    }
}
