// Stand-in for System.Management.ManagementClass (WMI, which Mono lacks): the method Create of
// Win32_Share, which keeps the shares made in this process and answers 0 (Success), or
// 22 (DuplicateShare) for a name already shared, as Windows does.
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementClass
    {
        static readonly HashSet<string> shares = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        readonly string className;

        public ManagementClass(ManagementScope scope, ManagementPath path, ObjectGetOptions options)
        {
            string p = path.ToString();
            className = p.Substring(p.LastIndexOf(':') + 1);
        }

        public ManagementBaseObject GetMethodParameters(string methodName)
        {
            return new ManagementBaseObject();
        }

        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, object options)
        {
            if (className != "Win32_Share" || methodName != "Create")
                throw new NotSupportedException("Method not answered by the WMI stand-in: " + className + "." + methodName);
            var outParams = new ManagementBaseObject();
            lock (shares)
                outParams["ReturnValue"] = shares.Add((string)inParameters["Name"]) ? 0u : 22u;
            return outParams;
        }
    }
}
