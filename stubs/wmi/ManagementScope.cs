// Stand-in for System.Management.ManagementScope (WMI, which Mono lacks): the namespace path only;
// every scope answers from the disk description (see DiskDescription.cs).
namespace System.Management
{
    public class ManagementScope
    {
        public ManagementPath Path { get; }

        public ManagementScope(string path)
        {
            Path = new ManagementPath(path);
        }
    }
}
