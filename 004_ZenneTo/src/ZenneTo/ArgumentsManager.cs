using System;
using System.Collections.Generic;
using System.Reflection;

namespace ZenneTo
{
    // Reads the command line: the command first, then "-Name value" pairs named as the fields of Parameters
    // (without case), and one "-VM name|datacenter|datastore|startAfter|registerVM|quiesce|vmUser|vmPassword|excludedDiskIds"
    // for each virtual machine, where excludedDiskIds is a comma list of disk keys.
    public class ArgumentsManager
    {
        public Parameters Parameters { get; }

        public ArgumentsManager(string[] args)
        {
            Parameters = new Parameters();
            if (args.Length > 0)
                Parameters.Command = args[0].ToLowerInvariant();

            List<string> vmValues = new List<string>();
            for (int i = 1; i + 1 < args.Length; i += 2)
            {
                string name = args[i].TrimStart('-', '/');
                string value = args[i + 1];
                if (name.Equals("VM", StringComparison.OrdinalIgnoreCase))
                {
                    vmValues.Add(value);
                    continue;
                }
                FieldInfo field = typeof(Parameters).GetField(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (field == null)
                    throw new ArgumentException("Unknown parameter: " + args[i]);
                field.SetValue(Parameters, field.FieldType == typeof(int) ? (object)Int32.Parse(value) : value);
            }
            foreach (string vm in vmValues)
                Parameters.VirtualMachineParameterInfoList.Add(ParseVirtualMachine(vm));
        }

        private GlobalVar.VirtualMachineParameterInfo ParseVirtualMachine(string value)
        {
            string[] p = (value + "||||||||").Split('|');
            List<GlobalVar.VirtualMachineParameterInfoDiskExcluded> excluded = new List<GlobalVar.VirtualMachineParameterInfoDiskExcluded>();
            foreach (string id in p[8].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                excluded.Add(new GlobalVar.VirtualMachineParameterInfoDiskExcluded(id));
            return new GlobalVar.VirtualMachineParameterInfo(p[0], p[3] == "1", p[4] == "1", p[1], p[2], Parameters.Host, p[6], p[7], p[5] == "" ? "0" : p[5], excluded);
        }
    }
}
