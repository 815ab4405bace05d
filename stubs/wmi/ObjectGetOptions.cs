// Stand-in for System.Management.ObjectGetOptions (WMI, which Mono lacks): no options.
namespace System.Management
{
    public class ObjectGetOptions
    {
    }
}
