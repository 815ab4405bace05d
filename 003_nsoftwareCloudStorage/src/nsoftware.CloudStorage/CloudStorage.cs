using System;

namespace nsoftware.CloudStorage
{
    /// <summary>
    /// Hidden from COM clients and from IntelliSense; the class only hosts the static license
    /// checks below.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    [System.ComponentModel.Browsable(false), System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public class CloudStorage
    {
        /// <summary>
        /// Never throws from a failed check: any exception is caught and shown in a dialog, and the
        /// method then returns normally.
        /// </summary>
        public static void CheckLicense(string plat)
        {
            // Preset to 0, so if the check throws before setting it, the code letter shown is 'A'.
            int verCode = 0;
            string origEntry = null;
            try
            {
                // string.Equals on the literal returns false for a null plat, so a null argument
                // is accepted here.
                BlobStorage.LicenseKeyHelper.v = "nugetcore".Equals(plat);
                BlobStorage.LicenseKeyHelper.OO(0, null, ref verCode, ref origEntry, false);
            }
            catch (Exception)
            {
                // The failure code is shown as a letter counted from 'A'; for example, verCode 2
                // gives 'C'.
                char code = (char)('A' + verCode);
                string message = "A valid license must be installed before using this product. Click OK below to visit our site and obtain trial keys. [Code {0}: NodeId: {1}]";
                if ((BlobStorage.LicenseResult)BlobStorage.LicenseKeyHelper.a(string.Format(message, code, BlobStorage.NodeIdentity.B()), "Cloud Storage 2022 .NET Edition", BlobStorage.LicenseButton.OKCancel) == BlobStorage.LicenseResult.OK)
                {
                    string url = "http://licensing.example/lic/?prod=ESNHA";
                    // The platform parameter is added only when plat is non-empty.
                    if (!string.IsNullOrEmpty(plat))
                        url = url + "&a=" + plat;
                    // A null origEntry concatenates as an empty string, so the query then ends in
                    // "&sno=".
                    url = url + "&code=" + code.ToString() + "&bld=8669&nodeid=" + BlobStorage.NodeIdentity.B() + "&sno=" + origEntry;
                    // Runs only after the user picks OK; Cancel leaves the method with nothing
                    // more done.
                    System.Diagnostics.Process.Start(url);
                }
            }
        } //end of method CheckLicense

        /// <summary>
        /// Unlike CheckLicense, this method lets exceptions from the check reach the caller.
        /// </summary>
        public static void CheckCtrlLicense(int ctlid, ref int verCode, ref string origEntry, ref string nodeId)
        {
            // Outputs are reset before the check, so a throw leaves them at 0 and null rather than
            // at the caller's old values.
            verCode = 0;
            origEntry = null;
            // nodeId is filled before the check runs, so the caller has it even when the check
            // throws.
            nodeId = BlobStorage.NodeIdentity.B();
            BlobStorage.LicenseKeyHelper.OO(ctlid, null, ref verCode, ref origEntry, false);
        } //end of method CheckCtrlLicense


        public CloudStorage()
        {
        } //end of constructor
    } // end class CloudStorage


  /// <summary>
  /// Information about the just-concluded block operation.
  /// </summary>
  public class AmazonglacierEndTransferEventArgs : System.EventArgs
  {
    /// <summary>
    /// Gets the transfer direction (up or downloaded).
    /// </summary>
    public int Direction { get { return _Direction; } }
    /// <summary>
    /// The underscore fields are internal, so only this assembly sets them; handlers see read-only
    /// properties.
    /// </summary>
    internal string Charset = null;

    /// <summary>
    /// Direction reads 0 until the field is set.
    /// </summary>
    internal int _Direction = 0;

    public AmazonglacierEndTransferEventArgs() { }
  }

  /// <summary>
  /// Information about errors during data delivery.
  /// </summary>
  public class AmazonglacierErrorEventArgs : System.EventArgs
  {
    /// <summary>
    /// Error code.
    /// </summary>
    public int ErrorCode { get { return _ErrorCode; } }

    /// <summary>
    /// Error description.
    /// </summary>
    public string Description { get { return _Description; } }
    internal string Charset = null;

    /// <summary>
    /// ErrorCode reads 0 and Description reads null until they are set.
    /// </summary>
    internal int _ErrorCode = 0;
    internal string _Description = null;

    public AmazonglacierErrorEventArgs() { }
  }

  /// <summary>
  /// Information about the data being delivered.
  /// </summary>
  public class AmazonglacierHeaderEventArgs : System.EventArgs
  {
    /// <summary>
    /// The name of the header.
    /// </summary>
    public string Field { get { return _Field; } }

    /// <summary>
    /// The value of the header field.
    /// </summary>
    public string Value { get { return _Value; } }
    internal string Charset = null;

    internal string _Field = null;
    internal string _Value = null;

    public AmazonglacierHeaderEventArgs() { }
  }

  /// <summary>
  /// Called for each job retrieved via the JobList method.
  /// </summary>
  public class AmazonglacierJobListEventArgs : System.EventArgs
  {
    /// <summary>
    /// Returns the job type.
    /// </summary>
    public int JobType { get { return _JobType; } }

    /// <summary>
    /// For jobs of type ''vault-inventory'', the ArchiveId property contains the ID of the archive that is associated with the job.  
    /// </summary>
    public string ArchiveId { get { return _ArchiveId; } }

    /// <summary>
    /// For jobs of type ''archive-retrieval'', the ArchiveSize property contains the size of the archive, in bytes, as specified in the request to initiate the job.
    /// </summary>
    public long ArchiveSize { get { return _ArchiveSize; } }

    /// <summary>
    /// For jobs of type ''archive-retrieval'', the ArchiveSHA256TreeHash property contains the SHA256 tree hash of the entire archive.
    /// </summary>
    public string ArchiveSHA256TreeHash { get { return _ArchiveSHA256TreeHash; } }

    /// <summary>
    /// Indicates whether the job has completed.
    /// </summary>
    public bool Completed { get { return _Completed; } }

    /// <summary>
    /// The job's completion time, in coordinated universal time.
    /// </summary>
    public string CompletionDate { get { return _CompletionDate; } }

    /// <summary>
    /// The job's initiation time, in coordinated universal time.
    /// </summary>
    public string CreationDate { get { return _CreationDate; } }

    /// <summary>
    /// The job's description.
    /// </summary>
    public string Description { get { return _Description; } }

    /// <summary>
    /// An opaque string that identifies an archival job.
    /// </summary>
    public string JobId { get { return _JobId; } }

    /// <summary>
    /// For jobs of type ''inventory-retrieval'' and ''archive-retrieval'', the SNSTopic property contains the Amazon Simple Notification Service (Amazon SNS) topic that Amazon Glacier sends a notification to when the job is completed and the output is ready for you to download.  
    /// </summary>
    public string SNSTopic { get { return _SNSTopic; } }

    /// <summary>
    /// For jobs of type ''archive-retrieval'', the SHA256TreeHash property contains the SHA256 tree hash of the byte range as specified in the request to initiate the job, or the tree hash of the entire specified archive if no byte range is specified.
    /// </summary>
    public string SHA256TreeHash { get { return _SHA256TreeHash; } }

    /// <summary>
    /// Returns the status code of the job.
    /// </summary>
    public int StatusCode { get { return _StatusCode; } }

    /// <summary>
    /// Returns a status message of the job.
    /// </summary>
    public string StatusMessage { get { return _StatusMessage; } }

    /// <summary>
    /// For jobs of type ''inventory-retrieval'', the VaultArn property contains the VaultARN of the vault from which Amazon Glacier retrieves the vault inventory .
    /// </summary>
    public string VaultArn { get { return _VaultArn; } }

    /// <summary>
    /// For jobs of type ''inventory-retrieval'', the InventorySize property contains the size, in bytes, of the vault inventory.
    /// </summary>
    public long InventorySize { get { return _InventorySize; } }
    internal string Charset = null;

    internal int _JobType = 0;
    internal string _ArchiveId = null;
    /// <summary>
    /// ArchiveSize and InventorySize stay 0 for job types that do not fill them, so 0 does not by
    /// itself mean an empty archive or inventory.
    /// </summary>
    internal long _ArchiveSize = 0;
    internal string _ArchiveSHA256TreeHash = null;
    internal bool _Completed = false;
    internal string _CompletionDate = null;
    internal string _CreationDate = null;
    internal string _Description = null;
    internal string _JobId = null;
    internal string _SNSTopic = null;
    internal string _SHA256TreeHash = null;
    internal int _StatusCode = 0;
    internal string _StatusMessage = null;
    internal string _VaultArn = null;
    internal long _InventorySize = 0;

    public AmazonglacierJobListEventArgs() { }
  }

  /// <summary>
  /// Fires once for each log message.
  /// </summary>
  public class AmazonglacierLogEventArgs : System.EventArgs
  {
    /// <summary>
    /// The verbosity level of the message.
    /// </summary>
    public int LogLevel { get { return _LogLevel; } }

    /// <summary>
    /// The log message.
    /// </summary>
    public string Message { get { return _Message; } }

    /// <summary>
    /// The type of message.
    /// </summary>
    public string LogType { get { return _LogType; } }
    internal string Charset = null;

    internal int _LogLevel = 0;
    internal string _Message = null;
    internal string _LogType = null;

    public AmazonglacierLogEventArgs() { }
  }

} // end of namespace nsoftware.CloudStorage
