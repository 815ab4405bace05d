// Stand-in for System.Management.ManagementPath (WMI, which Mono lacks): only the path text.
namespace System.Management
{
    public class ManagementPath
    {
        readonly string path;

        public ManagementPath(string path)
        {
            this.path = path;
        }

        public override string ToString()
        {
            return path;
        }
    }
}
