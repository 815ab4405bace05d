using System;

namespace ZenneTo
{
    // The start: ZenneTo.exe COMMAND -LogFile STATUS.ini -Host HOST -Username USER -Password PASS [...]
    // COMMAND is inventory, datastores, backup, restore or register; the exit code is 0 on success, else the Log's ProgramResult.
    static class Program
    {
        static int Main(string[] args)
        {
            GlobalVar.CommandLine = new ArgumentsManager(args);
            GlobalVar.LogController = new Log(GlobalVar.CommandLine.Parameters.LogFile);

            switch (GlobalVar.CommandLine.Parameters.Command)
            {
                case "inventory": VmwareCenter.getInventory(); break;
                case "datastores": VmwareCenter.getDatastores(); break;
                case "backup": VMWVddk5.Backups(); break;
                case "restore": VmwareRestore.RestoreVirtualMachine(); break;
                case "register": VmwareRestore.RegisterVM(); break;
                default: GlobalVar.LogController.WriteError("CMDUNK", "Unknown command: " + GlobalVar.CommandLine.Parameters.Command); break;
            }

            if (GlobalVar.LogController._getResult == Log.ProgramResult.Running)
                GlobalVar.LogController.SetSuccess();
            else
                GlobalVar.LogController.SetEnd();

            Log.ProgramResult result = GlobalVar.LogController._getResult;
            return result == Log.ProgramResult.Success ? 0 : (int)result;
        }
    }
}
