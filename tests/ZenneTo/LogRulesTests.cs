using System;
using System.IO;
using Xunit;
using ZenneTo;

namespace BackEnd.Tests.ZenneTo
{
    // The status INI's rules that every job's end result rests on (ZenneTo.Log).
    public class LogRulesTests
    {
        [Fact]
        public void ErrorsCountUpAndTurnResultToFailure_WarningOnlyGivesWithWarnings()
        {
            string path = Path.Combine(Path.GetTempPath(), "zenneto-log-" + Guid.NewGuid().ToString("N") + ".ini");
            try
            {
                GlobalVar.CommandLine = new ArgumentsManager(new[] { "inventory", "-Host", "h1" });
                Log log = new Log(path);
                Assert.Equal(Log.ProgramResult.Running, log._getResult);
                log.WriteWarning("low space");
                Assert.Equal(Log.ProgramResult.WithWarnings, log._getResult);
                log.WriteError("E1", "first", "vm1");
                log.WriteError("E2", "second");
                Assert.Equal(Log.ProgramResult.Failure, log._getResult);
                log.WriteWarning("Cannot start the Virtual Machine vm1");
                Assert.Equal(Log.ProgramResult.Failure, log._getResult);
                Assert.Equal("2", log.ReadInfo("Status", "Errors", ""));
                Assert.Equal("E1|first|vm1", log.ReadInfo("Errors", "1", ""));
                Assert.Equal("E2|second", log.ReadInfo("Errors", "2", ""));
                Assert.Equal("h1", log.ReadInfo("Status", "Host", ""));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
