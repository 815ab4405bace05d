using System.Collections.Generic;

namespace ZenneTo
{
    // The job's settings, as the front end passes them on the command line (see ArgumentsManager).
    public class Parameters
    {
        public string Command = "";
        public string LogFile = "";
        public string Host = "";
        public string Username = "";
        public string Password = "";
        public string SourcePath = "";
        public string DestinationPath = "";
        public string VmxPath = "";
        public string BackupType = "F";
        public int BackupNumber = 1;
        public int BackupSets = 1;
        public string IMPUsername = "";
        public string IMPPassword = "";
        public string NETUsername = "";
        public string NETPassword = "";
        public string VDDKDllPath = "";
        public string VDDKDllConfigFile = "";
        public int VDDKPort = 902;
        public List<GlobalVar.VirtualMachineParameterInfo> VirtualMachineParameterInfoList = new List<GlobalVar.VirtualMachineParameterInfo>();
    }
}
