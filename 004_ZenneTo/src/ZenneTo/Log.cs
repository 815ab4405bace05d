/*
 * Keeps a run's status and history in an INI-format file that is rebuilt at each start. A Status
 * section holds counters, the overall result, progress and a LastWrite stamp that most writes
 * refresh. Log, Errors and Warnings sections hold numbered entries. Result moves from Running to
 * WithWarnings, Failure, Aborted or Success through the Write and Set methods, and SetSuccess or
 * SetEnd closes the run.
 */
using System;
using static ZenneTo.GlobalVar;
using System.IO;

namespace ZenneTo
{

    public class Log
    {
        #region Constants

        /// <summary>
        /// Written to Status/Result as the member name, e.g. "WithWarnings", not as the number.
        /// </summary>
        public enum ProgramResult
        {
            Running = 0,
            Unknown = 1,
            Success = 2,
            Failure = 3,
            Aborted = 4,
            WithWarnings = 5
        }

        /// <summary>
        /// Short operation codes. FINISH equals the "F" that SetEnd stores as Status.
        /// </summary>
        public class LogStatus
        {
            internal const string CONNECT = "C"; 
            internal const string CREATE_SNAPSHOT = "CS"; 
            internal const string DELETE_SNAPSHOT = "DS"; 
            internal const string DOWNLOAD = "D"; 
            internal const string UPLOAD = "U"; 
            internal const string VM_START = "VMON"; 
            internal const string VM_STOP = "VMOFF";
            internal const string VM_CREATE = "CRMV"; 
            internal const string VM_REGISTER = "REMV"; 
            internal const string LIST = "L"; 
            internal const string DS_LISTF = "DSLF"; 
            internal const string FINISH = "F"; 
            internal const string VM_CLONE = "CLVM";
            internal const string VM_RECONFIG = "CFMV"; 
            internal const string DS_COPFI = "CPDSF"; 
            internal const string DS_MOVF = "MOVDSF"; 
            internal const string DS_DELF = "DELDSF"; 
            internal const string DS_LISTFO = "DSLSFO";
            internal const string DS_SERFI = "DSSRFI";

        }
        #endregion Constants

        private ProgramResult _Result;
        string _path;

        public ProgramResult _getResult { get { return _Result; } }
        public string _getPath  { get { return _path; } }

        private int _NumError;
        private int _NumLogLine;
        private int _NumWarning;
        private IniFile _logfile;

        #region ConstructorLog

        /// <summary>
        /// Deletes any earlier file at path so counters and entries start from zero. It then writes
        /// the version, local start time, zero counters, host, command and the Running result.
        /// </summary>
        public Log(string path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }

            _path = path;
            _logfile = new IniFile(path,true);

            _NumError = 0;
            _NumLogLine = 0;
            _NumWarning = 0;
            _Result = ProgramResult.Running;
            WriteStatusInfo("AppVersion", Constants.ApplicationVersion);
            WriteStatusInfo("Start", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            WriteStatusInfo("Errors", _NumError.ToString());
            WriteStatusInfo("Warnings", _NumWarning.ToString());
            WriteStatusInfo("Host", CommandLine.Parameters.Host);
            WriteStatusInfo("Command", CommandLine.Parameters.Command);

            WriteStatusInfo("Architecture", "x64");

            SetResult(_Result);
        }


        #endregion ConstructorLog

        #region OperationLog

        public void WriteLog(string msg)
        {
            int _logline = 0;
            // The line counter is read back from the file rather than kept in memory, and TryParse
            // leaves 0 if the value is missing or unparsable. Entry keys combine the counter and
            // the time, e.g. the third line at 14:05:09 gets key "3_14_05_09".
            Int32.TryParse(_logfile.IniReadValue("Log", "Righe"), out _logline);
            _NumLogLine = _logline;

            _NumLogLine++;
            _logfile.IniWriteValue("Log", "Righe", _NumLogLine.ToString());
            _logfile.IniWriteValue("Log", _NumLogLine.ToString() + "_" + DateTime.Now.ToString("HH_mm_ss"), msg); 

            SetLastWrite();
        }

        public void WriteError(string idErr, string msgErr, string moreinfo = "")
        {// chiamata per aggiornare l' ERRORE
            // Any error sets Failure, whatever the earlier result was.
            _Result = ProgramResult.Failure;
            SetResult(_Result);
            _NumError = 0; 
            // As in WriteLog, the count comes from the file. Each error is stored under its number
            // as "idErr|msgErr", plus "|moreinfo" when moreinfo is given.
            Int32.TryParse(_logfile.IniReadValue("Status", "Errors"), out _NumError);

            _NumError++;
            WriteStatusInfo("Errors", _NumError.ToString());
            if (moreinfo == "")
            {
                _logfile.IniWriteValue("Errors", _NumError.ToString(), idErr + "|" + msgErr);
            }
            else
            {
                _logfile.IniWriteValue("Errors", _NumError.ToString(), idErr + "|" + msgErr + "|"+moreinfo);
            }
            SetLastWrite();
        }

        public void WriteWarning(string msgWarning)
        {
            // Warnings never replace a Failure, and any other result becomes WithWarnings. The
            // warning count lives only in memory and starts at zero for each Log.
            if (_Result != ProgramResult.Failure)
            {
                _Result = ProgramResult.WithWarnings;
            }
            SetResult(_Result);
            _NumWarning++;
            WriteStatusInfo("Warnings", _NumWarning.ToString());
            _logfile.IniWriteValue("Warnings", _NumWarning.ToString(), msgWarning);
            SetLastWrite();
        }

        public void WriteAbortedByUser()
        {
            // Records the abort as a Log line as well as in Status/Result.
            _Result = ProgramResult.Aborted;
            WriteLog("Aborted by user");
            SetResult(_Result);
        }

        public void WriteInfo(string section, string Key, string msg)
        {
            _logfile.IniWriteValue(section, Key, msg);
        }

        public string ReadInfo(string section, string Key, string ValDefault = "")
        {
            string msg = _logfile.IniReadValue(section, Key);
            if (msg == "")
            {
                msg = ValDefault;
            }
            return msg;

        }

        /// <summary>
        /// A missing key reads as an empty string, which makes Convert.ToInt32 throw, so absent and
        /// non-numeric values both return ValDefault.
        /// </summary>
        public int ReadInfo(string section, string Key, int ValDefault = -1)
        {
            try
            {
                return Convert.ToInt32(_logfile.IniReadValue(section, Key));
            }
            catch
            {
                return ValDefault;
            }

        }

        public void WriteStatusInfo(string Key, string msg)
        {
            WriteInfo("Status", Key, msg);
            SetLastWrite();
        }

        public void SetLastWrite()
        {
            // UTC timestamp as fourteen digits, year first, unlike the local, formatted Start and
            // End times.
            WriteInfo("Status", "LastWrite", DateTime.UtcNow.ToString("yyyyMMddHHmmss"));
        }

        public void SetStatus(string status, string info = "")
        {
            string s = status;
            if (info != "")
            {
                s = s + "|" + info;
            }

            WriteInfo("Status", "Status", s);
            // Setting a new status restarts progress at 0.
            SetProgress(0);
            SetLastWrite();
        }

        private void SetResult(ProgramResult result)
        {
            _Result = result;
            WriteInfo("Status", "Result", result.ToString());
            SetLastWrite();
        }

        public void SetProgress(int progress, string info = "")
        {
            // Stored as "progress|info", e.g. "40|copying", or just the number when info is empty.
            string s = progress.ToString();
            if (info != "")
            {
                s = s + "|" + info;
            }
            WriteInfo("Status", "Progress", s);
            SetLastWrite();
        }

        public void SetSuccess()
        {
            SetResult(ProgramResult.Success);
            SetLastWrite();
            SetEnd(); 
        }

        public void SetEnd()
        {
            WriteStatusInfo("End", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            // Status becomes "F" to mark the run as finished.
            WriteStatusInfo("Status", "F");
        }

        #endregion OperationLog
    }


}
