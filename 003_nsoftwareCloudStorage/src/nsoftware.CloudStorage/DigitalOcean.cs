/*
 * Wraps a bucket-and-object storage client in a designer-friendly Component. Most properties and
 * operation methods of Digitalocean forward to a provider object, obj, which the constructor
 * builds as a WasabiFileSystem with defaults such as region nyc3, and they rethrow any
 * MailProtocolException as CloudStorageDigitaloceanException. Events flow the other way through
 * the public Fire methods. Each one fills a fresh instance of one of the read-only argument
 * classes declared first, stamps it with the provider's charset, and raises the matching On event,
 * either directly or marshalled through the InvokeThrough SynchronizationContext. Handler
 * exceptions are wrapped, reported through OnError and stored on the provider with SetError.
 * Licensing runs once in the constructor, and the operation methods call RTKCheck before each
 * provider call.
 */
using BlobStorage;
using nsoftware.CloudStorage;
using System;
using System.ComponentModel;
using System.Security;
using System.Text;

namespace nsoftware.CloudStorage
{
    /// <include file="DigitaloceanDocs.xml" path="docs/dtsType[@name='Digitaloceanbucketlisteventargs']/*" />
    public class DigitaloceanBucketListEventArgs : EventArgs
    {
        /// <summary>
        /// Filled by FireBucketList from obj.GetCharset() through the write-only Charset property,
        /// just before the handler runs, in the same way every argument class here receives its
        /// charset.
        /// </summary>
        private string charset;
        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='BucketName']/*" />
        public string BucketName { get => _BucketName; }
        /// <summary>
        /// Internal backing fields let FireBucketList fill the values while handlers only see
        /// read-only properties. The Fire method copies its arguments in unchanged, so a null
        /// argument reaches the handler as null.
        /// </summary>
        internal string _BucketName;

        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='CreationDate']/*" />
        public string CreationDate { get => _CreationDate; }
        /// <summary>
        /// The creation date stays the string the caller passed. Nothing here parses it, so its
        /// format is whatever FireBucketList receives.
        /// </summary>
        internal string _CreationDate;

        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='OwnerId']/*" />
        public string OwnerId { get => _OwnerId; }
        /// <summary>
        /// Owner id and name are copied as given. No lookup or check ties them to the bucket name.
        /// </summary>
        internal string _OwnerId;

        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='OwnerName']/*" />
        public string OwnerName { get => _OwnerName; }
        internal string _OwnerName;

        /// <summary>
        /// An internal constructor means code outside this assembly cannot create these arguments.
        /// In the code shown, only FireBucketList does, with one new object per event.
        /// </summary>
        internal DigitaloceanBucketListEventArgs() : base()
        {
        }

        /// <summary>
        /// Write-only, so code in the assembly can supply the charset but a handler can neither
        /// read nor change it.
        /// </summary>
        internal string Charset
        {
            set
            {
                charset = value;
            }
        }
    } // ~class DigitaloceanBucketListEventArgs

    /// <include file="DigitaloceanDocs.xml" path="docs/dtsType[@name='Digitaloceanendtransfereventargs']/*" />
    public class DigitaloceanEndTransferEventArgs : EventArgs
    {
        /// <summary>
        /// Set from the provider's charset by FireEndTransfer before the handler is called.
        /// </summary>
        private string charset;
        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='Direction']/*" />
        public int Direction { get => _Direction; }
        /// <summary>
        /// The raw int direction from the caller, not an enum. It uses the same int form as the
        /// Direction values carried by the start, transfer and progress arguments.
        /// </summary>
        internal int _Direction;

        /// <summary>
        /// Created only inside the assembly, with a fresh instance for each FireEndTransfer call
        /// that has a subscriber.
        /// </summary>
        internal DigitaloceanEndTransferEventArgs() : base()
        {
        }

        /// <summary>
        /// The Fire method assigns this before setting the direction field, matching the order used
        /// by the other argument classes.
        /// </summary>
        internal string Charset
        {
            set
            {
                charset = value;
            }
        }
    } // ~class DigitaloceanEndTransferEventArgs

    /// <include file="DigitaloceanDocs.xml" path="docs/dtsType[@name='Digitaloceanerroreventargs']/*" />
    public class DigitaloceanErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Unlike the other argument classes, this one is built in two places. FireError sets
        /// Charset, but ReportEventError fills only ErrorCode and Description, so charset stays
        /// null on that path.
        /// </summary>
        private string charset;
        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='ErrorCode']/*" />
        public int ErrorCode { get => _ErrorCode; }
        /// <summary>
        /// FireError copies the provider's code here. ReportEventError takes it instead from the
        /// wrapped exception's GetErrorCode(), and for handler failures that exception is
        /// constructed with code -1.
        /// </summary>
        internal int _ErrorCode;

        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='Description']/*" />
        public string Description { get => _Description; }
        /// <summary>
        /// The description is either the caller's text or, on the ReportEventError path, the
        /// wrapped exception's GetErrorText().
        /// </summary>
        internal string _Description;

        /// <summary>
        /// Internal so that only assembly code, here FireError and ReportEventError, can produce
        /// error arguments.
        /// </summary>
        internal DigitaloceanErrorEventArgs() : base()
        {
        }

        /// <summary>
        /// Assigned by FireError only. ReportEventError skips this step.
        /// </summary>
        internal string Charset
        {
            set
            {
                charset = value;
            }
        }
    } // ~class DigitaloceanErrorEventArgs

    /// <include file="DigitaloceanDocs.xml" path="docs/dtsType[@name='Digitaloceanfragmentcompleteeventargs']/*" />
    public class DigitaloceanFragmentCompleteEventArgs : EventArgs
    {
        /// <summary>
        /// Filled from obj.GetCharset() by FireFragmentComplete before any fragment values are set.
        /// </summary>
        private string charset;
        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='FragmentNumber']/*" />
        public int FragmentNumber { get => _FragmentNumber; }
        /// <summary>
        /// FragmentNumber and FragmentCount come straight from the caller of FireFragmentComplete.
        /// No check here relates one to the other, so a number larger than the count passes through
        /// unchanged.
        /// </summary>
        internal int _FragmentNumber;

        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='FragmentCount']/*" />
        public int FragmentCount { get => _FragmentCount; }
        /// <summary>
        /// A plain int count. With no validation here, a zero or negative value reaches the handler
        /// as given.
        /// </summary>
        internal int _FragmentCount;

        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='Interrupt']/*" />
        public bool Interrupt
        {
            // Unlike most argument values, Interrupt is writable. FireFragmentComplete seeds it
            // from interrupt[0] and copies it back after the handler, so setting it in a handler
            // is how the handler's decision reaches the caller.
            get => _Interrupt;
            // The setter only changes the field. Nothing happens until the Fire method copies the
            // value back after the handler returns.
            set => _Interrupt = value;
        }
        /// <summary>
        /// Starts with the caller's interrupt[0], not a fixed false, so a handler that never
        /// touches Interrupt returns the incoming value unchanged.
        /// </summary>
        internal bool _Interrupt;

        /// <summary>
        /// Created once per FireFragmentComplete call that has a subscriber.
        /// </summary>
        internal DigitaloceanFragmentCompleteEventArgs() : base()
        {
        }

        internal string Charset
        {
            set
            {
                charset = value;
            }
        }
    } // ~class DigitaloceanFragmentCompleteEventArgs

    /// <include file="DigitaloceanDocs.xml" path="docs/dtsType[@name='Digitaloceanheadereventargs']/*" />
    public class DigitaloceanHeaderEventArgs : EventArgs
    {
        /// <summary>
        /// Set from the provider's charset by FireHeader before the header values are copied in.
        /// </summary>
        private string charset;
        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='Field']/*" />
        public string Field { get => _Field; }
        /// <summary>
        /// Each FireHeader call builds a fresh object holding one name and one value, so five calls
        /// give five independent argument objects that share no state.
        /// </summary>
        internal string _Field;

        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='Value']/*" />
        public string Value { get => _Value; }
        /// <summary>
        /// The header value is copied as passed, with no trimming or decoding here.
        /// </summary>
        internal string _Value;

        /// <summary>
        /// Only assembly code can create these arguments, and FireHeader does so per call.
        /// </summary>
        internal DigitaloceanHeaderEventArgs() : base()
        {
        }

        internal string Charset
        {
            set
            {
                charset = value;
            }
        }
    } // ~class DigitaloceanHeaderEventArgs

    /// <include file="DigitaloceanDocs.xml" path="docs/dtsType[@name='Digitaloceanlogeventargs']/*" />
    public class DigitaloceanLogEventArgs : EventArgs
    {
        /// <summary>
        /// Filled from obj.GetCharset() by FireLog.
        /// </summary>
        private string charset;
        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='LogLevel']/*" />
        public int LogLevel { get => _LogLevel; }
        /// <summary>
        /// LogLevel is copied unchanged. Nothing filters by level here, so every FireLog call
        /// reaches an attached handler whatever its level.
        /// </summary>
        internal int _LogLevel;

        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='Message']/*" />
        public string Message { get => _Message; }
        /// <summary>
        /// The message text is passed through as given, including null.
        /// </summary>
        internal string _Message;

        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='LogType']/*" />
        public string LogType { get => _LogType; }
        /// <summary>
        /// LogType is a free-form string from the caller. No set of allowed values is enforced in
        /// this class.
        /// </summary>
        internal string _LogType;

        internal DigitaloceanLogEventArgs() : base()
        {
        }

        internal string Charset
        {
            set
            {
                charset = value;
            }
        }
    } // ~class DigitaloceanLogEventArgs

    /// <include file="DigitaloceanDocs.xml" path="docs/dtsType[@name='Digitaloceanmetadatalisteventargs']/*" />
    public class DigitaloceanMetadataListEventArgs : EventArgs
    {
        /// <summary>
        /// Assigned by FireMetadataList before the name and value are copied.
        /// </summary>
        private string charset;
        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='Name']/*" />
        public string Name { get => _Name; }
        /// <summary>
        /// Name and Value carry one metadata item per event, copied unchanged by FireMetadataList.
        /// </summary>
        internal string _Name;

        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='Value']/*" />
        public string Value { get => _Value; }
        internal string _Value;

        /// <summary>
        /// Internal constructor, used here only by FireMetadataList.
        /// </summary>
        internal DigitaloceanMetadataListEventArgs() : base()
        {
        }

        internal string Charset
        {
            set
            {
                charset = value;
            }
        }
    } // ~class DigitaloceanMetadataListEventArgs

    /// <include file="DigitaloceanDocs.xml" path="docs/dtsType[@name='Digitaloceanobjectlisteventargs']/*" />
    public class DigitaloceanObjectListEventArgs : EventArgs
    {
        /// <summary>
        /// Filled from the provider's charset by FireObjectList.
        /// </summary>
        private string charset;
        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='BucketName']/*" />
        public string BucketName { get => _BucketName; }
        /// <summary>
        /// Every field of this class is copied one-to-one from the eleven parameters of
        /// FireObjectList, in declaration order.
        /// </summary>
        internal string _BucketName;

        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='ObjectName']/*" />
        public string ObjectName { get => _ObjectName; }
        /// <summary>
        /// Object name as passed. Any prefix or delimiter handling happens before FireObjectList is
        /// called, not here.
        /// </summary>
        internal string _ObjectName;

        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='LastModified']/*" />
        public string LastModified { get => _LastModified; }
        /// <summary>
        /// Kept as a string, like the other LastModified and CreationDate fields here. No date
        /// parsing occurs.
        /// </summary>
        internal string _LastModified;

        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='Size']/*" />
        public long Size { get => _Size; }
        /// <summary>
        /// A long, so sizes past int.MaxValue, 2,147,483,647 bytes, still fit without overflow.
        /// </summary>
        internal long _Size;

        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='ETag']/*" />
        public string ETag { get => _ETag; }
        internal string _ETag;

        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='OwnerId']/*" />
        public string OwnerId { get => _OwnerId; }
        internal string _OwnerId;

        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='OwnerName']/*" />
        public string OwnerName { get => _OwnerName; }
        internal string _OwnerName;

        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='UploadId']/*" />
        public string UploadId { get => _UploadId; }
        /// <summary>
        /// UploadId and VersionId are plain strings, null or empty when the caller passes those
        /// values. Nothing here decides which of them applies to a given entry.
        /// </summary>
        internal string _UploadId;

        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='VersionId']/*" />
        public string VersionId { get => _VersionId; }
        internal string _VersionId;

        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='LatestVersion']/*" />
        public bool LatestVersion { get => _LatestVersion; }
        /// <summary>
        /// LatestVersion and Deleted come from FireObjectList's bool arguments. This class derives
        /// neither of them.
        /// </summary>
        internal bool _LatestVersion;

        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='Deleted']/*" />
        public bool Deleted { get => _Deleted; }
        internal bool _Deleted;

        /// <summary>
        /// Created per FireObjectList call that has a subscriber.
        /// </summary>
        internal DigitaloceanObjectListEventArgs() : base()
        {
        }

        internal string Charset
        {
            set
            {
                charset = value;
            }
        }
    } // ~class DigitaloceanObjectListEventArgs

    /// <include file="DigitaloceanDocs.xml" path="docs/dtsType[@name='Digitaloceanpartlisteventargs']/*" />
    public class DigitaloceanPartListEventArgs : EventArgs
    {
        /// <summary>
        /// Set by FirePartList from obj.GetCharset().
        /// </summary>
        private string charset;
        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='PartNumber']/*" />
        public int PartNumber { get => _PartNumber; }
        /// <summary>
        /// Part number as an int, copied without range checks.
        /// </summary>
        internal int _PartNumber;

        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='ObjectName']/*" />
        public string ObjectName { get => _ObjectName; }
        internal string _ObjectName;

        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='LastModified']/*" />
        public string LastModified { get => _LastModified; }
        internal string _LastModified;

        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='Size']/*" />
        public long Size { get => _Size; }
        /// <summary>
        /// A long, so a part size of, for example, 5,368,709,120 bytes fits where an int would
        /// overflow.
        /// </summary>
        internal long _Size;

        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='ETag']/*" />
        public string ETag { get => _ETag; }
        internal string _ETag;

        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='OwnerId']/*" />
        public string OwnerId { get => _OwnerId; }
        internal string _OwnerId;

        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='OwnerName']/*" />
        public string OwnerName { get => _OwnerName; }
        internal string _OwnerName;

        /// <summary>
        /// Only FirePartList creates these arguments in the code shown.
        /// </summary>
        internal DigitaloceanPartListEventArgs() : base()
        {
        }

        internal string Charset
        {
            set
            {
                charset = value;
            }
        }
    } // ~class DigitaloceanPartListEventArgs

    /// <include file="DigitaloceanDocs.xml" path="docs/dtsType[@name='Digitaloceanprefixlisteventargs']/*" />
    public class DigitaloceanPrefixListEventArgs : EventArgs
    {
        /// <summary>
        /// Filled from the provider's charset by FirePrefixList.
        /// </summary>
        private string charset;
        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='BucketName']/*" />
        public string BucketName { get => _BucketName; }
        internal string _BucketName;

        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='Prefix']/*" />
        public string Prefix { get => _Prefix; }
        /// <summary>
        /// One common prefix per event, copied unchanged together with the bucket name.
        /// </summary>
        internal string _Prefix;

        internal DigitaloceanPrefixListEventArgs() : base()
        {
        }

        internal string Charset
        {
            set
            {
                charset = value;
            }
        }
    } // ~class DigitaloceanPrefixListEventArgs

    /// <include file="DigitaloceanDocs.xml" path="docs/dtsType[@name='Digitaloceanprogresseventargs']/*" />
    public class DigitaloceanProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Assigned by FireProgress before the progress numbers are copied.
        /// </summary>
        private string charset;
        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='Direction']/*" />
        public int Direction { get => _Direction; }
        internal int _Direction;

        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='BytesTransferred']/*" />
        public long BytesTransferred { get => _BytesTransferred; }
        /// <summary>
        /// BytesTransferred and TotalBytes are longs, so transfers larger than 2 GiB report without
        /// overflow.
        /// </summary>
        internal long _BytesTransferred;

        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='TotalBytes']/*" />
        public long TotalBytes { get => _TotalBytes; }
        internal long _TotalBytes;

        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='PercentDone']/*" />
        public int PercentDone { get => _PercentDone; }
        /// <summary>
        /// PercentDone arrives already computed by the caller of FireProgress. Nothing here derives
        /// it from BytesTransferred and TotalBytes, so the handler sees exactly the percent that
        /// was passed.
        /// </summary>
        internal int _PercentDone;

        internal DigitaloceanProgressEventArgs() : base()
        {
        }

        internal string Charset
        {
            set
            {
                charset = value;
            }
        }
    } // ~class DigitaloceanProgressEventArgs

    /// <include file="DigitaloceanDocs.xml" path="docs/dtsType[@name='Digitaloceansslserverauthenticationeventargs']/*" />
    public class DigitaloceanSSLServerAuthenticationEventArgs : EventArgs
    {
        /// <summary>
        /// Unlike most argument classes, this charset is read. CertEncoded calls
        /// Encoding.GetEncoding(charset) on every read, so FireSSLServerAuthentication must set
        /// Charset first, and a null charset would make GetEncoding throw ArgumentNullException.
        /// </summary>
        private string charset;
        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='CertEncoded']/*" />
        public string CertEncoded { get => _CertEncodedB != null ? Encoding.GetEncoding(charset).GetString(_CertEncodedB) : null; }
        /// <summary>
        /// The certificate stays the byte array passed in. CertEncoded returns null when it is null
        /// and otherwise builds a new string on each read.
        /// </summary>
        internal byte[] _CertEncodedB;

        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='CertSubject']/*" />
        public string CertSubject { get => _CertSubject; }
        /// <summary>
        /// Subject and issuer are copied as strings and are not parsed here.
        /// </summary>
        internal string _CertSubject;

        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='CertIssuer']/*" />
        public string CertIssuer { get => _CertIssuer; }
        internal string _CertIssuer;

        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='Status']/*" />
        public string Status { get => _Status; }
        /// <summary>
        /// The status text from the caller, passed through unchanged.
        /// </summary>
        internal string _Status;

        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='Accept']/*" />
        public bool Accept
        {
            // The getter returns the current value, which starts as the caller's accept[0].
            get => _Accept;
            // A handler changes the outcome here. FireSSLServerAuthentication copies the value
            // back, so a false going in that a handler sets to true leaves accept[0] true for the
            // caller.
            set => _Accept = value;
        }
        /// <summary>
        /// Seeded from accept[0] rather than a fixed default, so an untouched Accept returns the
        /// caller's original answer.
        /// </summary>
        internal bool _Accept;

        /// <summary>
        /// Created once per FireSSLServerAuthentication call with a subscriber.
        /// </summary>
        internal DigitaloceanSSLServerAuthenticationEventArgs() : base()
        {
        }

        internal string Charset
        {
            set
            {
                charset = value;
            }
        }
    } // ~class DigitaloceanSSLServerAuthenticationEventArgs

    /// <include file="DigitaloceanDocs.xml" path="docs/dtsType[@name='Digitaloceansslstatuseventargs']/*" />
    public class DigitaloceanSSLStatusEventArgs : EventArgs
    {
        /// <summary>
        /// Set from obj.GetCharset() by FireSSLStatus.
        /// </summary>
        private string charset;
        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='Message']/*" />
        public string Message { get => _Message; }
        /// <summary>
        /// A status message copied as passed.
        /// </summary>
        internal string _Message;

        internal DigitaloceanSSLStatusEventArgs() : base()
        {
        }

        internal string Charset
        {
            set
            {
                charset = value;
            }
        }
    } // ~class DigitaloceanSSLStatusEventArgs

    /// <include file="DigitaloceanDocs.xml" path="docs/dtsType[@name='Digitaloceanstarttransfereventargs']/*" />
    public class DigitaloceanStartTransferEventArgs : EventArgs
    {
        /// <summary>
        /// Filled by FireStartTransfer before the direction is copied.
        /// </summary>
        private string charset;
        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='Direction']/*" />
        public int Direction { get => _Direction; }
        /// <summary>
        /// Raw int direction, in the same form as the end, transfer and progress arguments.
        /// </summary>
        internal int _Direction;

        internal DigitaloceanStartTransferEventArgs() : base()
        {
        }

        internal string Charset
        {
            set
            {
                charset = value;
            }
        }
    } // ~class DigitaloceanStartTransferEventArgs

    /// <include file="DigitaloceanDocs.xml" path="docs/dtsType[@name='Digitaloceantransfereventargs']/*" />
    public class DigitaloceanTransferEventArgs : EventArgs
    {
        /// <summary>
        /// Read by the Text property to decode _TextB, so FireTransfer sets it before the handler
        /// runs. A null charset would make Text throw when read.
        /// </summary>
        private string charset;
        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='Direction']/*" />
        public int Direction { get => _Direction; }
        internal int _Direction;

        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='BytesTransferred']/*" />
        public long BytesTransferred { get => _BytesTransferred; }
        /// <summary>
        /// A running byte count as a long, passed in by FireTransfer and not computed here.
        /// </summary>
        internal long _BytesTransferred;

        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='PercentDone']/*" />
        public int PercentDone { get => _PercentDone; }
        /// <summary>
        /// Already computed by the caller, like the percent in the progress arguments.
        /// </summary>
        internal int _PercentDone;

        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='Text']/*" />
        public string Text { get => _TextB != null ? Encoding.GetEncoding(charset).GetString(_TextB) : null; }
        /// <summary>
        /// The raw bytes passed to FireTransfer. Text decodes them with
        /// Encoding.GetEncoding(charset) on every read and returns null when no bytes were given.
        /// Bytes that are not valid in that charset still decode, because GetEncoding by name uses
        /// replacement fallback.
        /// </summary>
        internal byte[] _TextB;

        /// <summary>
        /// A fresh instance per FireTransfer call, so bytes from one call never leak into the next.
        /// </summary>
        internal DigitaloceanTransferEventArgs() : base()
        {
        }

        internal string Charset
        {
            set
            {
                charset = value;
            }
        }
    } // ~class DigitaloceanTransferEventArgs


    /// <include file="DigitaloceanDocs.xml" path="docs/dtsType[@name='DigitaloceanExtraValues']/*" />
    internal sealed class DigitaloceanExtraValues : System.ComponentModel.LicenseProvider
    {
        /// <summary>
        /// LicenseManager.Validate(typeof(Digitalocean), ...) reaches this method through the
        /// LicenseProviderAttribute on Digitalocean. It hands the context, type and instance to
        /// LicenseKeyHelper.GetComponentLicense along with 21, the same number this file passes to
        /// f, H and x.
        /// </summary>
        public override System.ComponentModel.License GetLicense(System.ComponentModel.LicenseContext context, Type type, Object instance, bool allowExceptions)
        {
            return LicenseKeyHelper.GetComponentLicense(context, type, instance, 21);
        }
    }

    /// <include file="DigitaloceanDocs.xml" path="docs/dtsType[@name='Digitalocean']/*" />
    [System.ComponentModel.LicenseProviderAttribute(typeof(DigitaloceanExtraValues))]
    [DefaultEvent("OnTransfer")]
    public partial class Digitalocean : Component, IDigitaloceanEvents, IPartTransferEvents, IBucketListEvents, IBaseTransferEvents, ISslEvents
    {
        /// <summary>
        /// A static key shared by all instances for LicenseManager.LockContext and UnlockContext.
        /// The unlock must use the same object as the lock, or it is rejected.
        /// </summary>
        private static readonly object licenseManagerLock = new object();

        /// <summary>
        /// Static and checked first by GetHttpContext. When it is null, the lookup falls through to
        /// GetHttpContextBase.
        /// </summary>
        private static object httpCtx = null;

        /// <summary>
        /// Its result only picks which licensing branch the constructor takes. Any exception during
        /// the lookup is swallowed and treated as no context, sending the constructor to the plain
        /// LicenseManager.Validate branch.
        /// </summary>
        private static object GetHttpContext()
        {
            try
            {
                return httpCtx ?? GetHttpContextBase();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null, so unless httpCtx is set, GetHttpContext reports no context.
        /// </summary>
        private static object GetHttpContextBase()
        {
            return null;
        }

        /// <summary>
        /// A per-instance lock handed to the provider at construction and used by InvokeEvent for
        /// locking and waiting, so both sides synchronize on one monitor.
        /// </summary>
        private object syncObj;
        /// <summary>
        /// Runtime license key. It is set by the constructor argument or the RuntimeLicense
        /// property and passed to LicenseKeyHelper by RTKCheck, by Config's LicenseInfo query and
        /// by its UseFIPSCompliantAPI path.
        /// </summary>
        private string rtk;
        /// <summary>
        /// Becomes true only after LicenseKeyHelper.H returns without throwing. After a success
        /// RTKCheck does nothing more for this instance, but after a failure the next call tries
        /// again.
        /// </summary>
        private bool rtk_pass;
        /// <summary>
        /// The license returned by LicenseManager.Validate in the constructor's last branch. It is
        /// kept for the component's lifetime and disposed and cleared in MyDispose.
        /// </summary>
        private System.ComponentModel.License lob;
        /// <include file="DigitaloceanDocs.xml" path="docs/dtsCons[@name='Digitalocean']/*" />
        public Digitalocean()
          : this(null, null)
        {
        }

        /// <include file="DigitaloceanDocs.xml" path="docs/dtsCons[@name='Digitalocean']/*" />
        public Digitalocean(string rtk)
          : this(null, rtk)
        {
        }

        /// <include file="DigitaloceanDocs.xml" path="docs/dtsCons[@name='Digitalocean']/*" />
        public Digitalocean(IContainer container)
          : this(container, null)
        {
        }

        /// <include file="DigitaloceanDocs.xml" path="docs/dtsCons[@name='Digitalocean']/*" />
        public Digitalocean(IContainer container, string rtk) : base()
        {
            // All shorter constructors chain to this one, so it is the only place that builds the
            // provider and runs licensing. rtk_pass starts false so the first RTKCheck does its
            // work.
            rtk_pass = false;
            // Adding the component to a container lets the container dispose it with its other
            // components. This happens before the provider exists, so a later failure still leaves
            // the component registered.
            if (container != null) container.Add(this);
            try
            {
                // The same lock object goes to both the provider and InvokeEvent.
                syncObj = new object();
                // The provider is given this component, which implements the event interfaces
                // listed on the class, together with the shared lock.
                obj = new WasabiFileSystem(this, syncObj);

                obj.SetText("CloudStorage");

                ((ProviderBase)obj).SetTag("8669");

                // The string and number defaults set here match the DefaultValue attributes on the
                // properties, such as Bucket "", Region nyc3 and Timeout 60. The designer
                // therefore sees a new component as unchanged and writes nothing for those
                // properties.
                obj.SetAccessKey(""); //AccessKey                                  
                obj.SetAccessPolicy(0); //AccessPolicy                                
                obj.SetBucket(""); //Bucket                                     
                obj.SetEncryptionAlgorithm(0); //EncryptionAlgorithm                        
                obj.SetFollowRedirects(0); //FollowRedirects                            
                obj.SetLocalFile(""); //LocalFile                                 
                obj.SetOverwrite(false); //Overwrite                                
                obj.SetRegion("nyc3"); //Region                                    
                obj.SetSecretKey(""); //SecretKey                                 
                obj.SetSslProvider(0); //SSLProvider                                
                obj.SetTimeout(60); //Timeout                                   
            }
            catch (MailProtocolException)
            {
            }

            // A MailProtocolException during provider setup is swallowed above, so licensing
            // always runs next. An explicit key takes priority and is checked immediately, rather
            // than waiting for the first operation call.
            if (rtk != null)
            {
                this.rtk = rtk;
                RTKCheck();
            }
            else if (GetHttpContext() != null &&
              System.ComponentModel.LicenseManager.CurrentContext.UsageMode == System.ComponentModel.LicenseUsageMode.Runtime)
            {
                // Locking on the LicenseManager type serializes the save, replace and restore of
                // the process-wide CurrentContext, so two components constructed on different
                // threads cannot interleave these steps.
                lock (typeof(System.ComponentModel.LicenseManager))
                {
                    // The previous context is saved so the finally block can restore it whether or
                    // not Validate succeeds.
                    System.ComponentModel.LicenseContext currCtx = System.ComponentModel.LicenseManager.CurrentContext;
                    try
                    {
                        // The replacement context has to be installed before LockContext, because
                        // LicenseManager rejects changes to CurrentContext while it is locked.
                        System.ComponentModel.LicenseManager.CurrentContext = new RuntimeLicenseContext();
                        System.ComponentModel.LicenseManager.LockContext(licenseManagerLock);
                        // In this branch the returned license is discarded and any exception is
                        // ignored. Unlike the else branch, it never stores a license in lob and
                        // never throws LicenseException out of the constructor.
                        System.ComponentModel.LicenseManager.Validate(typeof(Digitalocean), this);
                    }
                    catch
                    {
                    }
                    finally
                    {
                        // Unlocking comes before restoring the saved context, since assigning
                        // CurrentContext while a lock holder is set throws.
                        System.ComponentModel.LicenseManager.UnlockContext(licenseManagerLock);
                        System.ComponentModel.LicenseManager.CurrentContext = currCtx;
                    }
                }
            }
            else
            {
                // LicenseManager consults DigitaloceanExtraValues through the class attribute and
                // throws LicenseException when no valid license results, and that exception leaves
                // the constructor. On success the license is kept in lob until disposal.
                lob = System.ComponentModel.LicenseManager.Validate(typeof(Digitalocean), this);
            }
        }

        /// <summary>
        /// Hidden from the property grid but serialized by the designer as content. Reading it
        /// derives and caches a key when none is stored. Writing ignores null and empty values and
        /// treats "-" as a reset.
        /// </summary>
        [System.ComponentModel.Category("DigitalOcean")]
        [Description("Runtime license key (derived automatically from the development license).")]
        [DefaultValue("")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public string RuntimeLicense
        {
            get
            {
                // A stored non-empty key wins. Only a null or empty rtk leads to the
                // LicenseKeyHelper.f call below.
                if (rtk != null && rtk.Length > 0) return rtk;
                else
                {
                    try
                    {
                        int zz = 0;
                        // The result is cached in rtk, so later reads return it without calling f
                        // again. A failure is swallowed and leaves rtk as it was.
                        rtk = LicenseKeyHelper.f(21, typeof(Digitalocean), ref zz);
                    }
                    catch (Exception)
                    {
                    }
                    // Never returns null: with no key available the getter yields an empty string.
                    return rtk ?? "";
                }
            }
            set
            {
                // Null and empty values are ignored, so assigning "" from generated designer code
                // does not wipe an existing key.
                if ((value != null) && (value.Length > 0))
                {
                    rtk = value;
                }
                // The literal "-" clears the key. It is first stored by the check above because it
                // is non-empty, then replaced with null, so the next get derives a key again.
                if (value == "-") rtk = null;
            }
        }

        /// <summary>
        /// The operation methods and the non-local Config path call this before touching the
        /// provider. H receives the stored key, which is null when none was given. If H throws,
        /// rtk_pass stays false and the exception reaches the caller unchanged, because every call
        /// site sits outside its try block.
        /// </summary>
        private void RTKCheck()
        {
            if (!rtk_pass)
            {
                LicenseKeyHelper.H(21, typeof(Digitalocean), rtk);

                rtk_pass = true;
            }
        }

        /// <summary>
        /// Disposes and clears the license first, so a repeated Dispose skips it. obj is not
        /// cleared, so a repeated Dispose calls obj.Dispose again.
        /// </summary>
        private void MyDispose()
        {
            if (lob != null)
            {
                lob.Dispose();
                lob = null;
            }
            if (obj != null) obj.Dispose();
        }

        /// <summary>
        /// base.Dispose runs in finally, so Component's own teardown, removing the component from
        /// its site's container and raising Disposed, still happens if MyDispose throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                MyDispose();
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <include file="DigitaloceanDocs.xml" path="docs/dtsAbout/*" />
        [DefaultValue("Cloud Storage 2022 - www.nsoftware.example")]
        [
        Editor("nsoftware.CloudStorage.AboutDigitaloceanTypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a"),
        ParenthesizePropertyName(true),
        Description("Information about the component. Click to visit the product web page.")
        ]
        public string About
        {
            // Returns fixed text, and the empty setter discards any value, so an assigned or
            // designer-serialized value never changes what is read.
            get { return "Cloud Storage 2022 [Build 8669]"; }
            set { }
        }

        #region Events
        /// <summary>
        /// Represents the method that will handle the <see cref="Digitalocean.OnBucketList"/> event of an <see cref="Digitalocean"/>.
        /// </summary>
        public delegate void OnBucketListHandler(object sender, DigitaloceanBucketListEventArgs e);
        /// <include file="DigitaloceanDocs.xml" path="docs/dtsEvent[@name='OnBucketList']/*" />
        [Description("Fires once for each bucket returned when listing buckets.")]
        public event OnBucketListHandler OnBucketList;
        /// <summary>
        /// This event is fired once for each bucket returned when listing buckets.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FireBucketList(string bucketName, string creationDate, string ownerId, string ownerName)
        {
            // Returns without building arguments when no handler is attached, so with no
            // subscriber the call costs one null check.
            if (OnBucketList != null)
            {
                DigitaloceanBucketListEventArgs e = new DigitaloceanBucketListEventArgs();
                // The charset is read from the provider on every event, so a charset change
                // between two events applies from the next event on.
                e.Charset = obj.GetCharset();

                // The four values are copied straight into the internal fields, which is how
                // read-only public properties get their data.
                e._BucketName = bucketName;
                e._CreationDate = creationDate;
                e._OwnerId = ownerId;
                e._OwnerName = ownerName;
                try
                {
                    // Marshalling happens only when an InvokeThrough context is set and differs
                    // from the calling thread's current context. On that context already, the
                    // handler runs directly, because posting to a single-threaded context and then
                    // waiting, as InvokeEvent does, would block it from ever running the posted
                    // callback.
                    if (invoker != null && !Object.ReferenceEquals(invoker, System.Threading.SynchronizationContext.Current))
                    {
                        InvokeEvent(OnBucketList, e);
                    }
                    else OnBucketList(this, e);
                }
                catch (Exception ex)
                {
                    // Any handler exception, including one rethrown by InvokeEvent from a
                    // marshalled call, becomes a MailProtocolException with code -1 and the
                    // handler's message appended. For example, a handler throwing "boom" yields
                    // "An unhandled error occurred in the BucketList event handler: boom".
                    MailProtocolException exception = new MailProtocolException(ex, -1, "An unhandled error occurred in the BucketList event handler: " + ex.Message);

                    // The wrapped error is first raised through OnError, if attached, then stored
                    // on the provider with SetError instead of being rethrown to the provider's
                    // call.
                    ReportEventError(exception);

                    ((ProviderBase)obj).SetError(exception);
                }
            }
        } // FireBucketList
        /// <summary>
        /// Represents the method that will handle the <see cref="Digitalocean.OnEndTransfer"/> event of an <see cref="Digitalocean"/>.
        /// </summary>
        public delegate void OnEndTransferHandler(object sender, DigitaloceanEndTransferEventArgs e);
        /// <include file="DigitaloceanDocs.xml" path="docs/dtsEvent[@name='OnEndTransfer']/*" />
        [Description("This event fires when a document finishes transferring.")]
        public event OnEndTransferHandler OnEndTransfer;
        /// <summary>
        /// This event fires when a document finishes transferring.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FireEndTransfer(int direction)
        {
            // Returns at once when OnEndTransfer has no subscriber. Arguments are built only when
            // someone will see them.
            if (OnEndTransfer != null)
            {
                DigitaloceanEndTransferEventArgs e = new DigitaloceanEndTransferEventArgs();
                e.Charset = obj.GetCharset();

                // The caller's int is copied as is. No mapping to named directions happens here.
                e._Direction = direction;
                try
                {
                    // The same rule as in FireBucketList: marshal only when InvokeThrough is set
                    // to a context other than the current one.
                    if (invoker != null && !Object.ReferenceEquals(invoker, System.Threading.SynchronizationContext.Current))
                    {
                        InvokeEvent(OnEndTransfer, e);
                    }
                    else OnEndTransfer(this, e);
                }
                catch (Exception ex)
                {
                    // Wrapped with code -1 and the EndTransfer handler name, then reported through
                    // OnError and recorded on the provider.
                    MailProtocolException exception = new MailProtocolException(ex, -1, "An unhandled error occurred in the EndTransfer event handler: " + ex.Message);

                    ReportEventError(exception);

                    ((ProviderBase)obj).SetError(exception);
                }
            }
        } // FireEndTransfer
        /// <summary>
        /// Represents the method that will handle the <see cref="Digitalocean.OnError"/> event of an <see cref="Digitalocean"/>.
        /// </summary>
        public delegate void OnErrorHandler(object sender, DigitaloceanErrorEventArgs e);
        /// <include file="DigitaloceanDocs.xml" path="docs/dtsEvent[@name='OnError']/*" />
        [Description("Information about errors during data delivery.")]
        public event OnErrorHandler OnError;
        /// <summary>
        /// This event fires when errors occur during data delivery.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FireError(int errorCode, string description)
        {
            // An OnError subscriber is required for anything to happen. Without one, the
            // provider's error report is not surfaced by this method.
            if (OnError != null)
            {
                DigitaloceanErrorEventArgs e = new DigitaloceanErrorEventArgs();
                e.Charset = obj.GetCharset();

                // Code and description are copied exactly as the caller passed them.
                e._ErrorCode = errorCode;
                e._Description = description;
                try
                {
                    // Follows the same InvokeThrough rule as the other Fire methods, so error
                    // handlers also run on the chosen context.
                    if (invoker != null && !Object.ReferenceEquals(invoker, System.Threading.SynchronizationContext.Current))
                    {
                        InvokeEvent(OnError, e);
                    }
                    else OnError(this, e);
                }
                catch (Exception ex)
                {
                    // Unlike the other Fire methods, a failure inside the OnError handler is only
                    // recorded with SetError. It is not passed to ReportEventError, which would
                    // call OnError, the handler that just failed, a second time.
                    MailProtocolException exception = new MailProtocolException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);

                    ((ProviderBase)obj).SetError(exception);
                }
            }
        } // FireError
        /// <summary>
        /// Represents the method that will handle the <see cref="Digitalocean.OnFragmentComplete"/> event of an <see cref="Digitalocean"/>.
        /// </summary>
        public delegate void OnFragmentCompleteHandler(object sender, DigitaloceanFragmentCompleteEventArgs e);
        /// <include file="DigitaloceanDocs.xml" path="docs/dtsEvent[@name='OnFragmentComplete']/*" />
        [Description("Fires after each part in an automatic multipart upload is complete.")]
        public event OnFragmentCompleteHandler OnFragmentComplete;
        /// <summary>
        /// This event fires after each part in an automatic multipart upload is complete.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt)
        {
            // interrupt is a one-element array used as an in/out slot. The caller's interrupt[0]
            // seeds the handler's Interrupt and receives the handler's choice afterwards.
            if (OnFragmentComplete != null)
            {
                DigitaloceanFragmentCompleteEventArgs e = new DigitaloceanFragmentCompleteEventArgs();
                e.Charset = obj.GetCharset();

                e._FragmentNumber = fragmentNumber;
                e._FragmentCount = fragmentCount;
                // interrupt needs at least one element once a handler is attached. An empty array
                // throws IndexOutOfRangeException here and a null array throws
                // NullReferenceException.
                e._Interrupt = interrupt[0];
                try
                {
                    // Marshalled calls block until the handler finishes, so Interrupt holds the
                    // handler's final value before it is copied back.
                    if (invoker != null && !Object.ReferenceEquals(invoker, System.Threading.SynchronizationContext.Current))
                    {
                        InvokeEvent(OnFragmentComplete, e);
                    }
                    else OnFragmentComplete(this, e);
                }
                catch (Exception ex)
                {
                    // Wrapped with code -1 and reported like the other handler failures.
                    MailProtocolException exception = new MailProtocolException(ex, -1, "An unhandled error occurred in the FragmentComplete event handler: " + ex.Message);

                    ReportEventError(exception);

                    ((ProviderBase)obj).SetError(exception);
                }
                // Copied back even when the handler threw, because this line sits after the
                // try/catch, so a handler that set Interrupt before failing still interrupts. With
                // no handler attached the whole block is skipped and interrupt[0] keeps its
                // incoming value.
                interrupt[0] = e._Interrupt;
            }
        } // FireFragmentComplete
        /// <summary>
        /// Represents the method that will handle the <see cref="Digitalocean.OnHeader"/> event of an <see cref="Digitalocean"/>.
        /// </summary>
        public delegate void OnHeaderHandler(object sender, DigitaloceanHeaderEventArgs e);
        /// <include file="DigitaloceanDocs.xml" path="docs/dtsEvent[@name='OnHeader']/*" />
        [Description("This event is fired every time a header line comes in.")]
        public event OnHeaderHandler OnHeader;
        /// <summary>
        /// This event is fired every time a header line comes in.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FireHeader(string field, string value)
        {
            // Skips all work when no header handler is attached.
            if (OnHeader != null)
            {
                DigitaloceanHeaderEventArgs e = new DigitaloceanHeaderEventArgs();
                e.Charset = obj.GetCharset();

                // Field and value are copied as given. A null from the caller reaches the handler
                // as null.
                e._Field = field;
                e._Value = value;
                try
                {
                    // A marshalled call waits for completion, so header events stay in the order
                    // the caller raises them.
                    if (invoker != null && !Object.ReferenceEquals(invoker, System.Threading.SynchronizationContext.Current))
                    {
                        InvokeEvent(OnHeader, e);
                    }
                    else OnHeader(this, e);
                }
                catch (Exception ex)
                {
                    // The failure message names the Header handler, so the OnError text shows
                    // which event broke.
                    MailProtocolException exception = new MailProtocolException(ex, -1, "An unhandled error occurred in the Header event handler: " + ex.Message);

                    ReportEventError(exception);

                    ((ProviderBase)obj).SetError(exception);
                }
            }
        } // FireHeader
        /// <summary>
        /// Represents the method that will handle the <see cref="Digitalocean.OnLog"/> event of an <see cref="Digitalocean"/>.
        /// </summary>
        public delegate void OnLogHandler(object sender, DigitaloceanLogEventArgs e);
        /// <include file="DigitaloceanDocs.xml" path="docs/dtsEvent[@name='OnLog']/*" />
        [Description("This event fires once for each log message.")]
        public event OnLogHandler OnLog;
        /// <summary>
        /// This event fires once for each log message.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FireLog(int logLevel, string message, string logType)
        {
            // Returns early with no OnLog subscriber, so unobserved log messages cost only a null
            // check.
            if (OnLog != null)
            {
                DigitaloceanLogEventArgs e = new DigitaloceanLogEventArgs();
                e.Charset = obj.GetCharset();

                // Level, message and type are copied unchanged, with no filtering by level.
                e._LogLevel = logLevel;
                e._Message = message;
                e._LogType = logType;
                try
                {
                    // Uses the same InvokeThrough test as the other Fire methods.
                    if (invoker != null && !Object.ReferenceEquals(invoker, System.Threading.SynchronizationContext.Current))
                    {
                        InvokeEvent(OnLog, e);
                    }
                    else OnLog(this, e);
                }
                catch (Exception ex)
                {
                    // A failing log handler is wrapped with code -1 and reported through OnError
                    // like any other handler failure.
                    MailProtocolException exception = new MailProtocolException(ex, -1, "An unhandled error occurred in the Log event handler: " + ex.Message);

                    ReportEventError(exception);

                    ((ProviderBase)obj).SetError(exception);
                }
            }
        } // FireLog
        /// <summary>
        /// Represents the method that will handle the <see cref="Digitalocean.OnMetadataList"/> event of an <see cref="Digitalocean"/>.
        /// </summary>
        public delegate void OnMetadataListHandler(object sender, DigitaloceanMetadataListEventArgs e);
        /// <include file="DigitaloceanDocs.xml" path="docs/dtsEvent[@name='OnMetadataList']/*" />
        [Description("Fires once for each metadata item returned when object information and metadata is retrieved.")]
        public event OnMetadataListHandler OnMetadataList;
        /// <summary>
        /// This event is fired once for each metadata item returned when listing metadata.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FireMetadataList(string name, string value)
        {
            // Builds arguments only when OnMetadataList has a subscriber.
            if (OnMetadataList != null)
            {
                DigitaloceanMetadataListEventArgs e = new DigitaloceanMetadataListEventArgs();
                e.Charset = obj.GetCharset();

                // One name and value pair per call, copied into the internal fields.
                e._Name = name;
                e._Value = value;
                try
                {
                    if (invoker != null && !Object.ReferenceEquals(invoker, System.Threading.SynchronizationContext.Current))
                    {
                        InvokeEvent(OnMetadataList, e);
                    }
                    else OnMetadataList(this, e);
                }
                catch (Exception ex)
                {
                    // The wrapped message names the MetadataList handler.
                    MailProtocolException exception = new MailProtocolException(ex, -1, "An unhandled error occurred in the MetadataList event handler: " + ex.Message);

                    ReportEventError(exception);

                    ((ProviderBase)obj).SetError(exception);
                }
            }
        } // FireMetadataList
        /// <summary>
        /// Represents the method that will handle the <see cref="Digitalocean.OnObjectList"/> event of an <see cref="Digitalocean"/>.
        /// </summary>
        public delegate void OnObjectListHandler(object sender, DigitaloceanObjectListEventArgs e);
        /// <include file="DigitaloceanDocs.xml" path="docs/dtsEvent[@name='OnObjectList']/*" />
        [Description("Fires once for each object, object version, or multipart upload returned when listing such items.")]
        public event OnObjectListHandler OnObjectList;
        /// <summary>
        /// This event is fired once for each object, object version, or multipart upload returned when listing such items.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FireObjectList(string bucketName, string objectName, string lastModified, long size, string ETag, string ownerId, string ownerName, string uploadId, string versionId, bool latestVersion, bool deleted)
        {
            // No argument object is built unless an OnObjectList handler exists.
            if (OnObjectList != null)
            {
                DigitaloceanObjectListEventArgs e = new DigitaloceanObjectListEventArgs();
                e.Charset = obj.GetCharset();

                // All eleven parameters map one-to-one onto fields of the same meaning. Size stays
                // a long, and the two bools are copied as given.
                e._BucketName = bucketName;
                e._ObjectName = objectName;
                e._LastModified = lastModified;
                e._Size = size;
                e._ETag = ETag;
                e._OwnerId = ownerId;
                e._OwnerName = ownerName;
                e._UploadId = uploadId;
                e._VersionId = versionId;
                e._LatestVersion = latestVersion;
                e._Deleted = deleted;
                try
                {
                    // A marshalled call finishes before FireObjectList returns, so the caller
                    // raises the next entry only after the handler has seen this one.
                    if (invoker != null && !Object.ReferenceEquals(invoker, System.Threading.SynchronizationContext.Current))
                    {
                        InvokeEvent(OnObjectList, e);
                    }
                    else OnObjectList(this, e);
                }
                catch (Exception ex)
                {
                    // Handler failures are wrapped with code -1 and go to OnError and SetError.
                    MailProtocolException exception = new MailProtocolException(ex, -1, "An unhandled error occurred in the ObjectList event handler: " + ex.Message);

                    ReportEventError(exception);

                    ((ProviderBase)obj).SetError(exception);
                }
            }
        } // FireObjectList
        /// <summary>
        /// Represents the method that will handle the <see cref="Digitalocean.OnPartList"/> event of an <see cref="Digitalocean"/>.
        /// </summary>
        public delegate void OnPartListHandler(object sender, DigitaloceanPartListEventArgs e);
        /// <include file="DigitaloceanDocs.xml" path="docs/dtsEvent[@name='OnPartList']/*" />
        [Description("Fires once for every part returned when listing a multipart upload's parts.")]
        public event OnPartListHandler OnPartList;
        /// <summary>
        /// This event is fired once for every part returned when listing a multipart upload's parts.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FirePartList(int partNumber, string objectName, string lastModified, long size, string ETag, string ownerId, string ownerName)
        {
            // Returns immediately with no part-list subscriber.
            if (OnPartList != null)
            {
                DigitaloceanPartListEventArgs e = new DigitaloceanPartListEventArgs();
                e.Charset = obj.GetCharset();

                // The seven part values are copied unchanged. The part number is not range-checked
                // here.
                e._PartNumber = partNumber;
                e._ObjectName = objectName;
                e._LastModified = lastModified;
                e._Size = size;
                e._ETag = ETag;
                e._OwnerId = ownerId;
                e._OwnerName = ownerName;
                try
                {
                    if (invoker != null && !Object.ReferenceEquals(invoker, System.Threading.SynchronizationContext.Current))
                    {
                        InvokeEvent(OnPartList, e);
                    }
                    else OnPartList(this, e);
                }
                catch (Exception ex)
                {
                    // The wrapped message names the PartList handler.
                    MailProtocolException exception = new MailProtocolException(ex, -1, "An unhandled error occurred in the PartList event handler: " + ex.Message);

                    ReportEventError(exception);

                    ((ProviderBase)obj).SetError(exception);
                }
            }
        } // FirePartList
        /// <summary>
        /// Represents the method that will handle the <see cref="Digitalocean.OnPrefixList"/> event of an <see cref="Digitalocean"/>.
        /// </summary>
        public delegate void OnPrefixListHandler(object sender, DigitaloceanPrefixListEventArgs e);
        /// <include file="DigitaloceanDocs.xml" path="docs/dtsEvent[@name='OnPrefixList']/*" />
        [Description("Fires once for each common prefix returned when listing objects.")]
        public event OnPrefixListHandler OnPrefixList;
        /// <summary>
        /// This event is fired once for each common prefix returned when listing objects.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FirePrefixList(string bucketName, string prefix)
        {
            // Skips work when no prefix handler is attached.
            if (OnPrefixList != null)
            {
                DigitaloceanPrefixListEventArgs e = new DigitaloceanPrefixListEventArgs();
                e.Charset = obj.GetCharset();

                // Bucket name and prefix are copied as passed.
                e._BucketName = bucketName;
                e._Prefix = prefix;
                try
                {
                    if (invoker != null && !Object.ReferenceEquals(invoker, System.Threading.SynchronizationContext.Current))
                    {
                        InvokeEvent(OnPrefixList, e);
                    }
                    else OnPrefixList(this, e);
                }
                catch (Exception ex)
                {
                    // Failure handling matches the other Fire methods: code -1, OnError, then
                    // SetError.
                    MailProtocolException exception = new MailProtocolException(ex, -1, "An unhandled error occurred in the PrefixList event handler: " + ex.Message);

                    ReportEventError(exception);

                    ((ProviderBase)obj).SetError(exception);
                }
            }
        } // FirePrefixList
        /// <summary>
        /// Represents the method that will handle the <see cref="Digitalocean.OnProgress"/> event of an <see cref="Digitalocean"/>.
        /// </summary>
        public delegate void OnProgressHandler(object sender, DigitaloceanProgressEventArgs e);
        /// <include file="DigitaloceanDocs.xml" path="docs/dtsEvent[@name='OnProgress']/*" />
        [Description("Fires during an upload or download to indicate transfer progress.")]
        public event OnProgressHandler OnProgress;
        /// <summary>
        /// This event is fired while data delivery is in progress.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone)
        {
            // Returns early with no OnProgress subscriber, which keeps frequent progress calls
            // cheap when nobody listens.
            if (OnProgress != null)
            {
                DigitaloceanProgressEventArgs e = new DigitaloceanProgressEventArgs();
                e.Charset = obj.GetCharset();

                e._Direction = direction;
                // Byte counts stay longs. PercentDone is taken from the caller rather than
                // computed from these counts.
                e._BytesTransferred = bytesTransferred;
                e._TotalBytes = totalBytes;
                e._PercentDone = percentDone;
                try
                {
                    // When InvokeThrough is set, each progress call blocks the transferring thread
                    // until the context has run the handler.
                    if (invoker != null && !Object.ReferenceEquals(invoker, System.Threading.SynchronizationContext.Current))
                    {
                        InvokeEvent(OnProgress, e);
                    }
                    else OnProgress(this, e);
                }
                catch (Exception ex)
                {
                    // A failing progress handler is wrapped and reported, not rethrown.
                    MailProtocolException exception = new MailProtocolException(ex, -1, "An unhandled error occurred in the Progress event handler: " + ex.Message);

                    ReportEventError(exception);

                    ((ProviderBase)obj).SetError(exception);
                }
            }
        } // FireProgress
        /// <summary>
        /// Represents the method that will handle the <see cref="Digitalocean.OnSSLServerAuthentication"/> event of an <see cref="Digitalocean"/>.
        /// </summary>
        public delegate void OnSSLServerAuthenticationHandler(object sender, DigitaloceanSSLServerAuthenticationEventArgs e);
        /// <include file="DigitaloceanDocs.xml" path="docs/dtsEvent[@name='OnSSLServerAuthentication']/*" />
        [Description("Fired after the server presents its certificate to the client.")]
        public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
        /// <summary>
        /// Fired after the server presents its certificate to the client.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
        {
            // Returns before touching accept when no handler is attached, so accept[0] then keeps
            // the caller's original value.
            if (OnSSLServerAuthentication != null)
            {
                DigitaloceanSSLServerAuthenticationEventArgs e = new DigitaloceanSSLServerAuthenticationEventArgs();
                // The charset must be set before a handler reads CertEncoded, which decodes with
                // it.
                e.Charset = obj.GetCharset();

                // The byte array is stored by reference. CertEncoded decodes it on each read and
                // does not copy it.
                e._CertEncodedB = certEncoded;
                e._CertSubject = certSubject;
                e._CertIssuer = certIssuer;
                e._Status = status;
                // accept must hold at least one element when a handler is attached. Index 0 seeds
                // the handler's Accept.
                e._Accept = accept[0];
                try
                {
                    // Marshalled handlers finish before this method continues, so Accept holds the
                    // handler's final decision.
                    if (invoker != null && !Object.ReferenceEquals(invoker, System.Threading.SynchronizationContext.Current))
                    {
                        InvokeEvent(OnSSLServerAuthentication, e);
                    }
                    else OnSSLServerAuthentication(this, e);
                }
                catch (Exception ex)
                {
                    // Wrapped with code -1 and reported through OnError, then stored with
                    // SetError.
                    MailProtocolException exception = new MailProtocolException(ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ex.Message);

                    ReportEventError(exception);

                    ((ProviderBase)obj).SetError(exception);
                }
                // Written back after the try/catch, so the handler's Accept value reaches the
                // caller even if the handler later threw.
                accept[0] = e._Accept;
            }
        } // FireSSLServerAuthentication
        /// <summary>
        /// Represents the method that will handle the <see cref="Digitalocean.OnSSLStatus"/> event of an <see cref="Digitalocean"/>.
        /// </summary>
        public delegate void OnSSLStatusHandler(object sender, DigitaloceanSSLStatusEventArgs e);
        /// <include file="DigitaloceanDocs.xml" path="docs/dtsEvent[@name='OnSSLStatus']/*" />
        [Description("Shows the progress of the secure connection.")]
        public event OnSSLStatusHandler OnSSLStatus;
        /// <summary>
        /// Shows the progress of the secure connection.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FireSSLStatus(string message)
        {
            // Skips work without an OnSSLStatus subscriber.
            if (OnSSLStatus != null)
            {
                DigitaloceanSSLStatusEventArgs e = new DigitaloceanSSLStatusEventArgs();
                e.Charset = obj.GetCharset();

                // The status message is copied unchanged.
                e._Message = message;
                try
                {
                    if (invoker != null && !Object.ReferenceEquals(invoker, System.Threading.SynchronizationContext.Current))
                    {
                        InvokeEvent(OnSSLStatus, e);
                    }
                    else OnSSLStatus(this, e);
                }
                catch (Exception ex)
                {
                    // The wrapped message names the SSLStatus handler.
                    MailProtocolException exception = new MailProtocolException(ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex.Message);

                    ReportEventError(exception);

                    ((ProviderBase)obj).SetError(exception);
                }
            }
        } // FireSSLStatus
        /// <summary>
        /// Represents the method that will handle the <see cref="Digitalocean.OnStartTransfer"/> event of an <see cref="Digitalocean"/>.
        /// </summary>
        public delegate void OnStartTransferHandler(object sender, DigitaloceanStartTransferEventArgs e);
        /// <include file="DigitaloceanDocs.xml" path="docs/dtsEvent[@name='OnStartTransfer']/*" />
        [Description("This event fires when a document starts transferring (after the headers).")]
        public event OnStartTransferHandler OnStartTransfer;
        /// <summary>
        /// This event fires when a document starts transferring (after the headers).
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FireStartTransfer(int direction)
        {
            // Returns at once when no start-transfer handler exists.
            if (OnStartTransfer != null)
            {
                DigitaloceanStartTransferEventArgs e = new DigitaloceanStartTransferEventArgs();
                e.Charset = obj.GetCharset();

                // The raw int direction, in the same form that FireTransfer and FireEndTransfer
                // pass.
                e._Direction = direction;
                try
                {
                    if (invoker != null && !Object.ReferenceEquals(invoker, System.Threading.SynchronizationContext.Current))
                    {
                        InvokeEvent(OnStartTransfer, e);
                    }
                    else OnStartTransfer(this, e);
                }
                catch (Exception ex)
                {
                    // Reported with code -1 through OnError and stored on the provider.
                    MailProtocolException exception = new MailProtocolException(ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + ex.Message);

                    ReportEventError(exception);

                    ((ProviderBase)obj).SetError(exception);
                }
            }
        } // FireStartTransfer
        /// <summary>
        /// Represents the method that will handle the <see cref="Digitalocean.OnTransfer"/> event of an <see cref="Digitalocean"/>.
        /// </summary>
        public delegate void OnTransferHandler(object sender, DigitaloceanTransferEventArgs e);
        /// <include file="DigitaloceanDocs.xml" path="docs/dtsEvent[@name='OnTransfer']/*" />
        [Description("This event is fired while a document transfers (delivers document).")]
        public event OnTransferHandler OnTransfer;
        /// <summary>
        /// This event is fired while a document transfers (delivers document).
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text)
        {
            // OnTransfer is also the designer's default event. Without a subscriber this returns
            // immediately.
            if (OnTransfer != null)
            {
                DigitaloceanTransferEventArgs e = new DigitaloceanTransferEventArgs();
                // Required before the handler reads Text, because Text decodes _TextB with this
                // charset.
                e.Charset = obj.GetCharset();

                e._Direction = direction;
                e._BytesTransferred = bytesTransferred;
                e._PercentDone = percentDone;
                // The caller's byte array is stored by reference and only decoded if a handler
                // reads Text.
                e._TextB = text;
                try
                {
                    // A marshalled call blocks the transfer until the handler has run on the
                    // InvokeThrough context.
                    if (invoker != null && !Object.ReferenceEquals(invoker, System.Threading.SynchronizationContext.Current))
                    {
                        InvokeEvent(OnTransfer, e);
                    }
                    else OnTransfer(this, e);
                }
                catch (Exception ex)
                {
                    // Transfer handler failures follow the same wrap, report and store path as the
                    // other events.
                    MailProtocolException exception = new MailProtocolException(ex, -1, "An unhandled error occurred in the Transfer event handler: " + ex.Message);

                    ReportEventError(exception);

                    ((ProviderBase)obj).SetError(exception);
                }
            }
        } // FireTransfer
        /// <summary>
        /// Raises OnError directly on the current thread, not through InvokeThrough, with the code
        /// and text taken from the wrapped exception. Charset is left unset, and nothing in the
        /// error arguments reads it.
        /// </summary>
        private void ReportEventError(MailProtocolException ce)
        {
            // With no OnError subscriber the failure is not raised here. Only the caller's
            // SetError records it.
            if (OnError != null)
            {
                DigitaloceanErrorEventArgs e = new DigitaloceanErrorEventArgs();
                e._ErrorCode = ce.GetErrorCode();

                e._Description = ce.GetErrorText();

                OnError(this, e);
            }
        }

        /// <summary>
        /// Null by default, which means handlers run on whatever thread calls the Fire method.
        /// </summary>
        private System.Threading.SynchronizationContext invoker;
        /// <include file="DigitaloceanDocs.xml" path="docs/dtsControlInvoker/*" />
        [DefaultValue(null), Browsable(true)]
        [Description("If set to a valid Control, all event calls are synchronized through it.")]
        public System.Threading.SynchronizationContext InvokeThrough
        {
            get { return invoker; }
            // Takes effect on the next Fire call. Setting null turns marshalling off.
            set { invoker = value; }
        }

        /// <summary>
        /// Posts the handler call to invoker and blocks the caller until it has run, which turns
        /// the asynchronous Post into a synchronous call. Values a handler changes, such as
        /// Interrupt or Accept, are therefore final before the Fire method copies them out. syncObj
        /// is held while posting and waiting.
        /// </summary>
        private void InvokeEvent(Delegate onEventDelegate, object onEventArgs)
        {
            lock (syncObj)
            {
                // finished and error are captured by the posted delegate, which is how completion
                // and failure travel back from the context's thread.
                bool finished = false;
                System.Exception error = null;
                invoker.Post(delegate(object obj)
                {
                    try
                    {
                        // DynamicInvoke wraps handler exceptions in TargetInvocationException, so
                        // the inner exception is taken to keep the handler's own exception.
                        onEventDelegate.DynamicInvoke(new object[] { this, onEventArgs });
                    }
                    catch (System.Exception ex) { error = ex.InnerException ?? ex; }
                    finally
                    {
                        // Set in finally so the wait loop ends whether the handler succeeds or
                        // throws.
                        finished = true;
                    }
                }, null);
                // Repeatedly waits on syncObj, passing 10 each time, until the posted callback has
                // run. The loop has no overall limit.
                while (!finished)
                {
                    PlatformUtil.WaitOnMonitor(syncObj, 10);

                }
                // Rethrown on the calling thread, so the Fire method's catch treats marshalled and
                // direct handler failures the same way.
                if (error != null) throw error;
            }
        }
        #endregion
        #region Properties

        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='SyncRoot']/*" />
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Description("Gets or sets an object that can be used to synchronize access to this component.")]
        [Browsable(false)]
        public object SyncRoot
        {
            set
            { 
                // Stored on the provider, not on this component. The getter returns whatever the
                // provider holds.
                obj.SetSyncRoot(value);

            }
            get
            { 
                return obj.GetSyncRoot();

            }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='AccessKey']/*"/>
        [Category("DigitalOcean")]
        [Browsable(true)]
        [Description("The access key to use for authentication.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue("")]
        public string AccessKey
        {
            // Each provider-backed property from here on uses this pattern: a
            // MailProtocolException from the provider is rethrown as a
            // CloudStorageDigitaloceanException wrapping it, while any other exception passes
            // through unchanged.
            get { try { return obj.GetAccessKey(); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
            set { try { obj.SetAccessKey(value); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='AccessPolicy']/*"/>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Category("DigitalOcean")]
        [Browsable(true)]
        [Description("The canned access policy to apply to a bucket or object.")]
        [DefaultValue(DigitaloceanAccessPolicies.ptPrivate)]
        public DigitaloceanAccessPolicies AccessPolicy
        {
            // Stored on the provider as an int. The casts rely on the enum values matching the
            // provider's numbers, and an int with no named member still casts without error. The
            // constructor's SetAccessPolicy(0) sets the starting value.
            get { try { return (DigitaloceanAccessPolicies)obj.GetAccessPolicy(); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
            set { try { obj.SetAccessPolicy((int)value); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='Bucket']/*"/>
        [Category("DigitalOcean")]
        [Browsable(true)]
        [Description("Selects a bucket.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue("")]
        public string Bucket
        {
            // Starts as "" from the constructor. The value lives on the provider, so Reset or
            // other provider actions can change what this returns.
            get { try { return obj.GetBucket(); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
            set { try { obj.SetBucket(value); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='Buckets']/*"/>
        [Category("DigitalOcean")]
        [Browsable(false)]
        [Description("A collection of buckets.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public S3BucketList Buckets
        {
            // Each read builds a new S3BucketList around the provider's list, passing true, so two
            // reads give two distinct wrapper objects.
            get { try { return new S3BucketList(obj.GetBuckets(), true); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='ContentDisposition']/*"/>
        [Category("DigitalOcean")]
        [Browsable(false)]
        [Description("Content disposition to send for an object.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DefaultValue("")]
        public string ContentDisposition
        {
            // A plain string handed to and read from the provider, with no validation here.
            get { try { return obj.GetContentDisposition(); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
            set { try { obj.SetContentDisposition(value); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='ContentType']/*"/>
        [Category("DigitalOcean")]
        [Browsable(false)]
        [Description("Content type to send for an object.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DefaultValue("")]
        public string ContentType
        {
            // Like ContentDisposition, a provider-held string. It is hidden from designer
            // serialization, so it is set only in code.
            get { try { return obj.GetContentType(); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
            set { try { obj.SetContentType(value); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='EncryptionAlgorithm']/*"/>
        [Category("DigitalOcean")]
        [Browsable(true)]
        [Description("The encryption algorithm.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(DigitaloceanEncryptionAlgorithms.eaAES)]
        public DigitaloceanEncryptionAlgorithms EncryptionAlgorithm
        {
            // The constructor sets 0 through SetEncryptionAlgorithm. The enum casts assume the
            // provider's numbering matches the enum.
            get { try { return (DigitaloceanEncryptionAlgorithms)obj.GetEncryptionAlgorithm(); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
            set { try { obj.SetEncryptionAlgorithm((int)value); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='EncryptionPassword']/*"/>
        [Category("DigitalOcean")]
        [Browsable(false)]
        [Description("The encryption password.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DefaultValue("")]
        public string EncryptionPassword
        {
            // Marked Hidden for designer serialization, so a value assigned in code is not written
            // into generated designer code.
            get { try { return obj.GetEncryptionPassword(); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
            set { try { obj.SetEncryptionPassword(value); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='Firewall']/*"/>
        [Category("DigitalOcean")]
        [Browsable(true)]
        [Description("A set of properties related to firewall access.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Firewall Firewall
        {
            // Each read wraps the provider's FirewallSettings2 in a new Firewall, or returns null
            // when the provider has none. The setter unwraps its value, and null passes through as
            // null.
            get { try { FirewallSettings2 rtrn  = obj.GetFirewall(); return rtrn != null ? new Firewall(rtrn) : null; } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
            set { try { obj.SetFirewall(value != null ? value.Unwrap() : null); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
        }

        /// <summary>
        /// A designer hook found by naming convention. Firewall is written to designer code only
        /// when the getter returns non-null, and each call of this hook builds a wrapper through
        /// the getter.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        private bool ShouldSerializeFirewall()
        {
            return (this.Firewall != null);
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='FollowRedirects']/*"/>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Category("DigitalOcean")]
        [Browsable(true)]
        [Description("Determines what happens when the server issues a redirect.")]
        [DefaultValue(DigitaloceanFollowRedirects.frNever)]
        public DigitaloceanFollowRedirects FollowRedirects
        {
            // The constructor starts this at 0 through SetFollowRedirects. The value is cast
            // between int and enum in both directions.
            get { try { return (DigitaloceanFollowRedirects)obj.GetFollowRedirects(); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
            set { try { obj.SetFollowRedirects((int)value); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='Idle']/*"/>
        [Category("DigitalOcean")]
        [Browsable(true)]
        [ReadOnly(true)]
        [Description("The current status of the component.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DefaultValue(true)]
        public bool Idle
        {
            // Read-only. It reports obj.IsIdle() at the moment of the read, so two reads can
            // differ.
            get { try { return obj.IsIdle(); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='LocalFile']/*"/>
        [Category("DigitalOcean")]
        [Browsable(true)]
        [Description("The location of the local file.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue("")]
        public string LocalFile
        {
            // Starts as "" from the constructor. The Overwrite property sits next to it on the
            // provider.
            get { try { return obj.GetLocalFile(); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
            set { try { obj.SetLocalFile(value); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='LocalHost']/*"/>
        [Category("DigitalOcean")]
        [Browsable(true)]
        [Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DefaultValue("")]
        public string LocalHost
        {
            // Hidden from serialization. The value is passed to the provider unchanged.
            get { try { return obj.GetLocalHost(); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
            set { try { obj.SetLocalHost(value); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='Metadata']/*"/>
        [Category("DigitalOcean")]
        [Browsable(false)]
        [Description("A collection of metadata items.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public S3MetadataList Metadata
        {
            // Unlike Buckets, Objects, Parts and ParsedHeaders, this wrapper is built with false,
            // as is QueryParams.
            get { try { return new S3MetadataList(obj.GetMetadata(), false); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='ObjectData']/*"/>
        [Category("DigitalOcean")]
        [Browsable(false)]
        [Description("The data that was downloaded, or that should be uploaded.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public byte[] ObjectDataB
        {
            // Returns the provider's current byte array as the provider gives it.
            get { try { return obj.GetObjectData(); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
            // The setter clones the caller's array, so later writes into that array do not alter
            // the stored data. null passes through as null.
            set { try { obj.SetObjectData(value != null ? (byte[])value.Clone() : null); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
        }

        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='ObjectData']/*"/>
        [Category("DigitalOcean")]
        [Browsable(false)]
        [Description("The data that was downloaded, or that should be uploaded.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DefaultValue("")]
        public string ObjectData
        {
            // A string view of the same provider bytes as ObjectDataB. Reads pass the bytes and
            // the provider's current charset to TextEncoding.T, and writes pass the string and
            // that charset to TextEncoding.a.
            get { try { return TextEncoding.T(obj.GetObjectData(), obj.GetCharset()); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
            set { try { obj.SetObjectData(TextEncoding.a(value, obj.GetCharset())); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
        }

        /// <summary>
        /// A method form of setting object data from an offset and length. The three arguments go
        /// to ByteSlicer.T and its result is stored, with MailProtocolException wrapped like the
        /// properties.
        /// </summary>
        public void SetObjectData(byte[] value, int offset, int length)
        {
            try { obj.SetObjectData(ByteSlicer.T(value, offset, length)); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='ObjectDelimiter']/*"/>
        [Category("DigitalOcean")]
        [Browsable(false)]
        [Description("The delimiter string to use when listing objects.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DefaultValue("")]
        public string ObjectDelimiter
        {
            // The delimiter is held by the provider as given. An empty string is the designer
            // default.
            get { try { return obj.GetObjectDelimiter(); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
            set { try { obj.SetObjectDelimiter(value); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='ObjectMarker']/*"/>
        [Category("DigitalOcean")]
        [Browsable(false)]
        [Description("A marker indicating what page of objects to return next.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DefaultValue("")]
        public string ObjectMarker
        {
            // ObjectMarker, PartMarker and VersionMarker are plain strings on the provider. This
            // class neither reads nor advances them.
            get { try { return obj.GetObjectMarker(); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
            set { try { obj.SetObjectMarker(value); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='ObjectPrefix']/*"/>
        [Category("DigitalOcean")]
        [Browsable(false)]
        [Description("A prefix used to restrict the results returned when listing objects.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DefaultValue("")]
        public string ObjectPrefix
        {
            // Stored on the provider unchanged. The designer default is "".
            get { try { return obj.GetObjectPrefix(); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
            set { try { obj.SetObjectPrefix(value); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='Objects']/*"/>
        [Category("DigitalOcean")]
        [Browsable(false)]
        [Description("A collection of objects.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public S3ObjectList Objects
        {
            // A new S3ObjectList around the provider's list on every read, built with true.
            get { try { return new S3ObjectList(obj.GetObjects(), true); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='OtherHeaders']/*"/>
        [Category("DigitalOcean")]
        [Browsable(false)]
        [Description("This property includes other headers as determined by the user (optional).")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DefaultValue("")]
        public string OtherHeaders
        {
            // Free-form header text passed to the provider with no parsing here.
            get { try { return obj.GetOtherHeaders(); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
            set { try { obj.SetOtherHeaders(value); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='Overwrite']/*"/>
        [Category("DigitalOcean")]
        [Browsable(true)]
        [Description("Determines if local files are overwritten.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(false)]
        public bool Overwrite
        {
            // Starts false from the constructor, matching DefaultValue(false).
            get { try { return obj.GetOverwrite(); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
            set { try { obj.SetOverwrite(value); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='ParsedHeaders']/*"/>
        [Category("DigitalOcean")]
        [Browsable(false)]
        [Description("This property includes a collection of headers returned from the last request.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public HeaderList ParsedHeaders
        {
            // Each read wraps the provider's parsed headers in a new HeaderList built with true.
            get { try { return new HeaderList(obj.GetParsedHeaders(), true); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='PartMarker']/*"/>
        [Category("DigitalOcean")]
        [Browsable(false)]
        [Description("A marker indicating what page of parts to return next.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DefaultValue("")]
        public string PartMarker
        {
            // The provider holds this marker. Like the other markers, it is hidden from designer
            // serialization.
            get { try { return obj.GetPartMarker(); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
            set { try { obj.SetPartMarker(value); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='Parts']/*"/>
        [Category("DigitalOcean")]
        [Browsable(false)]
        [Description("A collection of multipart upload parts.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public S3PartList Parts
        {
            // Each read returns a new S3PartList built with true around the provider's parts.
            get { try { return new S3PartList(obj.GetParts(), true); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='Proxy']/*"/>
        [Category("DigitalOcean")]
        [Browsable(true)]
        [Description("This property includes a set of properties related to proxy access.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Proxy Proxy
        {
            // The getter reads GetProxy while the setter calls SetProxySettings. Both map null to
            // null and wrap or unwrap the settings like Firewall does.
            get { try { ProxySettings rtrn  = obj.GetProxy(); return rtrn != null ? new Proxy(rtrn) : null; } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
            set { try { obj.SetProxySettings(value != null ? value.Unwrap() : null); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
        }

        /// <summary>
        /// The designer persists Proxy only when the getter returns non-null, and each check builds
        /// a new wrapper.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        private bool ShouldSerializeProxy()
        {
            return (this.Proxy != null);
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='QueryParams']/*"/>
        [Category("DigitalOcean")]
        [Browsable(true)]
        [Description("Additional query parameters to be included in the request.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public QueryParamList QueryParams
        {
            // Read-only property. Each read returns a new QueryParamList built with false around
            // the provider's list.
            get { try { return new QueryParamList(obj.GetQueryParams(), false); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='Range']/*"/>
        [Category("DigitalOcean")]
        [Browsable(false)]
        [Description("The range of bytes to request.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DefaultValue("")]
        public string Range
        {
            // A free-form string given to the provider. This class neither parses nor validates
            // it.
            get { try { return obj.GetRange(); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
            set { try { obj.SetRange(value); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='Region']/*"/>
        [Category("DigitalOcean")]
        [Browsable(true)]
        [Description("The region the component will make requests against.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue("nyc3")]
        public string Region
        {
            // The DefaultValue nyc3 matches the constructor's SetRegion, so the designer omits
            // Region unless it is changed.
            get { try { return obj.GetRegion(); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
            set { try { obj.SetRegion(value); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='SecretKey']/*"/>
        [Category("DigitalOcean")]
        [Browsable(true)]
        [Description("The secret key to use for authentication.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue("")]
        public string SecretKey
        {
            // The constructor starts it at "", matching the DefaultValue.
            get { try { return obj.GetSecretKey(); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
            set { try { obj.SetSecretKey(value); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='SSLAcceptServerCert']/*"/>
        [Category("DigitalOcean")]
        [Browsable(true)]
        [Editor("nsoftware.CloudStorage.CertificateUITypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        [Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Certificate SSLAcceptServerCert
        {
            // Each read wraps the provider's CertificateHandle in a new Certificate, or returns
            // null. The setter unwraps its value, and null passes through.
            get { try { CertificateHandle rtrn  = obj.GetSslAcceptServerCert(); return rtrn != null ? new Certificate(rtrn) : null; } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
            set { try { obj.SetSslAcceptServerCert(value != null ? value.Unwrap() : null); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
        }

        /// <summary>
        /// The designer persists this certificate only when one is set.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        private bool ShouldSerializeSSLAcceptServerCert()
        {
            return (SSLAcceptServerCert != null);
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='SSLCert']/*"/>
        [Category("DigitalOcean")]
        [Browsable(true)]
        [Editor("nsoftware.CloudStorage.CertificateUITypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        [Description("The certificate to be used during SSL negotiation.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Certificate SSLCert
        {
            // The getter uses obj directly, while the setter goes through the
            // ISslCertificateSettings interface. Both keep null as null.
            get { try { CertificateHandle rtrn  = obj.GetSslCert(); return rtrn != null ? new Certificate(rtrn) : null; } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
            set { try { ((ISslCertificateSettings)obj).SetSslCert(value != null ? value.Unwrap() : null); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
        }

        /// <summary>
        /// As with the accepted server certificate, the designer writes SSLCert only when it is
        /// non-null.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        private bool ShouldSerializeSSLCert()
        {
            return (SSLCert != null);
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='SSLProvider']/*"/>
        [Category("DigitalOcean")]
        [Browsable(true)]
        [Description("This specifies the SSL/TLS implementation to use.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(DigitaloceanSSLProviders.sslpAutomatic)]
        public DigitaloceanSSLProviders SSLProvider
        {
            // The constructor starts this at 0 through SetSslProvider. The value is cast between
            // int and enum in both directions.
            get { try { return (DigitaloceanSSLProviders)obj.GetSslProvider(); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
            set { try { obj.SetSslProvider((int)value); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='SSLServerCert']/*"/>
        [Category("DigitalOcean")]
        [Browsable(true)]
        [ReadOnly(true)]
        [Description("The server certificate for the last established connection.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Certificate SSLServerCert
        {
            // Read-only. The value is wrapped fresh from the provider on each read, or null when
            // the provider has none.
            get { try { CertificateHandle rtrn  = obj.GetSslServerCert(); return rtrn != null ? new Certificate(rtrn) : null; } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
        }

        /// <summary>
        /// Always false, so the designer never persists this certificate, even though the property
        /// is marked for content serialization.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        private bool ShouldSerializeSSLServerCert()
        {
            return false;
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='StartByte']/*"/>
        [Category("DigitalOcean")]
        [Browsable(false)]
        [Description("The byte offset from which to resume the upload or download.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DefaultValue(0L)]
        public long StartByte
        {
            // A long offset passed to the provider unchanged. No range check happens here.
            get { try { return obj.GetStartByte(); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
            set { try { obj.SetStartByte(value); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='Timeout']/*"/>
        [Category("DigitalOcean")]
        [Browsable(true)]
        [Description("A timeout for the component.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(60)]
        public int Timeout
        {
            // The getter reads through the ITimeoutSettings interface's J, while the setter calls
            // obj.SetTimeout. The constructor's SetTimeout(60) matches DefaultValue(60).
            get { try { return ((ITimeoutSettings)obj).J(); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
            set { try { obj.SetTimeout(value); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='UseVirtualHosting']/*"/>
        [Category("DigitalOcean")]
        [Browsable(false)]
        [Description("Determines which style request to use.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DefaultValue(true)]
        public bool UseVirtualHosting
        {
            // The constructor leaves this at the provider's own starting value. The designer
            // assumes true as its default.
            get { try { return obj.GetUseVirtualHosting(); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
            set { try { obj.SetUseVirtualHosting(value); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='VersionId']/*"/>
        [Category("DigitalOcean")]
        [Browsable(false)]
        [Description("The object version to make requests against.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DefaultValue("")]
        public string VersionId
        {
            // A provider-held string, "" by designer default.
            get { try { return obj.GetVersionId(); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
            set { try { obj.SetVersionId(value); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
        }

        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='VersioningEnabled']/*"/>
        [Obsolete("Please use the CheckVersioningEnabled method or the EnableVersioning method or the DisableVersioning method instead.")]
        [Category("DigitalOcean")]
        [Browsable(false)]
        [Description("Controls whether versioning is enabled for the currently selected bucket.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DefaultValue(false)]
        public bool VersioningEnabled
        {
            // Marked Obsolete, so each use triggers a compiler warning pointing to
            // CheckVersioningEnabled, EnableVersioning and DisableVersioning, which the methods
            // below forward to the provider.
            get { try { return obj.GetVersioningEnabled(); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
            set { try { obj.SetVersioningEnabled(value); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsProp[@name='VersionMarker']/*"/>
        [Category("DigitalOcean")]
        [Browsable(false)]
        [Description("A marker indicating what page of object versions to return next.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DefaultValue("")]
        public string VersionMarker
        {
            // A paging marker kept on the provider like ObjectMarker and PartMarker.
            get { try { return obj.GetVersionMarker(); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
            set { try { obj.SetVersionMarker(value); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); } }
        }

        #endregion
        #region Methods


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsMethod[@name='AbortMultipartUpload']/*" />
        public void AbortMultipartUpload(string objectName, string uploadId)
        {
            // Each operation method runs RTKCheck outside its try block. A license-check failure
            // therefore surfaces as thrown, while provider MailProtocolExceptions become
            // CloudStorageDigitaloceanException.
            RTKCheck();
            try {  obj.AbortMultipartUpload(objectName, uploadId); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsMethod[@name='AddMetadata1']/*" />
        public void AddMetadata(string name, string value)
        {
            // Forwards the name and value unchanged after the license check.
            RTKCheck();
            try {  obj.AddMetadata(name, value); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsMethod[@name='AddQueryParam']/*" />
        public void AddQueryParam(string name, string value)
        {
            // Forwards one query parameter to the provider. Nothing here removes duplicates.
            RTKCheck();
            try {  obj.AddQueryParam(name, value); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsMethod[@name='BucketExists']/*" />
        public bool BucketExists()
        {
            // Returns the provider's answer, with failures wrapped as
            // CloudStorageDigitaloceanException.
            RTKCheck();
            try { return obj.BucketExists(); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsMethod[@name='CheckVersioningEnabled']/*" />
        public bool CheckVersioningEnabled()
        {
            // The method alternative to the obsolete VersioningEnabled getter.
            RTKCheck();
            try { return obj.CheckVersioningEnabled(); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsMethod[@name='CompleteMultipartUpload']/*" />
        public void CompleteMultipartUpload(string objectName, string uploadId)
        {
            // Takes the same objectName and uploadId pair as AbortMultipartUpload, ListParts and
            // UploadPart.
            RTKCheck();
            try {  obj.CompleteMultipartUpload(objectName, uploadId); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsMethod[@name='Config']/*" />
        public string Config(string configurationString)
        {
            // These four keys are answered locally, before RTKCheck and without the provider, and
            // must match exactly. For example, "nodeid" or " NodeID" with a leading space falls
            // through to the provider instead.
            if (configurationString == "NodeID") return NodeIdentity.B();
            else if (configurationString == "BuildInfo") return "22.0.8669";
            else if (configurationString == "MajorVersion") return "22";
            else if (configurationString == "LicenseInfo") return LicenseKeyHelper.x(21, typeof(Digitalocean), rtk, "");
            else
            {
                // Strings starting with UseFIPSCompliantAPI, ignoring leading whitespace and case,
                // that also contain '=' after position 0 first pass rtk to LicenseKeyHelper.r. For
                // example, " usefipscompliantapi=true" matches, while "UseFIPSCompliantAPI" with
                // no '=' does not. A null string fails both tests, because ?. yields null and null
                // == true is false.
                if (configurationString?.TrimStart().StartsWith("UseFIPSCompliantAPI", StringComparison.CurrentCultureIgnoreCase) == true &&
                    configurationString?.IndexOf('=') > 0)
                {
                    LicenseKeyHelper.r(rtk);
                }

                // Every other string, including null, reaches the provider's ApplyConfig after
                // RTKCheck, and its return value is passed straight back.
                RTKCheck();
                try { return obj.ApplyConfig(configurationString); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); }
            } 
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsMethod[@name='CopyObject']/*" />
        public void CopyObject(string srcObjectName, string destBucket, string destObjectName)
        {
            // The source comes from the current provider state. The destination bucket and name
            // are passed explicitly.
            RTKCheck();
            try {  obj.CopyObject(srcObjectName, destBucket, destObjectName); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsMethod[@name='CopyPart']/*" />
        public void CopyPart(string srcObjectName, string destBucket, string destObjectName, int destPartNumber, string destUploadId)
        {
            // Like CopyObject, but it targets a numbered part of an existing multipart upload.
            RTKCheck();
            try {  obj.CopyPart(srcObjectName, destBucket, destObjectName, destPartNumber, destUploadId); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsMethod[@name='CreateBucket']/*" />
        public void CreateBucket()
        {
            // Takes no arguments, so the bucket comes from provider state rather than from this
            // call.
            RTKCheck();
            try {  obj.CreateBucket(); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsMethod[@name='CreateObject']/*" />
        public void CreateObject(string objectName)
        {
            // Forwards the object name after the license check.
            RTKCheck();
            try {  obj.CreateObject(objectName); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsMethod[@name='DeleteBucket']/*" />
        public void DeleteBucket()
        {
            // Takes no bucket argument, like CreateBucket.
            RTKCheck();
            try {  obj.DeleteBucket(); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsMethod[@name='DeleteObject']/*" />
        public void DeleteObject(string objectName)
        {
            // Forwards one object name. Nothing here checks it for null or empty.
            RTKCheck();
            try {  obj.DeleteObject(objectName); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsMethod[@name='DisableVersioning']/*" />
        public void DisableVersioning()
        {
            // Paired with EnableVersioning. Both replace setting the obsolete VersioningEnabled
            // property.
            RTKCheck();
            try {  obj.DisableVersioning(); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsMethod[@name='DoEvents']/*" />
        public void DoEvents()
        {
            // Also passes through RTKCheck before handing control to the provider.
            RTKCheck();
            try {  obj.DoEvents(); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsMethod[@name='EnableVersioning']/*" />
        public void EnableVersioning()
        {
            // Forwarded after RTKCheck, with MailProtocolException wrapped like every other
            // operation.
            RTKCheck();
            try {  obj.EnableVersioning(); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsMethod[@name='GetBucketLocation']/*" />
        public string GetBucketLocation()
        {
            // Returns the provider's string unchanged.
            RTKCheck();
            try { return obj.GetBucketLocation(); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsMethod[@name='GetLink']/*" />
        public string GetLink(string objectName, int expires)
        {
            // expires is an int passed unchanged. No unit conversion or range check happens here.
            RTKCheck();
            try { return obj.GetLink(objectName, expires); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsMethod[@name='GetObject']/*" />
        public void GetObject(string objectName)
        {
            // The download target is whatever the provider is configured with, such as LocalFile,
            // ObjectData or a download stream.
            RTKCheck();
            try {  obj.GetObject(objectName); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsMethod[@name='GetObjectInfo']/*" />
        public void GetObjectInfo(string objectName)
        {
            // Forwards the object name. No data is returned by this method itself.
            RTKCheck();
            try {  obj.GetObjectInfo(objectName); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsMethod[@name='Interrupt']/*" />
        public void Interrupt()
        {
            // Even Interrupt runs RTKCheck first, so a check that has not yet succeeded runs
            // before the interrupt is forwarded.
            RTKCheck();
            try {  obj.Interrupt(); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsMethod[@name='ListBuckets']/*" />
        public void ListBuckets()
        {
            // Returns void. Nothing is returned to the caller directly.
            RTKCheck();
            try {  obj.ListBuckets(); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsMethod[@name='ListMultipartUploads']/*" />
        public void ListMultipartUploads()
        {
            // Forwarded after RTKCheck with the standard exception wrapping.
            RTKCheck();
            try {  obj.ListMultipartUploads(); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsMethod[@name='ListObjects']/*" />
        public void ListObjects()
        {
            // Uses the current provider state for bucket, prefix, delimiter and marker, since it
            // takes no arguments.
            RTKCheck();
            try {  obj.ListObjects(); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsMethod[@name='ListParts']/*" />
        public void ListParts(string objectName, string uploadId)
        {
            // Takes the same objectName and uploadId pair as the other multipart methods.
            RTKCheck();
            try {  obj.ListParts(objectName, uploadId); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsMethod[@name='ListVersions']/*" />
        public void ListVersions()
        {
            // Like ListObjects, it takes no arguments and relies on provider state.
            RTKCheck();
            try {  obj.ListVersions(); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsMethod[@name='Reset']/*" />
        public void Reset()
        {
            // Resets the provider only. rtk, rtk_pass, invoker and the stored license live on this
            // component and keep their values.
            RTKCheck();
            try {  obj.Reset(); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsMethod[@name='ResetHeaders']/*" />
        public void ResetHeaders()
        {
            // Forwarded to the provider, with failures wrapped like the other methods.
            RTKCheck();
            try {  obj.ResetHeaders(); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsMethod[@name='SendCustomRequest']/*" />
        public void SendCustomRequest(string httpMethod, string objectName, string requestBody)
        {
            // The method, object name and body are forwarded as strings. This class does not
            // validate the method name.
            RTKCheck();
            try {  obj.SendCustomRequest(httpMethod, objectName, requestBody); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsMethod[@name='SetDownloadStream']/*" />
        public void SetDownloadStream(System.IO.Stream downloadStream)
        {
            // The stream is cast to IStreamAdapter before forwarding. A stream that does not
            // implement it throws InvalidCastException, which is not wrapped, while null casts to
            // null.
            RTKCheck();
            try {  obj.SetDownloadStream((IStreamAdapter)downloadStream); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsMethod[@name='SetUploadStream']/*" />
        public void SetUploadStream(System.IO.Stream uploadStream)
        {
            // Same cast rule as SetDownloadStream: the upload stream must implement
            // IStreamAdapter.
            RTKCheck();
            try {  obj.SetUploadStream((IStreamAdapter)uploadStream); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsMethod[@name='StartMultipartUpload']/*" />
        public string StartMultipartUpload(string objectName)
        {
            // Returns the provider's string result unchanged.
            RTKCheck();
            try { return obj.StartMultipartUpload(objectName); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsMethod[@name='UpdateBucketACL']/*" />
        public void UpdateBucketACL()
        {
            // Takes no bucket argument and applies to the bucket held in provider state.
            RTKCheck();
            try {  obj.UpdateBucketACL(); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsMethod[@name='UpdateObjectACL']/*" />
        public void UpdateObjectACL(string objectName)
        {
            // Forwards the object name. The access policy applied is whatever the provider
            // currently holds.
            RTKCheck();
            try {  obj.UpdateObjectACL(objectName); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); }
        }


        /// <include file="DigitaloceanDocs.xml" path="docs/dtsMethod[@name='UploadPart']/*" />
        public void UploadPart(string objectName, int partNumber, string uploadId)
        {
            // The part number and upload id are passed unchecked. Any range rules belong to the
            // provider.
            RTKCheck();
            try {  obj.UploadPart(objectName, partNumber, uploadId); } catch (MailProtocolException ex) { throw new CloudStorageDigitaloceanException(ex); }
        }

        #endregion
    }
}
