/*
 * Manages one current X.509 certificate and a collection of keys, and carries out the component's
 * certificate work. That work covers creating, issuing, importing, exporting and saving
 * certificates, building and signing certificate requests, listing stores, keys and certificates,
 * and checking whether a chain is trusted. A caller first chooses a store through storeType,
 * storeData and storePassword and then calls an operation. Most operations open a store object
 * chosen by OpenStore or CanUseNativeApi, work on it, and close it in a finally block. Named
 * settings reach the fields through ApplyConfig, which either returns a value or changes it.
 * Listing methods start a fresh output writer and report each entry through the Write* methods,
 * which also raise the owner's events.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using nsoftware.Sys.Internal.Public;
namespace BlobStorage {
    /// <summary>
    /// Passes the base's SyncRoot on to any Pkcs11Session that the PKCS11DllPath setting creates.
    /// </summary>
    internal sealed class CertificateManager : ProviderBase {
        /// <summary>
        /// Native callback handed to EnumSystemStores by the two store-listing methods. The
        /// constructor assigns it only on Windows when the internal API was not requested;
        /// otherwise it stays null.
        /// </summary>
        private event CryptoApi.EnumStoreCallback storeCallback;

        /// <summary>
        /// Current certificate. Several operations throw error 272 while it is null. ResetDefaults,
        /// which the constructor runs, replaces this initial handle with null. Assign it through
        /// SetCertificate so that extensions is refreshed along with it.
        /// </summary>
        private CertificateHandle certificate = new CertificateHandle();
        /// <summary>
        /// Extensions copied from the current certificate by SetCertificate. GenerateCsr writes
        /// them into the request, and CreateCertificate and IssueCertificate pass them to CreatePfx
        /// when customExtensions is empty.
        /// </summary>
        private ObjectList2 extensions = new ObjectList2();
        /// <summary>
        /// Extensions set through settings while no certificate is loaded, or through the
        /// CertCustomExtension* settings. When it holds at least one item, CreatePfx receives it
        /// instead of extensions. SetCustomExtension updates the first item with a matching OID
        /// rather than adding a second one.
        /// </summary>
        private ObjectList2 customExtensions = new ObjectList2();
        /// <summary>
        /// Key size in bits. It is passed to CreateKey and CreatePfx and is changed through
        /// CertKeyLength.
        /// </summary>
        private int keyLength = 2048;
        /// <summary>
        /// Disposition passed to the native store import calls. GetImportActionName maps the
        /// default 3 to CERT_STORE_ADD_REPLACE_EXISTING when logging.
        /// </summary>
        private int importCertAction = 3;
        /// <summary>
        /// When this holds 99, ImportCertificate skips ValidateStoreType. Any other value is
        /// checked against the type detected for the imported data.
        /// </summary>
        private int importCertStoreType = 99;
        /// <summary>
        /// ResetDefaults sets this to 1, and SetKeyType allows only 1 or 2. The value is passed to
        /// ImportKeyContainer in GenerateKey and to ImportSignedRequest in ImportSignedCsr.
        /// </summary>
        private int keyType = 0;
        private int keyExponent = 0;
        /// <summary>
        /// Selects the kind of store for every store operation. In the code shown, 0 and 1 are the
        /// Windows user and machine stores, 2 and 6 read storeData as a file path, 3 and 7 hold
        /// content in storeData, and 20 or 23 are opened through Pkcs11Session.
        /// </summary>
        private int storeType = 0;
        /// <summary>
        /// Validity length passed to CreatePfx and to both CSR signing paths.
        /// </summary>
        private int validityDays = 365;
        /// <summary>
        /// Start offset for validity, passed alongside validityDays.
        /// </summary>
        private int validityOffset = 0;
        /// <summary>
        /// When non-empty, this is passed as the Comment option to SaveCertificate and
        /// ExportCertificate.
        /// </summary>
        private string certComment = "";
        private string label = "";
        /// <summary>
        /// Filled by SetSerialNumber; ResetDefaults seeds it from the current tick count. The
        /// create, issue and sign methods take a serialNumber parameter that hides this field
        /// inside them.
        /// </summary>
        private string serialNumber = "";
        private string signatureAlgorithm = "SHA256";
        /// <summary>
        /// An empty value means RSA in GenerateKey and GenerateCsr. ED25519, ED448 or an ECDSA_
        /// prefix makes CreateCertificate use the internal API for that call.
        /// </summary>
        private string publicKeyAlgorithm = "";
        private string storePassword = "";
        /// <summary>
        /// Provider name. If it contains DSS, key creation uses DSA whatever publicKeyAlgorithm
        /// holds. It is also used when listing and deleting key containers and when importing a
        /// signed request.
        /// </summary>
        private string cspName = "Microsoft Base Cryptographic Provider v1.0";
        /// <summary>
        /// Allows GenerateKey to overwrite an existing key container, and adds a replace flag to
        /// the container import.
        /// </summary>
        private bool replaceKey = false;
        /// <summary>
        /// Store locator or store content, read according to storeType. For 0 and 1 it is a store
        /// name, such as the default MY. For 2 and 6 it is a file path, and for 3 and 7 it holds
        /// the data itself.
        /// </summary>
        private byte[] storeData = ByteSlicer.ToBytes("MY");
        /// <summary>
        /// Result of the last SaveCertificate or ExportCertificate. It is read back through
        /// GetExportedData and the ExportedCert and SavedCert settings.
        /// </summary>
        private byte[] exportedData = EmptyBytes;
        /// <summary>
        /// When true, ExportCertificate re-encodes P7B output as PEM and PFX/PKCS12 output as
        /// Base64. Other formats are left as they are.
        /// </summary>
        private bool encodeExportedCert = false;
        /// <summary>
        /// Semicolon-separated CA bundle files that the Unix branch of ListCertificateTrust tries
        /// in order. Paths that do not exist are skipped.
        /// </summary>
        private string caCertFilePaths = "/etc/ssl/ca-bundle.pem;/etc/pki/tls/certs/ca-bundle.crt;/etc/ssl/certs/ca-certificates.crt;/etc/pki/tls/cacert.pem";
        /// <summary>
        /// Text collected by the listing methods. Each of them replaces it with a new writer before
        /// it reports anything, and the Write* methods append to it. Those Write* methods therefore
        /// depend on one of the listing methods having run first.
        /// </summary>
        private StringWriter output = null;
        /// <summary>
        /// Owner's event sink. It is set only when the owner implements ICertificateManager; with
        /// no sink, entries still go to output and log messages are dropped.
        /// </summary>
        private ICertificateManager events = null;
        /// <summary>
        /// The Request* fields only affect requests built by GenerateCsr, never certificates made
        /// by CreateCertificate.
        /// </summary>
        private string requestSubjectAltNames = "";
        /// <summary>
        /// Encoded as a key usage bit string in GenerateCsr, but only when it is greater than zero.
        /// </summary>
        private int requestUsageFlags = 0;
        private string requestExtendedKeyUsage = "";
        /// <summary>
        /// Public and changeable at any time. CreateCertificate sets it to true for some algorithms
        /// and restores it in a finally block. CanUseNativeApi returns false while it is true.
        /// </summary>
        public bool useInternalApi = false;
        /// <summary>
        /// Format name for ExportCertificate. PFX and PKCS12 take the store's own PFX export when
        /// the certificate has a key bag.
        /// </summary>
        private string exportFormat = "PFX";
        /// <summary>
        /// Format name for SaveCertificate. GetOutputFormat turns the alias OpenSSHPublicKey into
        /// OpenSSH.
        /// </summary>
        private string outputFormat = "PEM";
        private bool exportPrivateKey = true;
        /// <summary>
        /// When true, a JWK export adds an x5c list built from the certificate chain.
        /// </summary>
        private bool jwkExportX5c = false;
        /// <summary>
        /// Keys made by GenerateKey or loaded through the CSRKey setting. GenerateCsr looks up the
        /// entry named CSRKey before it falls back to other key sources.
        /// </summary>
        private CertificateCollection keys = new CertificateCollection();
        /// <summary>
        /// Messages whose level is above this value are dropped. LogInfo logs at level 1 and
        /// LogCertificate at level 3, so the default of 1 hides certificate contents.
        /// </summary>
        private int logLevel = 1;
        /// <summary>
        /// When false, the managed Windows trust check searches only store type 0 and skips type 1.
        /// </summary>
        private bool searchMachineStore = true;
        /// <summary>
        /// Created the first time PKCS11DllPath is read or written, and closed by ResetDefaults.
        /// </summary>
        private Pkcs11Session pkcs11 = null;
        /// <summary>
        /// Static, so every instance shares it. It maps a CA bundle path to an opened
        /// FileCertificateStore plus the file's last write ticks. All access to it in
        /// ListCertificateTrust happens under a lock on this table.
        /// </summary>
        private static Hashtable bundleCache = new Hashtable();

        /// <summary>
        /// Uses the native API where the platform allows it.
        /// </summary>
        internal CertificateManager(object owner, object syncRoot) : this(owner, syncRoot, false) {
        }

        /// <summary>
        /// Captures the owner as the event sink if it implements the interface. It then prepares
        /// the store callback and applies the defaults. The callback is prepared first because
        /// ResetDefaults does not depend on it.
        /// </summary>
        internal CertificateManager(object owner, object syncRoot, bool useInternal) : base(syncRoot) {
            if (owner is ICertificateManager) {
                events = (ICertificateManager)owner;
            }
            useInternalApi = useInternal;
            if (!useInternal && IsWindowsOs()) InitStoreCallback();
            ResetDefaults();
        }

        private void InitStoreCallback() {
            storeCallback = new CryptoApi.EnumStoreCallback(OnStoreEnumerated);
        }

        /// <summary>
        /// Native Windows APIs are used only when all three conditions hold; UseSecurityApi comes
        /// from the base class. This decides between the native and managed paths in import, key
        /// deletion, store listing, store opening and the trust check.
        /// </summary>
        internal bool CanUseNativeApi() {
            return IsWindowsOs() && UseSecurityApi && !useInternalApi;
        }

        internal ObjectList2 GetExtensions() {
            return extensions;
        }

        internal CertificateHandle GetCertificate() {
            return certificate;
        }

        /// <summary>
        /// Only a non-null handle replaces extensions. Passing null keeps the previous list, so a
        /// later GenerateCsr can still include those extensions.
        /// </summary>
        internal void SetCertificate(CertificateHandle value) {
            certificate = value;
            if (value != null) {
                extensions = value.GetExtensions();
            }
        }

        internal void SetStoreType(int value) {
            storeType = value;
        }

        internal int GetStoreType() {
            return storeType;
        }

        /// <summary>
        /// Passes the whole array to the range version.
        /// </summary>
        internal void SetCertificateData(byte[] value) {
            SetCertificateDataRange(value, 0, value.Length);
        }

        /// <summary>
        /// storeData keeps whatever ByteSlicer.Slice returns for the given range.
        /// </summary>
        internal void SetCertificateDataRange(byte[] value, int startIndex, int length) {
            storeData = ByteSlicer.Slice(value, startIndex, length);
        }

        internal byte[] GetCertificateData() {
            return storeData;
        }

        internal void SetPassword(string value) {
            storePassword = value;
        }

        internal string GetPassword() {
            return storePassword;
        }

        internal int GetValidityDays() {
            return validityDays;
        }

        internal void SetValidityDays(int value) {
            validityDays = value;
        }

        internal int GetKeyLength() {
            return keyLength;
        }

        internal void SetKeyLength(int value) {
            keyLength = value;
        }

        internal int GetKeyType() {
            return keyType;
        }

        internal void SetKeyType(int value) {
            // Any value other than 1 or 2 raises error 202 and leaves keyType unchanged.
            if (value != 2 && value != 1)
                throw new MailProtocolException(202, "KeyType must be either 1 or 2.");
            keyType = value;
        }

        internal string GetCspName() {
            return cspName;
        }

        internal void SetCspName(string value) {
            cspName = value;
        }

        internal void SetSerialNumber(string value) {
            // null is turned into an empty string before the conversion, so the conversion always
            // receives a string.
            if (value == null) value = "";
            serialNumber = ByteSlicer.ConvertText(8, value);
        }

        internal void SetSignatureAlgorithm(string value) {
            // null is stored as an empty string so that later string calls on the field work.
            signatureAlgorithm = value ?? "";
        }

        internal string GetSignatureAlgorithm() {
            return signatureAlgorithm;
        }

        internal void SetPublicKeyAlgorithm(string value) {
            publicKeyAlgorithm = value ?? "";
        }

        internal string GetPublicKeyAlgorithm() {
            return publicKeyAlgorithm;
        }

        internal void SetCaCertFilePaths(string value) {
            caCertFilePaths = value;
        }

        internal string GetExportFormat() {
            return exportFormat;
        }

        internal void SetExportFormat(string value) {
            exportFormat = value;
        }

        internal bool GetExportPrivateKey() {
            return exportPrivateKey;
        }

        internal void SetExportPrivateKey(bool value) {
            exportPrivateKey = value;
        }

        internal byte[] GetExportedData() {
            return exportedData;
        }

        internal string GetOutputFormat() {
            // Compared without regard to case. For example, opensshpublickey reads back as
            // OpenSSH, while any other value is returned exactly as stored.
            if (ByteSlicer.EqualsIgnoreCase(outputFormat, "OpenSSHPublicKey")) return "OpenSSH";
            else return outputFormat;
        }

        /// <summary>
        /// Every branch follows one pattern. When the entry is a query flag, the current value is
        /// returned as text; otherwise the value is applied and the method ends by returning an
        /// empty string. Names not matched here go to base.ApplyConfig. Numbers and booleans become
        /// text through + "", so booleans read back as True or False.
        /// </summary>
        protected internal override string ApplyConfig(ConfigEntry entry) {
            if (entry.NameEquals("CertValidityTime")) {
                if (entry.IsFlag()) return GetValidityDays() + "";
                SetValidityDays(entry.AsInt());
            } else if (entry.NameEquals("CertValidityOffset")) {
                if (entry.IsFlag()) return validityOffset + "";
                validityOffset = entry.AsInt();
            } else if (entry.NameEquals("CertKeyLength")) {
                if (entry.IsFlag()) return GetKeyLength() + "";
                SetKeyLength(entry.AsInt());
            } else if (entry.NameEquals("CSP")) {
                if (entry.IsFlag()) return GetCspName();
                SetCspName(entry.GetValue());
            } else if (entry.NameEquals("CertKeyType")) {
                if (entry.IsFlag()) return GetKeyType() + "";
                SetKeyType(entry.AsInt());
            } else if (entry.NameEquals("CertFriendlyName")) {
                // Query only. With no certificate, or when setting a value, the method falls
                // through and returns an empty string.
                if (entry.IsFlag() && certificate != null) return certificate.GetFriendlyName();
            } else if (entry.NameEquals("CertificateOutputFormat")) {
                if (entry.IsFlag()) return outputFormat;
                // Stored without checks. SaveCertificate reports an unsupported format when it
                // exports.
                outputFormat = entry.GetRawValue();
            } else if (entry.NameEquals("ExportFormat")) {
                if (entry.IsFlag()) return exportFormat;
                exportFormat = entry.GetRawValue();
                /* Configures if we should export the private key when exporting certificate. */
                exportPrivateKey = true;
            } else if (entry.NameEquals("CertComment")) {
                if (entry.IsFlag()) return certComment;
                certComment = entry.GetValue();
            } else if (entry.NameEquals("ImportCertAction")) {
                if (entry.IsFlag()) return importCertAction + "";
                importCertAction = entry.AsInt();
            } else if (entry.NameEquals("CertSignatureAlgorithm")) {
                if (entry.IsFlag()) return GetSignatureAlgorithm();
                SetSignatureAlgorithm(entry.GetValue());
            } else if (entry.NameEquals("CertPublicKeyAlgorithm")) {
                if (entry.IsFlag()) return GetPublicKeyAlgorithm();
                SetPublicKeyAlgorithm(entry.GetValue());
            } else if (entry.NameEquals("ReplaceKey")) {
                if (entry.IsFlag()) return replaceKey + "";
                replaceKey = entry.AsBool();
            } else if (entry.NameEquals("KeyFormat")) {
                if (entry.IsFlag()) return CertificateHelper.KeyFormat + "";
                // KeyFormat is set on the CertificateHelper type rather than on this instance, so
                // the change reaches every user of that helper.
                CertificateHelper.KeyFormat = entry.AsInt();
            } else if (entry.NameEquals("RequestSubjectAltNames")) {
                if (entry.IsFlag()) return requestSubjectAltNames;
                requestSubjectAltNames = entry.GetRawValue();
            } else if (entry.NameEquals("RequestUsageFlags")) {
                if (entry.IsFlag()) return requestUsageFlags + "";
                requestUsageFlags = entry.AsInt();
            } else if (entry.NameEquals("RequestExtendedKeyUsage")) {
                if (entry.IsFlag()) return requestExtendedKeyUsage;
                requestExtendedKeyUsage = entry.GetRawValue();
            } else if (entry.NameEquals("CertUsageFlags")) {
                if (entry.IsFlag()) {
                    // The key usage extension is read from the loaded certificate if there is one.
                    // Otherwise it comes from customExtensions, which is what the next create or
                    // issue would use.
                    var usage = certificate != null ? certificate.GetExtensionValue("2.5.29.15") : GetCustomExtension("2.5.29.15");
                    return CertificateHelper.DecodeKeyUsage(usage) + "";
                }
                // With a certificate loaded, the handle is made modifiable only for this change.
                // Its previous state is restored in the finally block even if SetUsageFlags
                // throws. The later extension settings follow the same pattern.
                if (certificate != null) {
                    var modifiable = certificate.IsModifiable();
                    try {
                        certificate.SetModifiable(true);
                        certificate.SetUsageFlags(entry.AsInt());
                    }
                    finally {
                        certificate.SetModifiable(modifiable);
                    }
                } else {
                    // Without a certificate, the flags are encoded as a two-byte ASN.1 bit string
                    // and kept as a custom extension. A value of 0 leaves usage null, which makes
                    // SetCustomExtension remove any existing entry.
                    byte[] usage = null;
                    if (entry.AsInt() != 0) {
                        var bits = new Asn1BitString();
                        bits.Bits = ByteSlicer.ToBitBytes(entry.AsInt(), 2);
                        usage = bits.Encode();
                    }
                    SetCustomExtension("2.5.29.15", usage);
                }
            } else if (entry.NameEquals("CertUsage")) {
                if (entry.IsFlag()) {
                    var usage = certificate != null ? certificate.GetExtensionValue("2.5.29.15") : GetCustomExtension("2.5.29.15");
                    return CertificateHelper.FormatKeyUsage(CertificateHelper.DecodeKeyUsage(usage));
                }
                if (certificate != null) {
                    var modifiable = certificate.IsModifiable();
                    try {
                        certificate.SetModifiable(true);
                        certificate.SetUsage(entry.GetValue());
                    }
                    finally {
                        certificate.SetModifiable(modifiable);
                    }
                } else {
                    byte[] usage = null;
                    // The text is parsed into flags. Text that parses to 0 removes the custom key
                    // usage extension instead of storing an empty one.
                    if (CertificateHelper.ParseKeyUsage(entry.GetValue()) != 0) {
                        var bits = new Asn1BitString();
                        bits.Bits = ByteSlicer.ToBitBytes(CertificateHelper.ParseKeyUsage(entry.GetValue()), 2);
                        usage = bits.Encode();
                    }
                    SetCustomExtension("2.5.29.15", usage);
                }
            } else if (entry.NameEquals("SubjectAltNames") || entry.NameEquals("CertSubjectAltNames")) {
                if (entry.IsFlag()) {
                    var altNames = certificate != null ? certificate.GetExtensionValue("2.5.29.17") : GetCustomExtension("2.5.29.17");
                    // An absent extension reads as an empty string rather than being formatted.
                    return altNames == null ? "" : CertificateHelper.FormatSubjectAltNames(altNames);
                }
                if (certificate != null) {
                    var modifiable = certificate.IsModifiable();
                    try {
                        certificate.SetModifiable(true);
                        certificate.SetSubjectAltNames(entry.GetValue());
                    }
                    finally {
                        certificate.SetModifiable(modifiable);
                    }
                } else {
                    // An empty value gives null, which removes the custom SubjectAltNames
                    // extension. Otherwise the parsed names are DER-encoded.
                    var altNames = ByteSlicer.IsNullOrEmpty(entry.GetValue()) ? null : CertificateHelper.ParseSubjectAltNames(entry.GetValue()).Encode();
                    SetCustomExtension("2.5.29.17", altNames);
                }
            } else if (entry.NameEquals("CertExtendedKeyUsage")) {
                if (entry.IsFlag()) {
                    var keyUsage = certificate != null ? certificate.GetExtensionValue("2.5.29.37") : GetCustomExtension("2.5.29.37");
                    return CertificateHelper.FormatExtendedKeyUsage(keyUsage);
                }
                if (certificate != null) {
                    var modifiable = certificate.IsModifiable();
                    try {
                        certificate.SetModifiable(true);
                        certificate.SetExtendedKeyUsage(entry.GetValue());
                    }
                    finally {
                        certificate.SetModifiable(modifiable);
                    }
                } else {
                    var keyUsage = ByteSlicer.IsNullOrEmpty(entry.GetValue()) ? null : CertificateHelper.EncodeExtendedKeyUsage(entry.GetValue());
                    SetCustomExtension("2.5.29.37", keyUsage);
                }
            } else if (entry.NameEquals("BasicConstraints")) {
                if (entry.IsFlag()) {
                    var constraints = certificate != null ? certificate.GetExtensionValue("2.5.29.19") : GetCustomExtension("2.5.29.19");
                    // Returned as hex of the raw extension value, or as an empty string when there
                    // is none.
                    return constraints != null ? ByteSlicer.ToHex(constraints) ?? "" : "";
                }
                if (certificate != null) {
                    var modifiable = certificate.IsModifiable();
                    try {
                        certificate.SetModifiable(true);
                        // The setting takes the raw extension value as hex and stores it without
                        // further parsing.
                        certificate.SetExtensionValue("2.5.29.19", ByteSlicer.FromHex(entry.GetRawValue()));
                    }
                    finally {
                        certificate.SetModifiable(modifiable);
                    }
                } else {
                    var constraints = ByteSlicer.FromHex(entry.GetRawValue());
                    SetCustomExtension("2.5.29.19", constraints);
                }
            } else {
                // Settings from here on are matched in order, and the final else passes unknown
                // names to the base class.
                if (entry.NameEquals("CertIsGenerated") && entry.IsFlag()) {
                    return (certificate != null && certificate.IsGenerated()) + "";
                }
                // Unlike SavedCert, this returns the exported data whether or not the entry is a
                // query. Binary data is converted by ConvertBytes before it becomes text.
                if (entry.NameEquals("ExportedCert")) {
                    return ByteSlicer.GetString(ByteSlicer.IsBinary(exportedData) ? ByteSlicer.ConvertBytes(8, exportedData) : exportedData);
                }
                if (entry.NameEquals("SavedCert") && entry.IsFlag()) {
                    return ByteSlicer.GetString(ByteSlicer.IsBinary(exportedData) ? ByteSlicer.ConvertBytes(8, exportedData) : exportedData);
                }
                // JWK attributes are stored in the certificate's attribute dictionary under JWK_*
                // keys. ExportCertificate and SaveCertificate pass that dictionary on for JWK
                // output. A query with no certificate returns an empty string, but setting a value
                // requires a certificate.
                if (entry.NameEquals("JWKAlgorithm")) {
                    if (entry.IsFlag()) {
                        return certificate == null ? "" : (string)PlatformUtil.GetDictionaryValue(certificate.GetAttributes(), "JWK_2_alg");
                    }
                    if (certificate == null) throw new MailProtocolException(202, "Cert must be set before attempting to set this configuration setting.");
                    PlatformUtil.SetDictionaryValue((IDictionary)certificate.GetAttributes(), "JWK_2_alg", entry.GetRawValue());
                } else if (entry.NameEquals("JWKKeyId")) {
                    if (entry.IsFlag()) {
                        return certificate == null ? "" : (string)PlatformUtil.GetDictionaryValue(certificate.GetAttributes(), "JWK_2_kid");
                    }
                    if (certificate == null) throw new MailProtocolException(202, "Cert must be set before attempting to set this configuration setting.");
                    PlatformUtil.SetDictionaryValue((IDictionary)certificate.GetAttributes(), "JWK_2_kid", entry.GetRawValue());
                } else if (entry.NameEquals("JWKKeyOps")) {
                    if (entry.IsFlag()) {
                        return certificate == null ? "" : (string)PlatformUtil.GetDictionaryValue(certificate.GetAttributes(), "JWK_1_key_ops");
                    }
                    if (certificate == null) throw new MailProtocolException(202, "Cert must be set before attempting to set this configuration setting.");
                    PlatformUtil.SetDictionaryValue((IDictionary)certificate.GetAttributes(), "JWK_1_key_ops", entry.GetRawValue());
                } else if (entry.NameEquals("JWKUse")) {
                    if (entry.IsFlag()) {
                        return certificate == null ? "" : (string)PlatformUtil.GetDictionaryValue(certificate.GetAttributes(), "JWK_2_use");
                    }
                    if (certificate == null) throw new MailProtocolException(202, "Cert must be set before attempting to set this configuration setting.");
                    PlatformUtil.SetDictionaryValue((IDictionary)certificate.GetAttributes(), "JWK_2_use", entry.GetRawValue());
                } else if (entry.NameEquals("JWKExportX5C")) {
                    // Read by ExportCertificate when the format is JWK.
                    if (entry.IsFlag()) return jwkExportX5c + "";
                    jwkExportX5c = entry.AsBool();
                } else if (entry.NameEquals("CACertFilePaths")) {
                    if (entry.IsFlag()) return caCertFilePaths;
                    caCertFilePaths = entry.GetRawValue();
                } else if (entry.NameEquals("ImportCertFormat") && entry.IsFlag()) {
                    return "";
                } else if (entry.NameEquals("CSRKey")) {
                    // Reading returns the formatted CSRKey entry, or an empty string. Setting
                    // loads the key and reports any load failure as error 202. It also requires a
                    // private key, and replaces any earlier CSRKey entry so that at most one
                    // exists.
                    if (entry.IsFlag()) {
                        var csrKey = keys.FindKey("CSRKey");
                        return csrKey == null ? "" : CertificateHelper.FormatKey(csrKey);
                    }
                    var key = new SigningKey();
                    try {
                        CertificateHelper.LoadKey(key, entry.GetRawValue());
                    }
                    catch (Exception e) {
                        throw new MailProtocolException(202, "Invalid key: " + MailProtocolException.DescribeError(e));
                    }

                    if (!key.HasPrivateKey()) {
                        throw new MailProtocolException(202, "Invalid key. Private key is required.");
                    }

                    keys.RemoveKey("CSRKey");
                    key.SetName("CSRKey");
                    keys.AddKey(key);
                } else if (entry.NameEquals("CreatedKey") && entry.IsFlag()) {
                    // Empty unless keys.HasDhKey() is true. Otherwise the private key is exported
                    // without a password, followed by CRLF and the public key.
                    if (!keys.HasDhKey()) return "";
                    return CertificateHelper.ExportPrivateKey(keys.GetPrivateKey(), "") + "\r\n" + CertificateHelper.ExportPublicKey(keys.GetPrivateKey());
                } else if (entry.NameEquals("LogLevel")) {
                    if (entry.IsFlag()) return logLevel + "";
                    logLevel = entry.AsInt();
                } else if (entry.NameEquals("EncodeExportedCert")) {
                    if (entry.IsFlag()) {
                        return encodeExportedCert + "";
                    }
                    encodeExportedCert = entry.AsBool();
                } else if (entry.NameEquals("ImportCertStoreType")) {
                    if (entry.IsFlag()) {
                        return importCertStoreType + "";
                    }
                    importCertStoreType = entry.AsInt();
                } else if (entry.NameEquals("CertCustomExtensionCount")) {
                    // Setting the count clears the list and adds blank items. For example, 2
                    // creates two items that CertCustomExtensionOID and the related settings
                    // address with qualifiers 0 and 1.
                    if (entry.IsFlag()) return customExtensions.GetCount() + "";
                    customExtensions.Clear();
                    for (var i = 0; i < entry.AsInt(); i++) {
                        customExtensions.Add(new ExtensionItem());
                    }
                } else if (entry.NameEquals("CertCustomExtensionCritical")) {
                    // The qualifier must be below the current count, or error 202 is raised.
                    if (entry.GetQualifierInt() >= customExtensions.GetCount()) throw new MailProtocolException(202, "Index out of Extensions boundary");
                    var extension = (ExtensionItem)customExtensions.GetItem(entry.GetQualifierInt());
                    if (entry.IsFlag()) return extension.IsCritical() + "";
                    extension.SetCritical(entry.AsBool());
                } else if (entry.NameEquals("CertCustomExtensionOID")) {
                    if (entry.GetQualifierInt() >= customExtensions.GetCount()) throw new MailProtocolException(202, "Index out of Extensions boundary");
                    var extension = (ExtensionItem)customExtensions.GetItem(entry.GetQualifierInt());
                    if (entry.IsFlag()) return extension.GetOid();
                    extension.SetOid(entry.GetRawValue());
                } else if (entry.NameEquals("CertCustomExtensionValue")) {
                    if (entry.GetQualifierInt() >= customExtensions.GetCount()) throw new MailProtocolException(202, "Index out of Extensions boundary");
                    var extension = (ExtensionItem)customExtensions.GetItem(entry.GetQualifierInt());
                    // Value is read and written as hex of the raw extension bytes.
                    if (entry.IsFlag()) return ByteSlicer.ToHex(extension.GetValue());
                    extension.SetValue(ByteSlicer.FromHex(entry.GetRawValue()));
                } else if (entry.NameEquals("X509Algorithm") && entry.IsFlag()) {
                    // With no certificate loaded, the method falls through and returns an empty
                    // string.
                    if (certificate != null) return certificate.GetAlgorithm();
                } else if (entry.NameEquals("X509SignatureAlgorithm") && entry.IsFlag()) {
                    if (certificate != null) return certificate.GetSignatureAlgorithm();
                } else if (entry.NameEquals("SearchMachineStore")) {
                    if (entry.IsFlag()) return searchMachineStore + "";
                    searchMachineStore = entry.AsBool();
                } else if (IsWindowsOs() && entry.NameEquals("PKCS11DllPath")) {
                    if (pkcs11 == null) pkcs11 = new Pkcs11Session(null, SyncRoot);
                    if (entry.IsFlag()) return pkcs11.GetDllPath();
                    pkcs11.SetDllPath(entry.GetRawValue());
                } else if (IsWindowsOs() && entry.NameEquals("PKCS11CheckSlotEvent")) {
                    // With no session yet, the result is an empty string.
                    if (pkcs11 == null) return "";
                    return pkcs11.CheckSlotEvent() + "";
                } else if (IsWindowsOs() && entry.NameEquals("PKCS11ListSlots")) {
                    if (pkcs11 == null) return "";
                    // Slots are refreshed and then listed one per line: seven semicolon-separated
                    // fields ending in CRLF. For example, two slots give two lines.
                    pkcs11.RefreshSlots();
                    var slots = "";
                    var slotInfo = pkcs11.GetSlots();
                    for (var i = 0; i < slotInfo.Count; i++) {
                        var info = slotInfo[i];
                        slots += info.SlotId + ";" + info.SlotDescription + ";" + info.Manufacturer + ";" + info.Flags + ";" + info.TokenLabel + ";" + info.TokenManufacturer + ";" + info.TokenModel + "\r\n";
                    }

                    return slots;
                } else if (IsWindowsOs() && entry.NameEquals("PKCS11ParseStore")) {
                    // The value must contain at least one ';'. The first part is hex store data,
                    // and the second goes in the place that other CertificateHandle calls use for
                    // the password. The DLL path and slot id read from the handle's attributes are
                    // returned joined by ';'.
                    var value = entry.GetRawValue();
                    var parts = ByteSlicer.Split(value, ";");
                    var store = new CertificateHandle(20, ByteSlicer.FromHex(parts[0]), parts[1], "*");
                    var pkcs11DllPath = (string)PlatformUtil.GetDictionaryValue(store.GetAttributes(), "PKCS11_DLL_PATH");
                    var pkcs11DllSlotId = (int)PlatformUtil.GetDictionaryValue(store.GetAttributes(), "PKCS11_SLOT_ID");
                    return pkcs11DllPath + ";" + pkcs11DllSlotId;
                } else if (entry.NameEquals("HasOCSP") && entry.IsFlag()) {
                    // Reports True when no certificate is loaded. Otherwise it reports True only
                    // when the extension checked here is present and non-empty.
                    var returnVal = certificate == null;
                    if (certificate != null) {
                        var authorityInfo = certificate.GetExtensionValue("1.3.6.1.5.5.7.1.1");
                        returnVal = authorityInfo != null && authorityInfo.Length > 0;
                    }

                    return returnVal + "";
                } else if (entry.NameEquals("HasCRL") && entry.IsFlag()) {
                    // Same rule as HasOCSP, applied to the extension checked here.
                    var returnVal = certificate == null;
                    if (certificate != null) {
                        var distributionPoints = certificate.GetExtensionValue("2.5.29.31");
                        returnVal = distributionPoints != null && distributionPoints.Length > 0;
                    }

                    return returnVal + "";
                } else if (entry.NameEquals("CheckOCSP")) {
                    // The chain is collected from the certificate, but any failure while getting
                    // it is ignored. In that case an empty chain is passed and the check still
                    // runs.
                    var chain = new ObjectList2();
                    try {
                        var certs = certificate.GetChain();
                        for (var i = 0; certs != null && i < certs.Length; i++) {
                            chain.Add(certs[i]);
                        }
                    }
                    catch (Exception) {
                    }

                    CertificateHelper.CheckOcspStatus(certificate, certificate, chain, "", true);
                } else if (entry.NameEquals("CheckCRL")) {
                    // Same chain handling as CheckOCSP.
                    var chain = new ObjectList2();
                    try {
                        var certs = certificate.GetChain();
                        for (var i = 0; certs != null && i < certs.Length; i++) {
                            chain.Add(certs[i]);
                        }
                    }
                    catch (Exception) {
                    }

                    CertificateHelper.CheckCrl(certificate, 0, certificate, chain, "", true);
                } else {
                    return base.ApplyConfig(entry);
                }
            }

            // All setters and unmatched queries end here with an empty string.
            return "";
        }

        /// <summary>
        /// The string is given to the CertificateHandle constructor, and the new handle also
        /// replaces extensions.
        /// </summary>
        internal void LoadCertificate(string certString) {
            SetCertificate(new CertificateHandle(certString));
        }

        /// <summary>
        /// Exports the current certificate in GetOutputFormat into exportedData, then writes it to
        /// the file if a name is given. An empty name only fills exportedData.
        /// </summary>
        internal void SaveCertificate(string file) {
            if (certificate == null) {
                var msg = "A certificate must be specified prior to this operation.";
                throw new MailProtocolException(272, msg);
            }

            var text = GetOutputFormat();

            var options = new Hashtable();
            // Get cert attributes from the cert object
            if (ByteSlicer.EqualsIgnoreCase("JWK", text)) PlatformUtil.SetDictionaryValue(options, "CertAttrs", certificate.GetAttributes());
            if (certComment.Length > 0) PlatformUtil.SetDictionaryValue(options, "Comment", certComment);
            try {
                // P7B comes from the handle itself; every other format goes through
                // CertificateHelper.Export with the certificate's collection.
                if (ByteSlicer.EqualsIgnoreCase("P7B", text)) {
                    exportedData = certificate.ExportPkcs7();
                } else {
                    exportedData = CertificateHelper.Export(certificate.GetCollection(), text, false, "", options);
                }
            } catch (MailProtocolException e) {
                // Error 292 from the export is reported as 202 naming the configured format. Any
                // other MailProtocolException is thrown again.
                if (e.GetErrorCode() == 292) {
                    var msg = $"CertificateOutputFormat \"{outputFormat}\" not supported.";
                    throw new MailProtocolException(202, msg);
                }
                throw e;
            }

            if (ByteSlicer.IsNullOrEmpty(file)) return;
            FileBackedStream filestream = null;
            try {
                filestream = new FileBackedStream(file);
                filestream.WriteBytes(exportedData);
            } catch (MailProtocolException) {
                // If the stream constructor threw, filestream is still null and the error is 303.
                // A failure while writing after a successful open gives 305.
                if (filestream == null) {
                    throw new MailProtocolException(303, "Cannot open certificate file.");
                }

                throw new MailProtocolException(305, "Cannot read from certificate file.");
            } finally {
                if (filestream != null) {
                    filestream.Close();
                }
            }
        }

        /// <summary>
        /// Builds a new certificate as a PFX through CreatePfx and places it according to
        /// storeType. It then loads it back as the current certificate. If a certificate is already
        /// loaded, its key information is reused.
        /// </summary>
        internal void CreateCertificate(string subject, int serialNumber) {
            // Saved so that the finally block can restore the caller's setting whatever happens.
            var forceUseCryptoApi = useInternalApi;
            var pkAlg = publicKeyAlgorithm.ToUpper();
            // The name is compared in upper case. For example, ed25519 becomes ED25519 and
            // matches, so the internal API is used for this call only.
            if (pkAlg.Equals("ED25519") || pkAlg.Equals("ED448") || pkAlg.StartsWith("ECDSA_", StringComparison.Ordinal)) {
                useInternalApi = true; // Can't use native API for these algorithms. Don't let user default setting force it.
            }

            try {
                LogInfo("Creating certificate:" +
                       "\n\tSubject: " + subject +
                       "\n\tSerial Number: " + serialNumber +
                       "\n\tValidity Offset: " + validityOffset +
                       "\n\tValidity Time: " + validityDays +
                       "\n\tIssuer: null" +
                       "\n\tCSP: " + cspName +
                       "\n\tKey Length: " + keyLength +
                       "\n\tSignature Algorithm: " + signatureAlgorithm +
                       "\n\tPublic Key Algorithm: " + publicKeyAlgorithm);

                // Only these store types can receive a created certificate; any other type raises
                // 702.
                switch (storeType) {
                    case 0:
                    case 1:
                    case 2:
                    case 3:
                    case 6:
                    case 7:
                        {
                            LogInfo("Creating PFX certificate and setting it to the Certificate property.");
                            // The issuer is passed as null. customExtensions takes priority over
                            // the loaded certificate's extensions whenever it holds at least one
                            // item.
                            var pfx = CertificateHelper.CreatePfx(subject, serialNumber, storePassword, validityOffset, validityDays, null, certificate != null ? certificate.GetKeyInfo() : null, customExtensions.GetCount() > 0 ? customExtensions : GetExtensions(),
                                keyLength, signatureAlgorithm, publicKeyAlgorithm);
                            // Windows stores: the PFX is read back with the store password and
                            // imported with the subject as alias.
                            if (storeType == 1
                                || storeType == 0) {
                                LogInfo("Adding newly created certificate into Windows " +
                                   (storeType == 1 ? "machine" : "user") + " store.");
                                var collection = new CertificateCollection();
                                collection.ImportWithPassword(pfx, storePassword);
                                ImportIntoStore(collection, storePassword, subject);
                            } else if (storeType == 2) {
                                // File store: storeData is read as a path and the PFX bytes are
                                // written to it.
                                var stream = new FileBackedStream(ByteSlicer.ToText(storeData));
                                stream.WriteBytes(pfx);
                                stream.Close();
                            } else if (storeType == 3) {
                                // Memory store: storeData is replaced by ByteSlicer.Copy of the
                                // PFX.
                                storeData = ByteSlicer.Copy(pfx);
                            } else {
                                // Types 6 and 7: the PFX is loaded as a type-3 handle and split
                                // into a certificate PEM and a key PEM, which are joined into one
                                // text. RSA and DSA keys use PKCS1; other keys use PKCS8.
                                var handle = new CertificateHandle(3, pfx, "", "*");
                                var collection = handle.GetCollection();
                                var certPem = CertificateHelper.Export(collection, "X509", false, "", new Hashtable());
                                var keyPem = CertificateHelper.Export(collection, collection.GetPrivateKey().IsRsa() || collection.GetPrivateKey().IsDsa() ? "PKCS1" : "PKCS8", true, "", new Hashtable());
                                var combined = ByteSlicer.GetString(certPem) + ByteSlicer.GetString(keyPem);
                                // Type 6 writes the PEM text to the file named by storeData; type
                                // 7 keeps it in storeData.
                                if (storeType == 6) {
                                    var stream = new FileBackedStream(ByteSlicer.ToText(storeData));
                                    stream.WriteBytes(ByteSlicer.GetBytes(combined));
                                    stream.Close();
                                } else
                                    storeData = ByteSlicer.GetBytes(combined);
                            }
                        }

                        break;
                    default:
                        throw new MailProtocolException(702, "Functionality not available");
                }

                LogInfo("Successfully created certificate, setting it to the Certificate property.");
                // For the file types, storeData is still a path, so LogCertificate reads the file
                // when it logs.
                LogCertificate(storeData, "Created certificate content");
                var conf = "UseInternalSecurityAPI=" + useInternalApi;
                // The current certificate is rebuilt from the same store settings, selected by
                // subject. The UseInternalSecurityAPI option passes on the API choice made above.
                SetCertificate(new CertificateHandle(storeType, storeData, storePassword, subject, conf));
            }
            finally {
                // Restored even when creation throws, so the temporary switch never outlasts this
                // call.
                useInternalApi = forceUseCryptoApi;
            }
        }

        /// <summary>
        /// The current certificate acts as issuer and must be loaded, because its subject is read
        /// straight away for the log. Only Windows store types 0 and 1 are accepted. Afterwards the
        /// current certificate becomes the newly issued one, looked up by subject.
        /// </summary>
        internal void IssueCertificate(string subject, int serialNumber) {
            LogInfo("Issuing a certificate:" +
                   "\n\tSubject: " + subject +
                   "\n\tSerial Number: " + serialNumber +
                   "\n\tValidity Offset: " + validityOffset +
                   "\n\tValidity Time: " + validityDays +
                   "\n\tIssuer Subject: " + certificate.GetSubject() +
                   "\n\tCSP: " + cspName +
                   "\n\tKey Length: " + keyLength +
                   "\n\tSignature Algorithm: " + signatureAlgorithm);
            switch (storeType) {
                case 0:
                case 1:
                    {
                        LogInfo("Issuing certificate and setting it to the Certificate property.");
                        // Unlike CreateCertificate, both the issuer and its key info come from the
                        // current certificate.
                        var pfx = CertificateHelper.CreatePfx(subject, serialNumber, storePassword, validityOffset, validityDays, certificate, certificate.GetKeyInfo(), customExtensions.GetCount() > 0 ? customExtensions : GetExtensions(), keyLength, signatureAlgorithm, publicKeyAlgorithm);
                        LogInfo("Adding newly issued certificate into Windows " +
                           (storeType == 1 ? "machine" : "user") + " store.");
                        var collection = new CertificateCollection();
                        collection.ImportWithPassword(pfx, storePassword);
                        ImportIntoStore(collection, storePassword, subject);
                    }

                    break;
                default:
                    throw new MailProtocolException(702, "Functionality not available");
            }

            LogInfo("Issued the certificate successfully, setting it to the Certificate property.");
            SetCertificate(new CertificateHandle(storeType, storeData, storePassword, subject));
        }

        /// <summary>
        /// Throws 272 when nothing is loaded. Otherwise it frees the handle before dropping it
        /// through SetCertificate.
        /// </summary>
        internal void ClearCertificate() {
            if (certificate == null) {
                var msg = "A certificate must be specified prior to this operation.";
                throw new MailProtocolException(272, msg);
            }

            certificate.Free();
            SetCertificate(null);
        }

        /// <summary>
        /// Parses the data, which may be content or a reference, with the password, and narrows it
        /// to the given subject. It then optionally checks the detected type and imports the result
        /// into the current Windows store.
        /// </summary>
        internal void ImportCertificate(string data, string password, string subject) {
            // The password is masked, but the data and subject are logged as given.
            LogInfo("Parsing the input certificate. (data: " + data + ", password: " + MaskSecret(password) + ", subject: " + subject + ")");
            LogCertificate(ByteSlicer.EncodeString(data), "Input certificate");
            var collection = new CertificateCollection();
            try {
                collection.ImportWithPassword(ByteSlicer.EncodeString(data), password);
                collection.SelectBySubject(subject);
            } finally {
                // The store name is logged even when parsing or subject selection throws.
                LogInfo(collection.GetStoreName());
            }

            // When importCertStoreType is the 99 sentinel, any detected type is accepted.
            if (importCertStoreType != 99) ValidateStoreType(importCertStoreType, collection.GetIndex());
            ImportIntoStore(collection, password, subject);
        }

        /// <summary>
        /// Expected types 0 and 1 accept anything, and expected types with no case below also pass.
        /// Types 6, 8 and 13 accept each other, as do 7, 9 and 10; the rest need an exact match.
        /// For example, expected 8 with actual 6 passes, while expected 2 with actual 3 throws 271.
        /// </summary>
        private void ValidateStoreType(int expectedType, int certType) {
            const string msg = "Cannot open certificate store: invalid CertStoreType(expected: ";
            if (expectedType == 0 || expectedType == 1) return;
            // Built before the switch but thrown only when a case finds a mismatch.
            var ex = new MailProtocolException(271, msg + CertificateHelper.FormatName(expectedType) + ", actual: " + CertificateHelper.FormatName(certType) + ")");
            switch (expectedType) {
                case 2:
                    if (certType != 2) throw ex;
                    break;
                case 3:
                    if (certType != 3) throw ex;
                    break;
                case 6:
                case 8:
                case 13:
                    if (certType != 8 && certType != 6 && certType != 13) throw ex;
                    break;
                case 7:
                case 9:
                case 10:
                    if (certType != 9 && certType != 7 && certType != 10) throw ex;
                    break;
                case 11:
                    if (certType != 11) throw ex;
                    break;
                case 12:
                    if (certType != 12) throw ex;
                    break;
                case 14:
                    if (certType != 14) throw ex;
                    break;
                case 15:
                    if (certType != 15) throw ex;
                    break;
                case 16:
                    if (certType != 16) throw ex;
                    break;
                case 17:
                    if (certType != 17) throw ex;
                    break;
                case 18:
                    if (certType != 18) throw ex;
                    break;
                case 19:
                    if (certType != 19) throw ex;
                    break;
            }
        }

        /// <summary>
        /// Only store types 0 and 1 can receive imports; any other type raises 282. The store is
        /// opened on the current storeData and password and is closed in the finally block.
        /// </summary>
        private void ImportIntoStore(CertificateCollection collection, string password, string alias) {
            if (storeType != 1 && storeType != 0) {
                var msg = "Cannot import certificates into a " + CertificateHelper.FormatName(storeType) + " store.";
                throw new MailProtocolException(282, msg);
            }
            LogInfo("Importing the certificate into Windows " +
                 (storeType == 1 ? "machine" : "user") + " store.");
            LogInfo("Import Certificate Action: " + importCertAction +
                 " (" + GetImportActionName(importCertAction) + ")");
            // Native path: a collection with a key bag is imported as a PFX with its private key
            // data. A chain is imported as a chain, and a single certificate reference as a
            // certificate. Any other shape raises 271.
            if (CanUseNativeApi()) {
                var store = new NativeCertificateStore();
                store.Open(storeType, storeData, storePassword);
                try {
                    if (collection.HasBag()) {
                        store.ImportPfx(collection.GetPrivateKeyData(), alias, password, importCertAction);
                    } else if (collection.HasChain()) {
                        store.ImportChain(collection.GetRawBytes(), alias, importCertAction);
                    } else if (collection.HasCertificateRef()) {
                        store.ImportCertificate(collection.GetCertificateData(), importCertAction);
                    } else {
                        throw new MailProtocolException(271, "Cannot import certificate of type (" + CertificateHelper.FormatName(collection.GetIndex()) + ") to the Windows certificate store.");
                    }
                } finally {
                    store.Close();
                }
            } else {
                // Managed path: a key bag imports its raw bytes, and a chain or reference imports
                // its certificate data. Both use the caller's password and the alias.
                var store = new ManagedCertificateStore();
                store.Open(storeType, storeData, storePassword);
                try {
                    if (collection.HasBag()) {
                        store.Import(collection.GetRawBytes(), password, alias);
                    } else if (collection.HasChain() || collection.HasCertificateRef()) {
                        store.Import(collection.GetCertificateData(), password, alias);
                    } else {
                        throw new MailProtocolException(271, "Cannot import certificate of type (" + CertificateHelper.FormatName(collection.GetIndex()) + ") to the Windows certificate store.");
                    }
                } finally {
                    store.Close();
                }
            }
        }

        /// <summary>
        /// Exports the current certificate in exportFormat into exportedData. It then optionally
        /// re-encodes the data and writes it to a file. A missing certificate raises 272.
        /// </summary>
        internal void ExportCertificate(string file, string password) {
            if (certificate == null) {
                var msg = "A certificate must be specified prior to this operation.";
                throw new MailProtocolException(272, msg);
            }

            var format = exportFormat;
            var exportKey = exportPrivateKey;
            var collection = certificate.GetCollection();
            LogInfo("Exporting certificate: " +
                 "\n\tExport Format: " + format +
                 "\n\tExport Private Key: " + exportKey +
                 "\n\tPFXFile: " + file +
                 "\n\tPassword: " + MaskSecret(password) +
                 "\n\tCurrent Certificate Type: " + CertificateHelper.FormatName(collection.GetIndex()));
            // The store's own PFX export is used only when the collection holds a key bag, private
            // key export is on, and the format is PFX or PKCS12.
            if (collection.HasBag() && exportKey && (ByteSlicer.EqualsIgnoreCase("PFX", format) || ByteSlicer.EqualsIgnoreCase("PKCS12", format))) {
                exportedData = ExportPfx(password);
            } else {
                var optParams = new Hashtable();
                if (ByteSlicer.EqualsIgnoreCase("JWK", format)) {
                    // JWK_* attributes are taken from the CertAttrs object,
                    // including any custom or user-specified content.
                    if (jwkExportX5c) {
                        // The x5c value is built as a JSON-style array of Base64 DER certificates
                        // in chain order. For example, two certificates give ["A", "B"]. It is
                        // written into the certificate's attributes, so it stays there for later
                        // exports.
                        var chain = certificate.GetChain();
                        if (chain != null && chain.Length > 0) {
                            var x5cList = "[";
                            for (var i = 0; i < chain.Length; i++) {
                                if (i > 0) x5cList += ", ";
                                var x5c = ByteSlicer.GetString(ByteSlicer.Base64Encode(chain[i].GetEncoded(), false));
                                x5cList += "\"" + x5c + "\"";
                            }

                            x5cList += "]";
                            PlatformUtil.SetDictionaryValue((IDictionary)certificate.GetAttributes(), "JWK_6_x5c", x5cList);
                        }
                    }

                    var attributesText = "";
                    var jwkEnum = PlatformUtil.GetDictionaryKeyEnumerator(certificate.GetAttributes());
                    while (jwkEnum.MoveNext()) {
                        // Each key loses its first six characters in the log. For example,
                        // JWK_2_alg logs as alg and JWK_1_key_ops as key_ops.
                        var jwkKey = ((string)jwkEnum.Current).Substring(6);
                        attributesText += "\n\t" + jwkKey + ": " + PlatformUtil.GetDictionaryValue(certificate.GetAttributes(), jwkEnum.Current);
                    }

                    if (attributesText.Length > 0) LogInfo(attributesText);

                    PlatformUtil.SetDictionaryValue(optParams, "CertAttrs", certificate.GetAttributes());
                }

                if (certComment.Length > 0) {
                    LogInfo("\n\tComment: " + certComment);
                    PlatformUtil.SetDictionaryValue(optParams, "Comment", certComment);
                }

                if (ByteSlicer.EqualsIgnoreCase("PFX", format) || ByteSlicer.EqualsIgnoreCase("PKCS12", format)) {
                    // Reached for PFX or PKCS12 only when the store export above did not apply.
                    // The subject is passed as FakeCertSubject for CertificateHelper.Export to
                    // use.
                    PlatformUtil.SetDictionaryValue(optParams, "FakeCertSubject", certificate.GetSubject());
                }

                exportedData = CertificateHelper.Export(collection, format, exportKey, password, optParams);
            }

            LogInfo("Successfully exported certificate.");
            LogCertificate(exportedData, "Exported certificate content");
            // Re-encoding happens after logging, so the log shows the data before encoding.
            if (encodeExportedCert) {
                if (ByteSlicer.EqualsIgnoreCase(format, "P7B") || ByteSlicer.EqualsIgnoreCase(format, "PKCS12") || ByteSlicer.EqualsIgnoreCase(format, "PFX")) LogInfo("Encoding the exported certificate data in Base64 format.");
                if (ByteSlicer.EqualsIgnoreCase(format, "P7B")) {
                    exportedData = ByteSlicer.PemEncode(exportedData, "PKCS7");
                } else if (ByteSlicer.EqualsIgnoreCase(format, "PFX") || ByteSlicer.EqualsIgnoreCase(format, "PKCS12")) {
                    exportedData = ByteSlicer.ToBase64(exportedData);
                }
            }

            try {
                if (!ByteSlicer.IsNullOrEmpty(file)) {
                    LogInfo("Writing exported certificate data to file: " + file + ".");
                    // Any exception while writing the file, including a bad path, is reported as
                    // error 288 with the description of the cause.
                    System.IO.File.WriteAllBytes(file, exportedData);
                }
            } catch (Exception ex) {
                var msg = "Cannot export certificate: " + MailProtocolException.DescribeError(ex);
                throw new MailProtocolException(288, msg);
            }
        }

        /// <summary>
        /// Creates a key, stores it in keys under keyName, and on Windows also puts
        /// non-elliptic-curve keys into a key container of that name.
        /// </summary>
        internal void GenerateKey(string keyName) {
            // Checked before the try block, so this 221 is not rewrapped as the 202 used below.
            if (IsWindowsOs() && CryptoApi.KeyContainerExists(keyName) && !replaceKey) throw new MailProtocolException(221, "Could not generate key: A key with that name already exists.");
            keys.Reset();
            try {
                // The algorithm defaults to RSA when publicKeyAlgorithm is empty. A CSP name
                // containing DSS forces DSA, for example with a DSS provider and
                // publicKeyAlgorithm set to RSA.
                var kt = ByteSlicer.IsNullOrEmpty(publicKeyAlgorithm) ? "RSA" : publicKeyAlgorithm;
                var key = CertificateHelper.CreateKey(cspName.Contains("DSS") ? "DSA" : kt, keyLength);
                // Elliptic-curve keys stay only in keys. Other keys are exported as unencrypted
                // PEM and their DER is imported into the container.
                if (IsWindowsOs() && !key.IsEllipticCurve()) {
                    var pem = CertificateHelper.ExportPrivateKey(key, "");
                    // replaceKey and machine store type 1 each add one bit to the import flags.
                    var flags = (uint)((replaceKey ? 128 : 0) | (storeType == 1 ? 32 : 0));
                    CryptoApi.ImportKeyContainer(keyName, CertificateHelper.DecodePem(pem, "PRIVATE KEY"), flags, keyType);
                }

                key.SetName(keyName);
                keys.AddKey(key);
            } catch (Exception ex) {
                throw new MailProtocolException(202, "Key creation failed: " + MailProtocolException.DescribeError(ex));
            }
        }

        /// <summary>
        /// Windows only; other platforms raise 702.
        /// </summary>
        internal void DeleteKey(string keyName) {
            if (!IsWindowsOs()) throw new MailProtocolException(702, "Functionality not available on " + EnvironmentInfo.GetFrameworkName() + ".");
            var csp = cspName;
            // The provider type is resolved from the CSP name, and the call may also change csp,
            // which is used below.
            var providerType = CryptoProvider.ResolveProviderType(ref csp);
            if (CanUseNativeApi()) {
                var handle = IntPtr.Zero;
                try {
                    // When AcquireContext succeeds with this flag, the method returns with no
                    // further step.
                    if (CryptoApi.AcquireContext(ref handle, keyName, csp, providerType, 16)) return;
                    try {
                        // Otherwise DeleteKeyContainer is tried, with a separate flag for machine
                        // store type 1. Only when it throws does the method raise 221.
                        CryptoApi.DeleteKeyContainer(keyName, storeType == 1 ? 32U : 0U);
                        return;
                    } catch (Exception) {
                    }

                    throw new MailProtocolException(221, "Could not delete keyset.");
                }
                finally {
                    // The context handle is released only if AcquireContext set it.
                    if (handle != IntPtr.Zero) {
                        CryptoApi.ReleaseContext(handle, 0);
                    }
                }
            } else {
                // Managed path: the container is opened by name through RSACryptoServiceProvider.
                // Turning off PersistKeyInCsp and calling Clear then removes the persisted key.
                var provider = new System.Security.Cryptography.RSACryptoServiceProvider(new System.Security.Cryptography.CspParameters((int)providerType, csp, keyName));
                provider.PersistKeyInCsp = false;
                provider.Clear();
            }
        }

        /// <summary>
        /// Builds a PKCS#10 request for subject and returns it as PEM. The request carries the
        /// current extensions plus the Request* settings inside one extension request attribute.
        /// Any failure is reported as error 285.
        /// </summary>
        internal string GenerateCsr(string subject, string keyName) {
            try {
                var attributes = new ObjectList2();
                // Created on the first extension only, so a request with no extensions carries no
                // attribute at all.
                Asn1Detector extensionSequence = null;
                for (var i = 0; i < extensions.GetCount(); i++) {
                    // Each extension is written as a SEQUENCE of OID and OCTET STRING; the
                    // critical flag is not written.
                    var extension = (ExtensionItem)extensions[i];
                    var encoded = new Asn1Detector();
                    encoded.BeginSequence();
                    encoded.WriteOid(extension.GetOid());
                    encoded.WriteOctetString(extension.GetValue());
                    if (extensionSequence == null) {
                        extensionSequence = new Asn1Detector();
                        extensionSequence.BeginSequence();
                    }

                    extensionSequence.Append(encoded);
                }

                // Subject alternative names come from RequestSubjectAltNames, not from
                // CertSubjectAltNames.
                if (!ByteSlicer.IsNullOrEmpty(requestSubjectAltNames)) {
                    GeneralNames altNames = CertificateHelper.ParseSubjectAltNames(requestSubjectAltNames);
                    var encoded = new Asn1Detector();
                    encoded.BeginSequence();
                    encoded.WriteOid("2.5.29.17");
                    encoded.WriteOctetString(altNames.Encode());
                    if (extensionSequence == null) {
                        extensionSequence = new Asn1Detector();
                        extensionSequence.BeginSequence();
                    }

                    extensionSequence.Append(encoded);
                }

                // Zero or negative flags add no key usage extension.
                if (requestUsageFlags > 0) {
                    var bits = new Asn1BitString();
                    bits.Bits = ByteSlicer.ToBitBytes(requestUsageFlags, 2);
                    var encoded = new Asn1Detector();
                    encoded.BeginSequence();
                    encoded.WriteOid("2.5.29.15");
                    encoded.WriteOctetString(bits.Encode());
                    if (extensionSequence == null) {
                        extensionSequence = new Asn1Detector();
                        extensionSequence.BeginSequence();
                    }

                    extensionSequence.Append(encoded);
                }

                if (!ByteSlicer.IsNullOrEmpty(requestExtendedKeyUsage)) {
                    var encoded = new Asn1Detector();
                    encoded.BeginSequence();
                    encoded.WriteOid("2.5.29.37");
                    encoded.WriteOctetString(CertificateHelper.EncodeExtendedKeyUsage(requestExtendedKeyUsage));
                    if (extensionSequence == null) {
                        extensionSequence = new Asn1Detector();
                        extensionSequence.BeginSequence();
                    }

                    extensionSequence.Append(encoded);
                }

                // The collected extensions become a single attribute with the PKCS#9 extension
                // request OID.
                if (extensionSequence != null) {
                    var attribute = new RequestAttribute();
                    var value = new EncodedElement();
                    value.SetEncoded(extensionSequence.GetEncoded());
                    attribute.Type.Oid = "1.2.840.113549.1.9.14";
                    attribute.Values.AddValue(value);
                    attributes.Add(attribute);
                }

                // Key choice order: first the CSRKey setting, then on Windows an existing
                // container named keyName, then a new key. A key created here is used only for
                // this request and is not added to keys.
                var key = keys.FindKey("CSRKey");
                if (key != null) LogInfo("Using private key specified by the CSRKey setting.");
                if (key == null) {
                    if (IsWindowsOs() && CryptoApi.KeyContainerExists(keyName)) {
                        key = new SigningKey();
                        var keyData = CryptoApi.ExportKeyContainer(keyName);
                        CertificateHelper.LoadKeyBlob(key, keyData, false, false, "");
                    } else {
                        var kt = ByteSlicer.IsNullOrEmpty(publicKeyAlgorithm) ? "RSA" : publicKeyAlgorithm;
                        key = CertificateHelper.CreateKey(cspName.Contains("DSS") ? "DSA" : kt, keyLength);
                    }
                }

                // The request is signed with signatureAlgorithm and PEM-encoded with the
                // CERTIFICATE REQUEST label.
                var csr = CertificateHelper.CreateCertificationRequest(key, subject, signatureAlgorithm, attributes);
                return ByteSlicer.GetString(ByteSlicer.PemEncode(csr.Encode(), "CERTIFICATE REQUEST"));
            } catch (Exception ex) {
                throw new MailProtocolException(ex, 285, ex.Message);
            }
        }

        /// <summary>
        /// Signs a request with the current certificate, which must be loaded. The certificate's
        /// store is tried first; an empty result or an exception there falls back to
        /// CertificateHelper.
        /// </summary>
        internal string SignCsr(byte[] csr, int serialNumber) {
            var result = "";

            // First try to sign using the Crypto API. Otherwise fall
            // back to the internal signing code.
            var store = certificate.GetStore();

            try {
                result = store.SignRequest(csr, serialNumber, validityOffset, validityDays, signatureAlgorithm);
                if (!ByteSlicer.IsNullOrEmpty(result)) return result;
            } catch (Exception ce) {
                // Failure of the store path is only logged, so the helper still gets its chance.
                LogInfo("CSR signing via Windows API failed: " + MailProtocolException.DescribeError(ce));
            }

            try {
                result = CertificateHelper.SignCertificationRequest(csr, serialNumber, validityOffset, validityDays, certificate, signatureAlgorithm);
            } catch (Exception e1) {
                // Only a failure of the fallback reaches the caller, as error 202.
                throw new MailProtocolException(202, "CSR signing failed: " + MailProtocolException.DescribeError(e1));
            }

            return result;
        }

        /// <summary>
        /// ParseCertificate fills result[0] with a string that is returned to the caller. The
        /// parsed handle replaces the current certificate.
        /// </summary>
        internal string LoadPfxCertificate(string rawKey) {
            string[] result = new string[1];
            SetCertificate(CertificateHelper.ParseCertificate(rawKey, result));
            return result[0];
        }

        /// <summary>
        /// Windows only. The store is opened first, and a PEM PKCS#7 input is unwrapped to
        /// certificate data before import. The store is closed after the import even if it fails.
        /// </summary>
        internal void ImportSignedCsr(byte[] value, string password) {
            if (!IsWindowsOs()) throw new MailProtocolException(702, "Functionality not available on " + EnvironmentInfo.GetFrameworkName() + ".");
            var store = OpenStore();
            // Detection looks only at the PEM header at the start of the data; any other input is
            // passed through unchanged.
            if (ByteBuffer.StartsWithBytes(value, ByteSlicer.GetBytes("-----BEGIN PKCS7-----"))) {
                LogInfo("Decoding signed CSR from PKCS#7 format.");
                var pkcs7 = new AppleCertificateStore();
                pkcs7.Open(12, value, "");
                value = pkcs7.GetCertificateData();
            }

            try {
                LogInfo("Importing signed CSR into current certificate store.");
                // cspName and keyType decide where the matching private key is looked up or
                // placed.
                store.ImportSignedRequest(value, password, cspName, keyType);
            } finally {
                store.Close();
            }

            LogInfo("Successfully imported signed CSR into current certificate store.");
        }

        /// <summary>
        /// Lists key containers of cspName through the native API, and then the keys from
        /// ListNativeKeys, into one text. Without the native API it raises 702.
        /// </summary>
        internal string ListKeys() {
            if (CanUseNativeApi()) {
                var contextFlags = 0xF0000000U;
                var enumFlags = 1U;
                var nameBuffer = new byte[1000];
                // One byte of the 1000-byte buffer is kept free for a terminating zero.
                var nameSize = nameBuffer.Length - 1;
                output = new StringWriter();
                var provider = new CryptoProvider();
                provider.Acquire(cspName, null, contextFlags);
                var containerName = "";
                // The first call uses the first-item flag and later calls use 0, so the loop walks
                // the containers in order.
                while (CryptoApi.GetProvParam(provider.GetHandle(), 2, nameBuffer, ref nameSize, enumFlags)) {
                    ThrowPendingErrors();
                    enumFlags = 0;
                    containerName = ReadNullTerminated(nameBuffer);
                    // The call updates nameSize to the returned length, so it is reset before the
                    // next name is read.
                    nameSize = nameBuffer.Length - 1;
                    var keyProvider = new CryptoProvider();
                    try {
                        keyProvider.Acquire(cspName, containerName, 0);
                        // Both key types, 1 and 2, are tried for each container.
                        AddKeyEntry(keyProvider, 1, containerName);
                        AddKeyEntry(keyProvider, 2, containerName);
                    } catch {
                        // A container that cannot be opened is still listed, with type 0, an empty
                        // algorithm and keySpec 0.
                        WriteKeyListEntry(containerName, 0, "", 0);
                    }
                }

                // These entries are appended to the same output after the containers.
                ListNativeKeys();
                return output.ToString();
            }

            throw new MailProtocolException(702, "Functionality not available on " + EnvironmentInfo.GetFrameworkName() + ".");
        }

        /// <summary>
        /// Returns the text up to the first zero byte.
        /// </summary>
        private string ReadNullTerminated(byte[] name) {
            var end = ByteBuffer.IndexOfBytes(name, new byte[1]);
            return ByteSlicer.GetStringRange(name, 0, end);
        }

        /// <summary>
        /// Reports every entry returned by NextKeyEntry through WriteKeyListEntry, so output must
        /// already exist. The enumeration handle is closed in the finally block.
        /// </summary>
        internal void ListNativeKeys() {
            var enumHandle = IntPtr.Zero;
            var current = IntPtr.Zero;
            try {
                enumHandle = CryptoApi.OpenKeyEnumeration();
                string providerName = "";
                string algorithm = "";

                int keySpec = 0;
                int entryType = 0;
                while (CryptoApi.NextKeyEntry(enumHandle, ref current, 0, ref providerName, ref algorithm, ref keySpec, ref entryType)) {
                    WriteKeyListEntry(providerName, entryType, algorithm, keySpec);
                }
            }
            finally {
                if (enumHandle != IntPtr.Zero) CryptoApi.CloseKeyEnumeration(enumHandle);
            }
        }

        /// <summary>
        /// Writes an entry only when the key of this type loads with a non-zero handle. The
        /// algorithm name comes from an OID lookup, and keySpec from the first four bytes of the
        /// second query; either stays empty or 0 if its query fails.
        /// </summary>
        internal void AddKeyEntry(CryptoProvider provider, int type, string providerName) {
            if (provider.LoadUserKey(type) && provider.GetKeyHandle() != IntPtr.Zero) {
                var keySpec = 0;
                var data = new byte[1000];
                var size = data.Length;
                var algorithm = "";
                if (CryptoApi.GetKeyParam(provider.GetKeyHandle(), 7, data, ref size, 0)) {
                    algorithm = CryptoApi.GetOidInfoName(CryptoApi.FindOidInfo(3, data, 0));
                }

                if (CryptoApi.GetKeyParam(provider.GetKeyHandle(), 9, data, ref size, 0)) {
                    keySpec = BitConverter.ToInt32(data, 0);
                }

                WriteKeyListEntry(providerName, type, algorithm, keySpec);
            }
        }

        /// <summary>
        /// Restores only the fields set by ResetDefaults. Validity, key length, formats, custom
        /// extensions and keys keep their values.
        /// </summary>
        internal void Reset() {
            ResetDefaults();
        }

        private void ResetDefaults() {
            keyExponent = 65537;
            keyType = 1; //AT_KEYEXCHANGE

            // reset cert
            SetCertificate(null);

            storeType = 0;
            storeData = ByteSlicer.ToBytes("MY");
            storePassword = "";

            label = "";
            SetSerialNumber(DateTime.Now.Ticks + "");
            // The session is closed but the field is kept, so later PKCS11 settings reuse the same
            // object.
            if (pkcs11 != null) pkcs11.Close();
        }

        /// <summary>
        /// Windows only. With the native API, the system stores are listed through storeCallback.
        /// Otherwise the names come from registry subkeys. The listed names are returned as text.
        /// </summary>
        internal string ListCurrentUserStores() {
            if (!IsWindowsOs()) throw new MailProtocolException(702, "Functionality not available on " + EnvironmentInfo.GetFrameworkName() + ".");
            output = new StringWriter();
            if (CanUseNativeApi()) {
                // A false result first raises any error the callback stored, then error 279 with
                // the system message.
                if (!CryptoApi.EnumSystemStores(65536, IntPtr.Zero, IntPtr.Zero, storeCallback)) {
                    ThrowPendingErrors();
                    var msg = $"Error enumerating certificate stores: {CryptoApi.GetLastErrorMessage()}";
                    throw new MailProtocolException(279, msg);
                }
            } else {
                ListRegistryStores(Registry.CurrentUser);
            }

            return output.ToString();
        }

        internal string ListLocalMachineStores() {
            if (!IsWindowsOs()) throw new MailProtocolException(702, "Functionality not available on " + EnvironmentInfo.GetFrameworkName() + ".");
            output = new StringWriter();
            if (CanUseNativeApi()) {
                if (!CryptoApi.EnumSystemStores(131072, IntPtr.Zero, IntPtr.Zero, storeCallback)) {
                    ThrowPendingErrors();
                    var msg = $"Error enumerating certificate stores: {CryptoApi.GetLastErrorMessage()}";
                    throw new MailProtocolException(279, msg);
                }
            } else {
                ListRegistryStores(Registry.LocalMachine);
            }

            return output.ToString();
        }

        /// <summary>
        /// A missing key writes nothing. Each subkey name is decoded by DecodeStoreName before it
        /// is written.
        /// </summary>
        private void ListRegistryStores(RegistryKey root) {
            var certificates = root.OpenSubKey("Software\\Microsoft\\SystemCertificates");
            if (certificates == null) return;
            var storeNames = certificates.GetSubKeyNames();
            for (var i = 0; i < storeNames.Length; i++) {
                var name = ByteSlicer.DecodeStoreName(storeNames[i]);
                WriteStoreName(name);
            }
        }

        /// <summary>
        /// Lists the certificates of the current store, one line each, and returns the text.
        /// </summary>
        internal string ListStoreCertificates() {
            output = new StringWriter();
            // PKCS#11 types open a session of their own with storeData as text and storePassword,
            // and list each certificate it holds. Other platforms raise 702.
            if (storeType == 20 || storeType == 23) {
                if (IsWindowsOs()) {
                    var session = new Pkcs11Session(null, new object());
                    try {
                        session.Open(ByteSlicer.ToText(storeData), storePassword);
                        var certs = session.GetCertificates();
                        for (var i = 0; i < certs.GetCount(); i++) {
                            var cert = (CertificateHandle)certs.GetItem(i);
                            WriteCertListEntry(cert.GetEncodedData(), cert.GetSubject(), cert.GetIssuer(), cert.GetSerialNumber(), cert.HasPrivateKey());
                        }
                    }
                    finally {
                        session.Close();
                    }

                    return output.ToString();
                }
                throw new MailProtocolException(702, "PKCS11 is not supported in no-Windows platform.");
            }

            // Other store types are opened through OpenStore, and this manager is handed to
            // EnumerateCertificates. Anything written through the Write* methods during that call
            // ends up in the returned text.
            var store = OpenStore();
            try {
                store.EnumerateCertificates(this);
            } finally {
                store.Close();
            }

            return output.ToString();
        }

        /// <summary>
        /// Store objects are chosen in this order: Apple for 11 and 12, then native whenever
        /// CanUseNativeApi holds, then managed for 0 and 1, file for 6 and above, and buffer for 2
        /// and 3. Any other type raises 271. For example, type 7 opens natively on Windows and as a
        /// file store otherwise. The caller must close the result.
        /// </summary>
        private CertificateStore OpenStore() {
            LogInfo("Opening certificate store: " +
                 "\nStore Type: " + CertificateHelper.FormatName(storeType) +
                 "\nPassword: " + MaskSecret(storePassword));
            LogCertificate(storeData, "Store content");
            CertificateStore store = null;
            if (storeType == 11 || storeType == 12) {
                store = new AppleCertificateStore();
            } else if (CanUseNativeApi()) {
                store = new NativeCertificateStore();
            } else if (storeType == 0 || storeType == 1) {
                store = new ManagedCertificateStore();
            } else if (storeType >= 6) {
                store = new FileCertificateStore();
            } else if (storeType == 3 || storeType == 2) {
                store = new BufferCertificateStore();
            } else {
                throw new MailProtocolException(271, "Store type not supported.");
            }

            store.Open(storeType, storeData, storePassword);
            LogInfo("Successfully opened certificate store.");
            return store;
        }

        /// <summary>
        /// Fills errorLevel and errorDepth from the native chain of the current certificate. When
        /// the certificate has no context handle, both are left unchanged. The chain is freed in
        /// the finally block.
        /// </summary>
        internal void GetKeyDetails(ref int errorLevel, ref int errorDepth) {
            var chain = IntPtr.Zero;
            var context = certificate.GetContextHandle();
            if (context != IntPtr.Zero) {
                try {
                    chain = CryptoApi.GetCertificateChain(context);
                    var info = CryptoApi.GetChainInfo(chain);
                    errorLevel = info.ErrorLevel;
                    errorDepth = info.ErrorDepth;
                }
                finally {
                    if (chain != IntPtr.Zero) {
                        CryptoApi.FreeCertificateChain(chain);
                    }
                }
            }
        }

        internal int EvaluateClientTrust(byte[][] certDERs) {
            return CFLib.ClientTrustEvaluate(certDERs);
        }

        internal bool HasCoreFoundation() {
            return CFLib.IsCFAvailable();
        }

        /// <summary>
        /// Reports each certificate in the current chain with one shared errorLevel and errorDepth,
        /// and returns the text. The native path takes both values from Windows. The other paths
        /// start errorLevel at 32 and clear it once a trusted certificate or issuer is found.
        /// </summary>
        internal string ListCertificateTrust() {
            if (certificate == null) {
                var msg = "A certificate must be specified prior to this operation.";
                throw new MailProtocolException(272, msg);
            }

            output = new StringWriter();
            var errorLevel = 0;
            var errorDepth = 0;
            var chain = certificate.GetChain();
            if (CanUseNativeApi()) {
                GetKeyDetails(ref errorLevel, ref errorDepth);
            } else {
                errorLevel = 32;
                if (!IsWindowsOs()) {
                    if (HasCoreFoundation()) {
                        var encoded = new byte[chain.Length][];
                        for (var i = 0; i < chain.Length; i++) {
                            encoded[i] = chain[i].GetEncoded();
                        }

                        var ret = EvaluateClientTrust(encoded);
                        // CoreFoundation results 1 and 4 count as trusted and become 0; any other
                        // result is reported as is.
                        switch (ret) {
                            case 1:
                            case 4:
                                errorLevel = 0;
                                break;
                            default:
                                errorLevel = ret;
                                break;
                        }
                    } else if (Environment.OSVersion.Platform == PlatformID.Unix) {
                        if (caCertFilePaths != null) {
                            // Bundles are tried in the listed order, and the search stops at the
                            // first one that establishes trust.
                            string[] bundlePaths = caCertFilePaths.Split(';');
                            for (int i = 0; i < bundlePaths.Length; i++) {
                                var bundlePath = bundlePaths[i];
                                var bundle = new FileFormatDetector(bundlePath);
                                if (!bundle.Exists())
                                    continue;
                                FileCertificateStore bundleStore = null;
                                lock (bundleCache) {
                                    if (bundleCache.ContainsKey(bundlePath)) {
                                        var cached = (StoreCacheEntry)bundleCache[bundlePath];
                                        // A cached store is reused only when the file's last write
                                        // ticks match. A changed file is reopened and its entry
                                        // replaced.
                                        if (cached.Version == bundle.GetLastWriteTicks())
                                            bundleStore = cached.Store;
                                    }

                                    if (bundleStore == null) {
                                        bundleStore = new FileCertificateStore();
                                        bundleStore.Open(6, ByteSlicer.EncodeString(bundlePath), null);
                                        var cacheEntry = new StoreCacheEntry();
                                        cacheEntry.Store = bundleStore;
                                        cacheEntry.Version = bundle.GetLastWriteTicks();
                                        if (bundleCache.ContainsKey(bundlePath)) {
                                            bundleCache[bundlePath] = cacheEntry;
                                        } else {
                                            bundleCache.Add(bundlePath, cacheEntry);
                                        }
                                    }
                                }

                                // Scan from intermediate to leaf cert.
                                for (var j = chain.Length - 1; j >= 0; j--) {
                                    var current = chain[j];

                                    // First, try to find the cert itself as a trusted root.
                                    StoreCertificate trusted = null;
                                    try {
                                        // Lookup errors are ignored and count as not found.
                                        trusted = bundleStore.FindCertificate(current.GetSubject(), EmptyBytes);
                                    } catch { }
                                    // A certificate counts as trusted only when the bundle holds a
                                    // certificate with exactly the same encoding.
                                    if (trusted != null && !string.IsNullOrEmpty(trusted.GetSubject()) && ByteBuffer.BytesEqual(current.GetEncoded(), trusted.GetEncoded())) {
                                        errorLevel = 0;
                                        break;
                                    }

                                    // Second, try to find the issuer as a trusted root.
                                    StoreCertificate issuer = null;
                                    try {
                                        issuer = bundleStore.FindCertificate(current.GetIssuer(), EmptyBytes);
                                    } catch { }
                                    // Otherwise an issuer found by name must also verify the
                                    // certificate's signature.
                                    if (issuer != null && !string.IsNullOrEmpty(issuer.GetSubject()) && CertificateHelper.VerifyEncodedCertificate(current.GetEncoded(), issuer.GetEncoded())) {
                                        errorLevel = 0;
                                        break;
                                    }
                                }

                                if (errorLevel == 0)
                                    break; // from CABundlePaths loop
                            }
                        }
                    }
                } else {
                    // The managed Windows path checks only the last chain element against the Root
                    // store, and also the CA store when IsMacOs is false.
                    var lastCert = chain[chain.Length - 1];
                    var store = new ManagedCertificateStore();
                    string[] stores = null;
                    if (IsMacOs()) stores = new[] { "Root" }; else stores = new[] { "Root", "CA" };
                    for (int i = 0; i < chain.Length; i++) {
                        // Any chain element with non-zero status flags sets bit 1 of errorLevel.
                        // That bit stays set even when the root is found.
                        if (chain[i].GetStatusFlags() != 0) {
                            errorLevel |= 1;
                        }
                    }
                    // Search Root/CA stores, check if root is trusted.
                    int[] storeTypes = { 0, 1 };
                    if (!searchMachineStore) storeTypes = new int[] { 0 };
                    foreach (int type in storeTypes) {
                        bool found = false;
                        for (int i = 0; i < stores.Length; i++) {
                            store.Open(type, ByteSlicer.EncodeString(stores[i]), string.Empty);
                            try {
                                StoreCertificate trusted = store.FindCertificate(lastCert.GetSubject(), EmptyBytes);
                                if (trusted != null && !string.IsNullOrEmpty(trusted.GetSubject()) && ByteBuffer.BytesEqual(lastCert.GetEncoded(), trusted.GetEncoded())) {
                                    // Success clears only the 32 bit, and the search stops at the
                                    // first store type that finds a match.
                                    errorLevel &= ~32;
                                    found = true;
                                    break;
                                }

                                StoreCertificate issuer = store.FindCertificate(lastCert.GetIssuer(), EmptyBytes);
                                if (issuer != null && !string.IsNullOrEmpty(issuer.GetSubject()) && CertificateHelper.VerifyEncodedCertificate(lastCert.GetEncoded(), issuer.GetEncoded())) {
                                    errorLevel &= ~32;
                                    found = true;
                                    break;
                                }
                            }
                            catch { }
                            finally {
                                store.Close();
                            }
                        }
                        if (found) break;
                    }
                }
            }

            // Every certificate in the chain is reported with the same errorLevel and errorDepth.
            foreach (var cert in chain) {
                WriteCertChainEntry(cert.GetCertificateBytes(), cert.GetSubject(), cert.GetIssuer(), cert.GetSerialNumber(), errorLevel, errorDepth);
            }

            return output.ToString();
        }

        /// <summary>
        /// Only native and managed Windows stores can export a PFX; any other store raises 288.
        /// </summary>
        private byte[] ExportPfx(string password) {
            var store = certificate.GetStore();
            if (store is NativeCertificateStore) {
                var nativeStore = (NativeCertificateStore)store;
                return nativeStore.ExportPfx(password);
            }

            if (store is ManagedCertificateStore) {
                var managedStore = (ManagedCertificateStore)store;
                return managedStore.ExportPfx(password);
            }

            throw new MailProtocolException(288, "Cannot export certificate to PFX.");
        }

        private bool OnStoreEnumerated(IntPtr storeName, uint flags, IntPtr storeInfo, IntPtr reserved, IntPtr arg) {
            WriteStoreName(Marshal.PtrToStringUni(storeName));
            // Returning false stops the native enumeration once an error is pending.
            // ListCurrentUserStores and ListLocalMachineStores then raise it.
            return PendingError == null;
        }

        /// <summary>
        /// Raises the event, then writes a tab-separated line with errorLevel and errorDepth in
        /// hex. For example, errorLevel 33 is written as 21.
        /// </summary>
        internal void WriteCertChainEntry(byte[] encoded, string subject, string issuer, string serialNumber, int errorLevel, int errorDepth) {
            if (events != null)
                events.FireCertChain(encoded, subject, issuer, serialNumber, errorLevel, errorDepth);
            output.WriteLine("{0}\t{1}\t{2}\t{3:x}\t{4:x}", new object[] { subject, issuer, serialNumber, errorLevel, errorDepth });
        }

        /// <summary>
        /// Raises the event, then writes a tab-separated line ending with the private-key flag as
        /// True or False.
        /// </summary>
        internal void WriteCertListEntry(byte[] encoded, string subject, string issuer, string serialNumber, bool hasPrivateKey) {
            if (events != null)
                events.FireCertList(encoded, subject, issuer, serialNumber, hasPrivateKey);
            output.WriteLine("{0}\t{1}\t{2}\t{3}", new object[] { subject, issuer, serialNumber, hasPrivateKey });
        }

        /// <summary>
        /// Raises the event, then writes providerName, type, algorithm and keySpec separated by
        /// tabs.
        /// </summary>
        internal void WriteKeyListEntry(string providerName, int type, string algorithm, int keySpec) {
            if (events != null)
                events.FireKeyList(providerName, type, algorithm, keySpec);
            output.WriteLine("{0}\t{1}\t{2}\t{3}", new object[] { providerName, type, algorithm, keySpec });
        }

        /// <summary>
        /// Errors reach the owner only when it implements ICertificateManager.
        /// </summary>
        public override void FireError(int code, string description) {
            if (events != null)
                events.FireError(code, description);
        }

        /// <summary>
        /// Raises the event, then writes the name on its own line in output.
        /// </summary>
        internal void WriteStoreName(string s) {
            if (events != null)
                events.FireStoreList(s);
            output.WriteLine(s);
        }

        internal void RaiseLog(int level, string message, string logType) {
            if (events != null)
                events.FireLog(level, message, logType);
        }

        /// <summary>
        /// Runs only when logLevel is 3 or higher. If the data names an existing file, that file's
        /// contents are logged instead. Binary data is converted by ConvertBytes first.
        /// </summary>
        public void LogCertificate(byte[] data, string title) {
            if (logLevel < 3) return;
            if (File.Exists(ByteSlicer.ToText(data)))
                data = CertificateHelper.ReadFile(ByteSlicer.ToText(data));
            if (ByteSlicer.IsBinary(data))
                data = ByteSlicer.ConvertBytes(1, data);
            Log(3, title + ": " + "\n" + ByteSlicer.GetString(data), "Certificate Store");
        }

        public void LogInfo(string message) {
            Log(1, message, "Info");
        }

        /// <summary>
        /// For example, with logLevel 1 a level-1 info message is forwarded and a level-3
        /// certificate dump is dropped. A single trailing CRLF is removed before the message goes
        /// to the owner.
        /// </summary>
        public void Log(int level, string message, string logType) {
            if (level > logLevel)
                return;
            if (message.EndsWith("\r\n", StringComparison.Ordinal)) message = message.Substring(0, message.Length - 2);
            RaiseLog(level, message, logType);
        }

        /// <summary>
        /// Any non-empty secret shows as the same eight asterisks, whatever its length; null and
        /// empty show as nothing.
        /// </summary>
        private static string MaskSecret(string secret) {
            return string.IsNullOrEmpty(secret) ? "" : "********";
        }

        /// <summary>
        /// Used only for the import log line. Values outside 1 to 7 give the unknown text.
        /// </summary>
        private string GetImportActionName(int action) {
            switch (action) {
                case 1:
                    return "CERT_STORE_ADD_NEW";
                case 2:
                    return "CERT_STORE_ADD_USE_EXISTING ";
                case 3:
                    return "CERT_STORE_ADD_REPLACE_EXISTING";
                case 4:
                    return "CERT_STORE_ADD_ALWAYS";
                case 5:
                    return "CERT_STORE_ADD_REPLACE_EXISTING_INHERIT_PROPERTIES";
                case 6:
                    return "CERT_STORE_ADD_NEWER";
                case 7:
                    return "CERT_STORE_ADD_NEWER_INHERIT_PROPERTIES";
                default:
                    return "Unknown import certificate action value.";
            }
        }

        /// <summary>
        /// Updates the first item whose OID matches. A null or empty value removes that item
        /// instead. With no match, a new non-critical item is appended.
        /// </summary>
        private void SetCustomExtension(string oid, byte[] value) {
            for (var i = 0; i < customExtensions.GetCount(); i++) {
                var extension = (ExtensionItem)customExtensions.ItemAt(i);
                if (oid.Equals(extension.GetOid())) {
                    if (value == null || value.Length == 0) {
                        customExtensions.RemoveItem(i);
                    } else
                        ((ExtensionItem)customExtensions.GetItem(i)).SetValue(value);
                    return;
                }
            }
            customExtensions.Add(new ExtensionItem(oid, value, false));
        }

        /// <summary>
        /// Returns the value of the first item with a matching OID, or null when there is none.
        /// </summary>
        private byte[] GetCustomExtension(string oid) {
            for (var i = 0; i < customExtensions.GetCount(); i++) {
                var extension = (ExtensionItem)customExtensions.GetItem(i);
                if (oid.Equals(extension.GetOid())) {
                    return extension.GetValue();
                }
            }
            return null;
        }

        /// <summary>
        /// Value kept in bundleCache. Version holds the bundle file's last write ticks at the time
        /// Store was opened.
        /// </summary>
        private sealed class StoreCacheEntry {
            public FileCertificateStore Store;
            public long Version;
        }
    }
}
