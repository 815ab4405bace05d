/*
 * Manages certificates, key pairs and certificate stores. It holds a current certificate plus the
 * settings for creating, exporting and requesting certificates, exposes those settings as named
 * configuration options, and runs operations that create, issue, import, export and list
 * certificates and keys, build and sign certificate requests, and evaluate trust chains. Each
 * operation reads the shared setting fields and picks a store implementation from the
 * storeLocation code. Results go to an optional event sink and also become lines in a shared
 * StringWriter, which each listing method recreates before writing. Native Windows calls run only
 * when UseNativeStore returns true.
 */
namespace BlobStorage {
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

/// <summary>
/// Settings persist across calls. A value set through HandleOptionAsync or a setter applies to
/// every later operation until ResetState runs.
/// </summary>
internal sealed class CertStoreManager : Defaults {
/// <summary>
/// Kept in a field so the delegate handed to native store enumeration stays reachable for as long
/// as native code may call back into OnStoreEnumerated.
/// </summary>
private event NativeInterop.StoreEnumCallback storeEnumerated;

/// <summary>
/// True only on Windows, when the native API is available and the instance was not switched to the
/// internal API. CreateCert temporarily flips useInternalApi, which changes this result for the
/// duration of that call.
/// </summary>
internal bool UseNativeStore() {
return Defaults.IsWindows() && Defaults.NativeApiAvailable && !useInternalApi;
}
/// <summary>
/// Only the constructor calls this, and only when it is not in internal-API mode on Windows. In
/// every other case storeEnumerated stays null.
/// </summary>
private void InitStoreCallback() {
storeEnumerated = new NativeInterop.StoreEnumCallback(this.OnStoreEnumerated);
}
/// <summary>
/// Defaults to native mode, so the store callback is wired up on Windows.
/// </summary>
internal CertStoreManager(object eventTarget, object owner) : this(eventTarget, owner, false) {
}
/// <summary>
/// This initial handle is discarded, because ResetState, which the constructor runs, sets the
/// current certificate to null.
/// </summary>
private CertificateHandle2 currentCert = new CertificateHandle2();
/// <summary>
/// Holds the extensions of the current certificate. SetCurrentCert refreshes it only for a non-null
/// certificate. CreateCert uses it when customExtensions is empty, and CreateCsr copies it into the
/// request.
/// </summary>
private ObjectList certExtensions = new ObjectList();
/// <summary>
/// Extensions staged by the usage, SAN, EKU, BasicConstraints and CertCustomExtension* options,
/// keyed by OID. They apply when no current certificate exists. When non-empty, CreateCert and
/// IssueCert use them in place of certExtensions.
/// </summary>
private ObjectList customExtensions = new ObjectList();
private int keyLength = 2048;
/// <summary>
/// Passed as the import disposition to the native store. GetImportActionName maps the default 3 to
/// "CERT_STORE_ADD_REPLACE_EXISTING".
/// </summary>
private int importCertAction = 3;
/// <summary>
/// The value 99 disables the format check in ImportCert. Any other value goes to ValidateStoreType.
/// </summary>
private int importCertStoreType = 99;
private int keyType = 0;
/// <summary>
/// Overwritten to 65537 by ResetState, so the 0 here is never observed after construction.
/// </summary>
private int publicExponent = 0;
/// <summary>
/// Selects the store kind for every operation. The code treats 0 and 1 as the user and machine
/// system stores, as its log text states. CreateCert also handles 2, 3, 6 and 7, and OpenStore
/// selects by this value.
/// </summary>
private int storeLocation = 0;
private int validityTime = 365;
private int validityOffset = 0;
private string certComment = "";
private string reservedText = "";
/// <summary>
/// Always stored in encoded form through SetPassword, never as plain text.
/// </summary>
private string password = "";
private string signatureAlgorithm = "SHA256";
private string publicKeyAlgorithm = "";
private string storePassword = "";
private string csp = "Microsoft Base Cryptographic Provider v1.0";
private bool replaceKey = false;
/// <summary>
/// Holds the store name for system locations, with "MY" as the default. For file locations it holds
/// a path, and for blob locations it holds the certificate bytes. CreateCert overwrites it for
/// locations 3 and 7.
/// </summary>
private byte[] certData = StringUtil.GetAsciiBytes("MY");
/// <summary>
/// Result of the last export. The ExportedCert and SavedCert options read it back even when no file
/// was written.
/// </summary>
private byte[] exportedData = Defaults.EmptyBytes;
private bool encodeExportedCert = false;
/// <summary>
/// Semicolon-separated CA bundle files. EvaluateChain consults them only on Unix when no native
/// trust framework is available. Paths that do not exist are skipped.
/// </summary>
private string caCertFilePaths = "/etc/ssl/ca-bundle.pem;/etc/pki/tls/certs/ca-bundle.crt;/etc/ssl/certs/ca-certificates.crt;/etc/pki/tls/cacert.pem";
/// <summary>
/// Each listing or enumeration method replaces this writer before use. The Add*Entry methods then
/// write into it, so it must be set before any of them run.
/// </summary>
private StringWriter output = null;
private CertEventSink eventSink = null;
private string requestSubjectAltNames = "";
private int requestUsageFlags = 0;
private string requestExtendedKeyUsage = "";
public bool useInternalApi = false;
private string exportFormat = "PFX";
private string outputFormat = "PEM";
private bool exportPrivateKey = true;
private bool jwkExportX5c = false;
/// <summary>
/// Holds keys by name. "CSRKey" is set through the CSRKey option, and GenerateKey adds its result
/// here.
/// </summary>
private KeyStore keyStore = new KeyStore();
/// <summary>
/// Messages with a level above this value are dropped. At the default of 1, only LogInfo output
/// fires. Store contents are logged only from level 3 up.
/// </summary>
private int logLevel = 1;
private bool searchMachineStore = true;
/// <summary>
/// Created on first use of the PKCS11DllPath option. ResetState closes it but keeps the reference.
/// </summary>
private Pkcs11Store pkcs11Store = null;
/// <summary>
/// Events reach the sink only if eventTarget is a CertEventSink. Any other object leaves eventSink
/// null, and results then appear only in the returned text.
/// </summary>
internal CertStoreManager(object eventTarget, object owner, bool internalApi) : base(owner) {
if (eventTarget is CertEventSink) {
eventSink = (CertEventSink)eventTarget;
}
useInternalApi = internalApi;
// The native store callback is needed only for native enumeration, so it is not created in
// internal mode or off Windows.
if (!internalApi && Defaults.IsWindows()) InitStoreCallback();
ResetState();
}

internal ObjectList GetCertChain() {
return certExtensions;
}
internal CertificateHandle2 GetCurrentCert() {
return currentCert;
}
/// <summary>
/// A null certificate leaves certExtensions unchanged, so the extensions of the previous
/// certificate stay in use by CreateCert and CreateCsr.
/// </summary>
internal void SetCurrentCert(CertificateHandle2 cert) {
currentCert = cert;
if (cert != null) {
certExtensions = cert.GetExtensions();
}
}
internal void SetStoreLocation(int location) {
storeLocation = location;
}
internal int GetStoreLocation() {
return storeLocation;
}
internal void SetCertData(byte[] data) {
// Stores a copy of the whole array, so later changes to the caller's array do not affect certData.
this.SetCertDataRange(data, 0, data.Length);
}
internal void SetCertDataRange(byte[] data, int offset, int count) {
certData = StringUtil.CopyRange(data, offset, count);
}
internal byte[] GetCertData() {
return certData;
}
internal void SetStorePassword(string value) {
storePassword = value;
}
internal string GetStorePassword() {
return storePassword;
}
internal int GetValidityTime() {
return validityTime;
}
internal void SetValidityTime(int days) {
validityTime = days;
}
internal int GetKeyLength() {
return keyLength;
}
internal void SetKeyLength(int length) {
keyLength = length;
}
internal int GetKeyType() {
return keyType;
}
internal void SetKeyType(int type) {
// Only 1 and 2 are accepted. Any other value throws error 202 and keeps the previous key type.
if (type != 2 && type != 1) {
throw new MailException(202, "KeyType must be either 1 or 2.");
}
keyType = type;
}
internal string GetCsp() {
return csp;
}
internal void SetCsp(string value) {
csp = value;
}
internal void SetPassword(string value) {
// Null is treated as an empty string before encoding.
if (value == null) value = "";
this.password = StringUtil.Encode(8, value);
}
internal void SetSignatureAlgorithm(string value) {
this.signatureAlgorithm = value != null ? value : "";
}
internal string GetSignatureAlgorithm() {
return this.signatureAlgorithm;
}
internal void SetPublicKeyAlgorithm(string value) {
publicKeyAlgorithm = value != null ? value : "";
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
// Maps the alias "OpenSSHPublicKey", compared case-insensitively, to "OpenSSH". ExportCertToFile
// passes the mapped name to the exporter.
if (StringUtil.EqualsIgnoreCase(outputFormat, "OpenSSHPublicKey")) return "OpenSSH"; else return outputFormat;
}
/// <summary>
/// A key with no value is a query that returns the current setting as text. A key with a value is
/// an assignment that falls through to the final return of "". Unknown keys go to the base class.
/// Branches whose condition includes IsKeyOnly are query-only; an assignment to such a key skips
/// the branch and keeps testing later branches.
/// </summary>
protected internal override async Task<string> HandleOptionAsync(ConfigEntry2 entry) {
if (entry.MatchesKey("CertValidityTime")) {
if (entry.IsKeyOnly()) {
int days = GetValidityTime();
return days.ToString() ?? "";
} else {
SetValidityTime(entry.AsInt());
}
} else if (entry.MatchesKey("CertValidityOffset")) {
if (entry.IsKeyOnly()) {
return validityOffset.ToString() ?? "";
} else {
validityOffset = entry.AsInt();
}
} else if (entry.MatchesKey("CertKeyLength")) {
if (entry.IsKeyOnly()) {
int length = GetKeyLength();
return length.ToString() ?? "";
} else {
SetKeyLength(entry.AsInt());
}
} else if (entry.MatchesKey("CSP")) {
if (entry.IsKeyOnly()) {
return GetCsp();
} else {
SetCsp(entry.RawValue());
}
} else if (entry.MatchesKey("CertKeyType")) {
if (entry.IsKeyOnly()) {
int type = GetKeyType();
return type.ToString() ?? "";
} else {
SetKeyType(entry.AsInt());
}
} else if (entry.MatchesKey("CertFriendlyName")) {
// A value given for this key is ignored and the method returns "". With no current certificate, a
// query also returns "".
if (entry.IsKeyOnly() && currentCert != null) {
return currentCert.GetFriendlyName();
}
} else if (entry.MatchesKey("CertificateOutputFormat")) {
if (entry.IsKeyOnly()) {
return outputFormat;
} else {
outputFormat = entry.Value();
}
} else if (entry.MatchesKey("ExportFormat")) {
if (entry.IsKeyOnly()) {
return exportFormat;
} else {
// Choosing an export format always turns exporting the private key back on.
exportFormat = entry.Value();
exportPrivateKey = true;
}
} else if (entry.MatchesKey("CertComment")) {
if (entry.IsKeyOnly()) {
return certComment;
} else {
certComment = entry.RawValue();
}
} else if (entry.MatchesKey("ImportCertAction")) {
if (entry.IsKeyOnly()) {
return importCertAction.ToString() ?? "";
} else {
importCertAction = entry.AsInt();
}
} else if (entry.MatchesKey("CertSignatureAlgorithm")) {
if (entry.IsKeyOnly()) {
return GetSignatureAlgorithm();
} else {
SetSignatureAlgorithm(entry.RawValue());
}
} else if (entry.MatchesKey("CertPublicKeyAlgorithm")) {
if (entry.IsKeyOnly()) {
return GetPublicKeyAlgorithm();
} else {
SetPublicKeyAlgorithm(entry.RawValue());
}
} else if (entry.MatchesKey("ReplaceKey")) {
if (entry.IsKeyOnly()) {
return replaceKey.ToString() ?? "";
} else {
replaceKey = entry.AsBool();
}
} else if (entry.MatchesKey("KeyFormat")) {
if (entry.IsKeyOnly()) {
// Reads and writes a static member, so the setting is shared by every instance in the process.
return CertificateBuilder.SequenceNumber.ToString() ?? "";
} else {
CertificateBuilder.SequenceNumber = entry.AsInt();
}
} else if (entry.MatchesKey("RequestSubjectAltNames")) {
if (entry.IsKeyOnly()) {
return requestSubjectAltNames;
} else {
requestSubjectAltNames = entry.Value();
}
} else if (entry.MatchesKey("RequestUsageFlags")) {
if (entry.IsKeyOnly()) {
return requestUsageFlags.ToString() ?? "";
} else {
requestUsageFlags = entry.AsInt();
}
} else if (entry.MatchesKey("RequestExtendedKeyUsage")) {
if (entry.IsKeyOnly()) {
return requestExtendedKeyUsage;
} else {
requestExtendedKeyUsage = entry.Value();
}
} else if (entry.MatchesKey("CertUsageFlags")) {
if (entry.IsKeyOnly()) {
// With a current certificate, the key usage extension is read from that certificate. Otherwise it
// is read from the staged customExtensions, so a query reflects whichever target a set would
// change.
byte[] usage = (currentCert != null) ? currentCert.GetExtension("2.5.29.15") : GetCustomExtension("2.5.29.15");
int flags = CertificateBuilder.DecodeKeyUsage(usage);
return flags.ToString() ?? "";
} else {
if (currentCert != null) {
// Editing is enabled only for the duration of this change. The finally block restores the
// certificate's previous edit state, even when SetUsageFlags throws.
bool allowEdit = currentCert.GetAllowEdit();
try {
currentCert.SetAllowEdit(true);
currentCert.SetUsageFlags(entry.AsInt());
} finally {
currentCert.SetAllowEdit(allowEdit);
}
} else {
byte[] value = null;
// A flag value of 0 leaves value null, which makes SetCustomExtension drop a staged key usage
// entry.
if (entry.AsInt() != 0) {
DerEncoder encoder = new DerEncoder();
// The flags become two bytes, which the DER encoder wraps as a bit string.
encoder.Bits = StringUtil.IntToBytes(entry.AsInt(), 2);
value = encoder.Encode();
encoder = null;
}
SetCustomExtension("2.5.29.15", value);
value = null;
}
}
} else if (entry.MatchesKey("CertUsage")) {
if (entry.IsKeyOnly()) {
byte[] usage = (currentCert != null) ? currentCert.GetExtension("2.5.29.15") : GetCustomExtension("2.5.29.15");
return CertificateBuilder.KeyUsageToString(CertificateBuilder.DecodeKeyUsage(usage));
} else {
if (currentCert != null) {
bool allowEdit = currentCert.GetAllowEdit();
try {
currentCert.SetAllowEdit(true);
currentCert.SetUsage(entry.RawValue());
} finally {
currentCert.SetAllowEdit(allowEdit);
}
} else {
byte[] value = null;
// The usage text is parsed twice: once to test for 0 and once to encode. A string that parses to 0
// clears the staged extension, just as the numeric form does.
if (CertificateHelper.ParseKeyUsage(entry.RawValue()) != 0) {
DerEncoder encoder = new DerEncoder();
encoder.Bits = StringUtil.IntToBytes(CertificateHelper.ParseKeyUsage(entry.RawValue()), 2);
value = encoder.Encode();
encoder = null;
}
SetCustomExtension("2.5.29.15", value);
value = null;
}
}
} else if (entry.MatchesKey("SubjectAltNames") || entry.MatchesKey("CertSubjectAltNames")) {
if (entry.IsKeyOnly()) {
byte[] altNames = (currentCert != null) ? currentCert.GetExtension("2.5.29.17") : GetCustomExtension("2.5.29.17");
// Returns "" when no SAN extension is present on the certificate or in the staged list.
return altNames == null ? "" : CertificateBuilder.DecodeSubjectAltNames(altNames);
} else {
if (currentCert != null) {
bool allowEdit = currentCert.GetAllowEdit();
try {
currentCert.SetAllowEdit(true);
currentCert.SetSubjectAltNames(entry.RawValue());
} finally {
currentCert.SetAllowEdit(allowEdit);
}
} else {
// An empty value stages null, which removes a previously staged SAN extension.
byte[] value = StringUtil.IsNullOrEmpty(entry.RawValue()) ? null : CertificateBuilder.ParseSubjectAltNames(entry.RawValue()).Encode();
SetCustomExtension("2.5.29.17", value);
value = null;
}
}
} else if (entry.MatchesKey("CertExtendedKeyUsage")) {
if (entry.IsKeyOnly()) {
byte[] usage = (currentCert != null) ? currentCert.GetExtension("2.5.29.37") : GetCustomExtension("2.5.29.37");
return CertificateBuilder.DecodeExtendedKeyUsage(usage);
} else {
if (currentCert != null) {
bool allowEdit = currentCert.GetAllowEdit();
try {
currentCert.SetAllowEdit(true);
currentCert.SetExtendedKeyUsage(entry.RawValue());
} finally {
currentCert.SetAllowEdit(allowEdit);
}
} else {
byte[] value = StringUtil.IsNullOrEmpty(entry.RawValue()) ? null : CertificateBuilder.EncodeExtendedKeyUsage(entry.RawValue());
SetCustomExtension("2.5.29.37", value);
value = null;
}
}
} else if (entry.MatchesKey("BasicConstraints")) {
if (entry.IsKeyOnly()) {
byte[] constraints = (currentCert != null) ? currentCert.GetExtension("2.5.29.19") : GetCustomExtension("2.5.29.19");
// The extension is exposed as raw hex bytes, and hex is expected when setting it. No structured
// parsing of the content takes place.
return constraints != null ? StringUtil.ToHex(constraints) ?? "" : "";
} else {
if (currentCert != null) {
bool allowEdit = currentCert.GetAllowEdit();
try {
currentCert.SetAllowEdit(true);
currentCert.SetExtension("2.5.29.19", StringUtil.FromHex(entry.Value()));
} finally {
currentCert.SetAllowEdit(allowEdit);
}
} else {
byte[] value = StringUtil.FromHex(entry.Value());
SetCustomExtension("2.5.29.19", value);
value = null;
}
}
} else if (entry.MatchesKey("CertIsGenerated") && entry.IsKeyOnly()) {
// Reports False when there is no current certificate.
return ((currentCert != null && currentCert.IsGenerated()).ToString() ?? "");
} else if (entry.MatchesKey("ExportedCert")) {
// Binary data is converted by StringUtil.EncodeBytes before being turned into text, and text data
// is returned as is. This branch matches with or without a value, so a value is ignored.
return StringUtil.GetText(StringUtil.IsBinary(exportedData) ? StringUtil.EncodeBytes(8, exportedData) : exportedData);
} else if (entry.MatchesKey("SavedCert") && entry.IsKeyOnly()) {
return StringUtil.GetText(StringUtil.IsBinary(exportedData) ? StringUtil.EncodeBytes(8, exportedData) : exportedData);
} else if (entry.MatchesKey("JWKAlgorithm")) {
if (entry.IsKeyOnly()) {
// The JWK options read and write attributes on the current certificate. The attribute names carry
// a six-character prefix, which ExportCertWithPassword strips when it logs them.
return currentCert == null ? "" : (string)ThreadUtil.GetValue(currentCert.GetAttributes(), "JWK_2_alg");
} else {
// Setting any JWK attribute requires a current certificate, because the attributes live on it.
if (currentCert == null) throw new MailException(202, "Cert must be set before attempting to set this configuration setting.");
ThreadUtil.SetValue(currentCert.GetAttributes(), "JWK_2_alg", entry.Value());
}
} else if (entry.MatchesKey("JWKKeyId")) {
if (entry.IsKeyOnly()) {
return currentCert == null ? "" : (string)ThreadUtil.GetValue(currentCert.GetAttributes(), "JWK_2_kid");
} else {
if (currentCert == null) throw new MailException(202, "Cert must be set before attempting to set this configuration setting.");
ThreadUtil.SetValue(currentCert.GetAttributes(), "JWK_2_kid", entry.Value());
}
} else if (entry.MatchesKey("JWKKeyOps")) {
if (entry.IsKeyOnly()) {
return currentCert == null ? "" : (string)ThreadUtil.GetValue(currentCert.GetAttributes(), "JWK_1_key_ops");
} else {
if (currentCert == null) throw new MailException(202, "Cert must be set before attempting to set this configuration setting.");
ThreadUtil.SetValue(currentCert.GetAttributes(), "JWK_1_key_ops", entry.Value());
}
} else if (entry.MatchesKey("JWKUse")) {
if (entry.IsKeyOnly()) {
return currentCert == null ? "" : (string)ThreadUtil.GetValue(currentCert.GetAttributes(), "JWK_2_use");
} else {
if (currentCert == null) throw new MailException(202, "Cert must be set before attempting to set this configuration setting.");
ThreadUtil.SetValue(currentCert.GetAttributes(), "JWK_2_use", entry.Value());
}
} else if (entry.MatchesKey("JWKExportX5C")) {
if (entry.IsKeyOnly()) {
return jwkExportX5c.ToString() ?? "";
} else {
jwkExportX5c = entry.AsBool();
}
} else if (entry.MatchesKey("CACertFilePaths")) {
if (entry.IsKeyOnly()) {
return caCertFilePaths;
} else {
caCertFilePaths = entry.Value();
}
} else if (entry.MatchesKey("ImportCertFormat") && entry.IsKeyOnly()) {
return "";
} else if (entry.MatchesKey("CSRKey")) {
if (entry.IsKeyOnly()) {
AsymmetricKeyPair csrKey = keyStore.FindKey("CSRKey");
return csrKey == null ? "" : CertificateBuilder.GetKeyDescription(csrKey);
} else {
AsymmetricKeyPair key = new AsymmetricKeyPair();
try {
// Any load failure is rewrapped as error 202 with the original error's description.
CertificateBuilder.LoadKey(key, entry.Value());
} catch (Exception ex) {
throw new MailException(202, "Invalid key: " + MailException.DescribeError(ex));
}
// Keys without a private part are rejected, because CreateCsr signs with this key.
if (!key.HasPrivateKey()) throw new MailException(202, "Invalid key. Private key is required.");
// Replaces any earlier CSRKey, so only one CSR key is held at a time.
keyStore.RemoveKey("CSRKey");
key.SetName("CSRKey");
keyStore.AddKey(key);
key = null;
}
} else if (entry.MatchesKey("CreatedKey") && entry.IsKeyOnly()) {
// Returns "" unless the key store reports an EC key. Otherwise it returns the private PEM, a CRLF,
// then the public PEM of that key.
if (!keyStore.HasEcKey()) {
return "";
}
return CertificateBuilder.ExportPrivateKeyPem(keyStore.GetKey(), "") + "\r\n" + CertificateBuilder.ExportPublicKeyPem(keyStore.GetKey());
} else if (entry.MatchesKey("LogLevel")) {
if (entry.IsKeyOnly()) {
return logLevel.ToString() ?? "";
} else {
logLevel = entry.AsInt();
}
} else if (entry.MatchesKey("EncodeExportedCert")) {
if (entry.IsKeyOnly()) {
return encodeExportedCert.ToString() ?? "";
} else {
encodeExportedCert = entry.AsBool();
}
} else if (entry.MatchesKey("ImportCertStoreType")) {
if (entry.IsKeyOnly()) {
return importCertStoreType.ToString() ?? "";
} else {
importCertStoreType = entry.AsInt();
}
} else if (entry.MatchesKey("CertCustomExtensionCount")) {
if (entry.IsKeyOnly()) {
int count = customExtensions.GetCount();
return count.ToString() ?? "";
} else {
// Setting a count discards all staged extensions, including those staged by the usage, SAN and EKU
// options, then adds that many blank entries. The Critical, OID and Value options fill those
// entries by index.
customExtensions.Clear();
for (int i = 0; i < entry.AsInt(); i++) {
customExtensions.Add(new CustomExtension());
}
}
} else if (entry.MatchesKey("CertCustomExtensionCritical")) {
// Only the upper bound of the index is checked before the entry is fetched.
if (entry.ParsedIndex() >= customExtensions.GetCount()) throw new MailException(202, "Index out of Extensions boundary");
CustomExtension extension = (CustomExtension)customExtensions.Get(entry.ParsedIndex());
if (entry.IsKeyOnly()) {
return extension.IsCritical().ToString() ?? "";
} else {
extension.SetCritical(entry.AsBool());
extension = null;
}
} else if (entry.MatchesKey("CertCustomExtensionOID")) {
if (entry.ParsedIndex() >= customExtensions.GetCount()) throw new MailException(202, "Index out of Extensions boundary");
CustomExtension extension = (CustomExtension)customExtensions.Get(entry.ParsedIndex());
if (entry.IsKeyOnly()) {
return extension.GetOid();
} else {
extension.SetOid(entry.Value());
extension = null;
}
} else if (entry.MatchesKey("CertCustomExtensionValue")) {
if (entry.ParsedIndex() >= customExtensions.GetCount()) throw new MailException(202, "Index out of Extensions boundary");
CustomExtension extension = (CustomExtension)customExtensions.Get(entry.ParsedIndex());
if (entry.IsKeyOnly()) {
return StringUtil.ToHex(extension.GetValue());
} else {
// The value is given in hex and stored as raw bytes.
extension.SetValue(StringUtil.FromHex(entry.Value()));
extension = null;
}
} else if (entry.MatchesKey("X509Algorithm") && entry.IsKeyOnly()) {
// Without a current certificate this branch returns "".
if (currentCert != null) {
return currentCert.GetAlgorithm();
}
} else if (entry.MatchesKey("X509SignatureAlgorithm") && entry.IsKeyOnly()) {
if (currentCert != null) {
return currentCert.GetSignatureAlgorithm();
}
} else if (entry.MatchesKey("SearchMachineStore")) {
if (entry.IsKeyOnly()) {
return searchMachineStore.ToString() ?? "";
} else {
searchMachineStore = entry.AsBool();
}
} else if (Defaults.IsWindows() && entry.MatchesKey("PKCS11DllPath")) {
// The PKCS#11 store is created lazily here. The other PKCS11 options return "" until this option
// has been used once.
if (pkcs11Store == null) pkcs11Store = new Pkcs11Store(null, owner);
if (entry.IsKeyOnly()) {
return pkcs11Store.GetLibraryPath();
} else {
pkcs11Store.SetLibraryPath(entry.Value());
}
} else if (Defaults.IsWindows() && entry.MatchesKey("PKCS11CheckSlotEvent")) {
if (pkcs11Store == null) return "";
int slotEvent = pkcs11Store.CheckSlotEvent();
return slotEvent.ToString() ?? "";
} else if (Defaults.IsWindows() && entry.MatchesKey("PKCS11ListSlots")) {
if (pkcs11Store == null) return "";
pkcs11Store.RefreshSlots();
string result = "";
List<DeviceInfo> slots = pkcs11Store.GetSlots();
for (int i = 0; i < slots.Count; i++) {
DeviceInfo slot = slots[i];
// Each slot becomes one CRLF-terminated line of seven fields separated by semicolons, starting
// with the slot id.
result += slot.Id.ToString() + ";" + slot.Category + ";" + slot.Vendor + ";" + slot.IsEnabled.ToString() + ";" + slot.ModelName + ";" + slot.Model + ";" + slot.SerialNumber + "\r\n";
}
return result;
} else if (Defaults.IsWindows() && entry.MatchesKey("PKCS11ParseStore")) {
string value = entry.Value();
string[] parts = StringUtil.Split(value, ";");
// The value is split on semicolons. The first field is hex-decoded into the handle data and the
// second is passed as the password. The result is "dllPath;slotId", read back from the handle's
// attributes.
CertificateHandle2 cert = new CertificateHandle2(20, StringUtil.FromHex(parts[0]), parts[1], "*");
string dllPath = (string)ThreadUtil.GetValue(cert.GetAttributes(), "PKCS11_DLL_PATH");
int slotId = (int)ThreadUtil.GetValue(cert.GetAttributes(), "PKCS11_SLOT_ID");
return dllPath + ";" + slotId.ToString();
} else if (entry.MatchesKey("HasOCSP") && entry.IsKeyOnly()) {
// Reports True when no certificate is set. Otherwise it reports True only when the Authority
// Information Access extension exists and is non-empty.
bool hasOcsp = (currentCert == null);
if (currentCert != null) {
byte[] authorityInfo = currentCert.GetExtension("1.3.6.1.5.5.7.1.1");
hasOcsp = authorityInfo != null && authorityInfo.Length != 0;
authorityInfo = null;
}
return hasOcsp.ToString() ?? "";
} else if (entry.MatchesKey("HasCRL") && entry.IsKeyOnly()) {
// As with HasOCSP: True without a certificate, otherwise True only when a non-empty CRL
// Distribution Points extension exists.
bool hasCrl = (currentCert == null);
if (currentCert != null) {
byte[] distributionPoints = currentCert.GetExtension("2.5.29.31");
hasCrl = distributionPoints != null && distributionPoints.Length != 0;
distributionPoints = null;
}
return hasCrl.ToString() ?? "";
} else if (entry.MatchesKey("CheckOCSP")) {
ObjectList chain = new ObjectList();
// Failures while reading the chain are swallowed, so the OCSP check still runs with an empty or
// partial chain.
try {
CertificateHandle2[] certs = currentCert.GetChain();
for (int i = 0; certs != null && i < certs.Length; i++) chain.Add(certs[i]);
certs = null;
} catch (Exception) {
}
// The current certificate is passed in both certificate positions, together with the collected
// chain.
CertificateBuilder.CheckOcsp(currentCert, currentCert, chain, "", true);
chain = null;
} else if (entry.MatchesKey("CheckCRL")) {
ObjectList chain = new ObjectList();
// As with CheckOCSP, chain retrieval errors are ignored, so the CRL check runs with whatever chain
// was gathered.
try {
CertificateHandle2[] certs = currentCert.GetChain();
for (int i = 0; certs != null && i < certs.Length; i++) chain.Add(certs[i]);
certs = null;
} catch (Exception) {
}
CertificateBuilder.CheckRevocationList(currentCert, 0, currentCert, chain, "", true);
chain = null;
} else {
return await base.HandleOptionAsync(entry);
}
return "";
}
internal async Task SetCurrentCertFromString(string value) {
// Goes through SetCurrentCert, so certExtensions is refreshed from the parsed certificate.
SetCurrentCert(new CertificateHandle2(value));
}
internal async Task ExportCertToFile(string fileName) {
if (currentCert == null) {
string message = "A certificate must be specified prior to this operation.";
throw new MailException(272, message);
}
// Uses CertificateOutputFormat, after alias mapping, rather than ExportFormat. No private key and
// no password are involved.
string format = GetOutputFormat();
Hashtable options = new Hashtable();
// For JWK output, the certificate's JWK attributes travel to the exporter through the options
// table.
if (StringUtil.EqualsIgnoreCase("JWK", format)) ThreadUtil.SetValue(options, "CertAttrs", currentCert.GetAttributes());
if (certComment.Length > 0) ThreadUtil.SetValue(options, "Comment", certComment);
try {
if (StringUtil.EqualsIgnoreCase("P7B", format)) {
exportedData = currentCert.GetPkcs7();
} else {
exportedData = CertificateBuilder.Export(currentCert.GetKeyStore(), format, false, "", options);
}
} catch (MailException ex) {
// Error code 292 from the exporter means the format is unsupported. It is rethrown as 202 with the
// user-visible format name.
if (ex.GetCode() == 292) {
string message = string.Format("CertificateOutputFormat \"{0}\" not supported.", outputFormat);
throw new MailException(202, message);
}
throw ex;
}
// With no file name the data stays only in exportedData.
if (StringUtil.IsNullOrEmpty(fileName)) return;
FileSink file = null;
try {
file = new FileSink(fileName);
await file.WriteAsync(exportedData, 0, exportedData.Length);
} catch (MailException) {
// Whether the FileSink was constructed tells apart a failure to open the file from a failure
// during the write.
if (file == null) {
throw new MailException(303, "Cannot open certificate file.");
} else {
throw new MailException(305, "Cannot read from certificate file.");
}
} finally {
if (file != null) {
file.Close();
}
}
}
/// <summary>
/// Creates a self-signed certificate with the current settings, stores it as storeLocation
/// dictates, then makes it the current certificate. Locations 0/1 import a PFX into the system
/// store, 2 writes the PFX to the path in certData, 3 keeps the PFX in certData, 6 writes PEM to
/// the path, and 7 keeps PEM in certData. Other locations throw 702.
/// </summary>
internal async Task CreateCert(string subject, int serialNumber) {
bool savedUseInternalApi = useInternalApi;
string algorithm = publicKeyAlgorithm.ToUpper();
// These algorithms force the internal API for this call. The finally block restores the previous
// mode, even when creation fails.
if (algorithm.Equals("ED25519") || algorithm.Equals("ED448") || algorithm.StartsWith("ECDSA_", StringComparison.Ordinal)) {
useInternalApi = true;
}
try {
LogInfo("Creating certificate:" + "\n\tSubject: " + subject + "\n\tSerial Number: " + serialNumber + "\n\tValidity Offset: " + validityOffset + "\n\tValidity Time: " + validityTime + "\n\tIssuer: null" + "\n\tCSP: " + csp + "\n\tKey Length: " + keyLength + "\n\tSignature Algorithm: " + signatureAlgorithm + "\n\tPublic Key Algorithm: " + publicKeyAlgorithm);
if (storeLocation == 0 || storeLocation == 1 || storeLocation == 2 || storeLocation == 3 || storeLocation == 6 || storeLocation == 7) {
LogInfo("Creating PFX certificate and setting it to the Certificate property.");
// The existing current certificate contributes only its match data. Extensions come from the
// staged list when it has entries, and otherwise from the current certificate.
byte[] pfx = CertificateBuilder.CreateEncryptedKeyBlob(subject, serialNumber, storePassword, validityOffset, validityTime, null, (currentCert == null ? null : currentCert.GetCertMatch()), (customExtensions.GetCount() > 0 ? customExtensions : GetCertChain()), keyLength, signatureAlgorithm, publicKeyAlgorithm);
if (storeLocation == 1 || storeLocation == 0) {
LogInfo("Adding newly created certificate into Windows " + (storeLocation == 1 ? "machine" : "user") + " store.");
KeyStore store = new KeyStore();
store.ImportWithPassword(pfx, storePassword);
ImportIntoSystemStore(store, storePassword, subject);
store = null;
}
else if (storeLocation == 2) {
FileSink file = new FileSink(StringUtil.ToPath(certData));
file.Write(pfx);
file.Close();
file = null;
}
else if (storeLocation == 3) {
certData = StringUtil.Clone(pfx);
}
else {
CertificateHandle2 created = new CertificateHandle2(3, pfx, "", "*");
KeyStore createdStore = created.GetKeyStore();
// Builds PEM text as the X.509 certificate followed by the private key. The key is in PKCS#1 form
// for RSA or DSA keys and in PKCS#8 form otherwise.
byte[] certPart = CertificateBuilder.Export(createdStore, "X509", false, "", new Hashtable());
byte[] keyPart = CertificateBuilder.Export(createdStore, ((createdStore.GetKey().IsRsa() || createdStore.GetKey().IsDsa()) ? "PKCS1" : "PKCS8"), true, "", new Hashtable());
string pem = StringUtil.GetText(certPart) + StringUtil.GetText(keyPart);
if (storeLocation == 6) {
FileSink file = new FileSink(StringUtil.ToPath(certData));
file.Write(StringUtil.ToBytes(pem));
file.Close();
file = null;
} else {
certData = StringUtil.ToBytes(pem);
}
created = null;
createdStore = null;
certPart = null;
keyPart = null;
pem = null;
}
pfx = null;
} else {
throw new MailException(702, "Functionality not available");
}
LogInfo("Successfully created certificate, setting it to the Certificate property.");
LogStoreContent(certData, "Created certificate content");
// The option text records the mode used for creation, for example "UseInternalSecurityAPI=True"
// for an Ed25519 key. The new handle is then opened the same way.
string options = "UseInternalSecurityAPI=" + useInternalApi;
// For locations 0/1, certData still holds the store name, so the handle reopens the newly imported
// certificate by subject from that store.
SetCurrentCert(new CertificateHandle2(storeLocation, certData, storePassword, subject, options));
options = null;
} finally {
useInternalApi = savedUseInternalApi;
}
}
/// <summary>
/// Uses the current certificate as the issuer, so a certificate must be set first, because the log
/// line already reads its subject. Only locations 0 and 1 are supported, and the new certificate
/// then replaces the issuer as the current certificate.
/// </summary>
internal async Task IssueCert(string subject, int serialNumber) {
LogInfo("Issuing a certificate:" + "\n\tSubject: " + subject + "\n\tSerial Number: " + serialNumber + "\n\tValidity Offset: " + validityOffset + "\n\tValidity Time: " + validityTime + "\n\tIssuer Subject: " + currentCert.GetSubject() + "\n\tCSP: " + csp + "\n\tKey Length: " + keyLength + "\n\tSignature Algorithm: " + signatureAlgorithm);
if (storeLocation == 0 || storeLocation == 1) {
LogInfo("Issuing certificate and setting it to the Certificate property.");
byte[] pfx = CertificateBuilder.CreateEncryptedKeyBlob(subject, serialNumber, storePassword, validityOffset, validityTime, currentCert, currentCert.GetCertMatch(), (customExtensions.GetCount() > 0 ? customExtensions : GetCertChain()), keyLength, signatureAlgorithm, publicKeyAlgorithm);
LogInfo("Adding newly issued certificate into Windows " + (storeLocation == 1 ? "machine" : "user") + " store.");
KeyStore store = new KeyStore();
store.ImportWithPassword(pfx, storePassword);
ImportIntoSystemStore(store, storePassword, subject);
pfx = null;
store = null;
}
else {
throw new MailException(702, "Functionality not available");
}
LogInfo("Issued the certificate successfully, setting it to the Certificate property.");
SetCurrentCert(new CertificateHandle2(storeLocation, certData, storePassword, subject));
}
internal async Task ClearCert() {
if (currentCert == null) {
string message = "A certificate must be specified prior to this operation.";
throw new MailException(272, message);
}
currentCert.Release();
SetCurrentCert(null);
}
internal async Task ImportCert(string data, string certPassword, string subject) {
// The password is never logged. A non-empty password appears as asterisks.
LogInfo("Parsing the input certificate. (data: " + data + ", password: " + (StringUtil.IsNullOrEmpty(certPassword) ? "" : "********") + ", subject: " + subject + ")");
LogStoreContent(StringUtil.ParseData(data), "Input certificate");
KeyStore store = new KeyStore();
try {
store.ImportWithPassword(StringUtil.ParseData(data), certPassword);
// The finally block logs the friendly name even when parsing or subject selection fails.
store.SelectBySubject(subject);
} finally {
LogInfo(store.GetFriendlyName());
}
// Checks the format actually detected in the input against the configured expected type before
// anything is written to the system store.
if (importCertStoreType != 99) ValidateStoreType(importCertStoreType, store.GetFormatVersion());
ImportIntoSystemStore(store, certPassword, subject);
store = null;
}
private void ValidateStoreType(int expected, int actual) {
// Expected types 0 and 1 accept any format. Values not listed in the switch also pass. For 6, 8
// and 13, any of those three formats is accepted, and likewise for 7, 9 and 10. Every other listed
// type needs an exact match. For example, expected 8 with actual 6 passes, while expected 2 with
// actual 3 throws 271.
if (expected == 0 || expected == 1) return;
MailException error = new MailException(271, "Cannot open certificate store: invalid CertStoreType(expected: " + CertificateBuilder.GetFormatName(expected) + ", actual: " + CertificateBuilder.GetFormatName(actual) + ")");
switch (expected) {
case 2:
if (actual != 2) throw error;
break;
case 3:
if (actual != 3) throw error;
break;
case 6:
case 8:
case 13:
if (actual != 8 && actual != 6 && actual != 13) throw error;
break;
case 7:
case 9:
case 10:
if (actual != 9 && actual != 7 && actual != 10) throw error;
break;
case 11:
if (actual != 11) throw error;
break;
case 12:
if (actual != 12) throw error;
break;
case 14:
if (actual != 14) throw error;
break;
case 15:
if (actual != 15) throw error;
break;
case 16:
if (actual != 16) throw error;
break;
case 17:
if (actual != 17) throw error;
break;
case 18:
if (actual != 18) throw error;
break;
case 19:
if (actual != 19) throw error;
break;
}
}
private void ImportIntoSystemStore(KeyStore store, string certPassword, string subject) {
// Only the user (0) and machine (1) locations can receive imports. Any other location throws 282
// before a store is opened.
if (storeLocation != 1 && storeLocation != 0) {
string message = "Cannot import certificates into a " + CertificateBuilder.GetFormatName(storeLocation) + " store.";
throw new MailException(282, message);
}
LogInfo("Importing the certificate into Windows " + (storeLocation == 1 ? "machine" : "user") + " store.");
LogInfo("Import Certificate Action: " + importCertAction + " (" + GetImportActionName(importCertAction) + ")");
// The native path imports a PFX, a bare key or a bare certificate differently. The managed path
// passes the PKCS#12 data for a PFX, or the certificate data when a key entry or only a
// certificate is present.
if (UseNativeStore()) {
WindowsCertStore windowsStore = new WindowsCertStore();
windowsStore.Open(storeLocation, certData, storePassword);
try {
if (store.HasPkcs12()) {
windowsStore.ImportPfx(store.GetPkcs12Data(), subject, certPassword, importCertAction);
} else if (store.HasKeyEntry()) {
windowsStore.ImportKey(store.GetKeyBytes(), subject, importCertAction);
} else if (store.HasCertificateOnly()) {
windowsStore.ImportCert(store.GetCertificateData(), importCertAction);
} else {
throw new MailException(271, "Cannot import certificate of type (" + CertificateBuilder.GetFormatName(store.GetFormatVersion()) + ") to the Windows certificate store.");
}
} finally {
// The target store is closed even when the import throws.
windowsStore.Close();
}
} else {
SystemCertStore systemStore = new SystemCertStore();
systemStore.Open(storeLocation, certData, storePassword);
try {
if (store.HasPkcs12()) {
systemStore.Import(store.GetPkcs12Data(), certPassword, subject);
}
else if (store.HasKeyEntry() || store.HasCertificateOnly()) {
systemStore.Import(store.GetCertificateData(), certPassword, subject);
}
else {
throw new MailException(271, "Cannot import certificate of type (" + CertificateBuilder.GetFormatName(store.GetFormatVersion()) + ") to the Windows certificate store.");
}
} finally {
systemStore.Close();
}
}
}
internal async Task ExportCertWithPassword(string fileName, string exportPassword) {
if (currentCert == null) {
string message = "A certificate must be specified prior to this operation.";
throw new MailException(272, message);
}
string format = exportFormat;
bool withPrivateKey = exportPrivateKey;
KeyStore certStore = currentCert.GetKeyStore();
LogInfo("Exporting certificate: " + "\n\tExport Format: " + format + "\n\tExport Private Key: " + withPrivateKey + "\n\tPFXFile: " + fileName + "\n\tPassword: " + (StringUtil.IsNullOrEmpty(exportPassword) ? "" : "********") + "\n\tCurrent Certificate Type: " + CertificateBuilder.GetFormatName(certStore.GetFormatVersion()));
// A native PFX export through the certificate's own store is used only when the certificate holds
// PKCS#12 data, the private key is wanted and the format is PFX or PKCS12. Every other combination
// goes through CertificateBuilder.Export.
if (certStore.HasPkcs12() && withPrivateKey && (StringUtil.EqualsIgnoreCase("PFX", format) || StringUtil.EqualsIgnoreCase("PKCS12", format))) {
exportedData = ExportPfx(exportPassword);
} else {
Hashtable options = new Hashtable();
if (StringUtil.EqualsIgnoreCase("JWK", format)) {
if (jwkExportX5c) {
// Each chain certificate's DER bytes are base64-encoded and joined into a JSON array string, such
// as ["MIIB...", "MIIC..."]. The string is stored as an attribute so the JWK exporter can emit it.
CertificateHandle2[] chain = currentCert.GetChain();
if (chain != null && chain.Length > 0) {
string x5c = "[";
for (int i = 0; i < chain.Length; i++) {
if (i > 0) x5c += ", ";
string encoded = StringUtil.GetText(StringUtil.ToBase64(chain[i].GetEncoded(), false));
x5c += "\"" + encoded + "\"";
}
x5c += "]";
ThreadUtil.SetValue(currentCert.GetAttributes(), "JWK_6_x5c", x5c);
}
chain = null;
}
string attributes = "";
IEnumerator keys = ThreadUtil.GetKeyEnumerator(currentCert.GetAttributes());
while (keys.MoveNext()) {
// Drops the first six characters of the attribute key for logging, so "JWK_2_alg" logs as "alg"
// and "JWK_1_key_ops" as "key_ops".
string name = ((string)keys.Current).Substring(6);
attributes = attributes + "\n\t" + name + ": " + ThreadUtil.GetValue(currentCert.GetAttributes(), keys.Current);
}
if (attributes.Length > 0) LogInfo(attributes);
ThreadUtil.SetValue(options, "CertAttrs", currentCert.GetAttributes());
attributes = null;
keys = null;
}
if (certComment.Length > 0) {
LogInfo("\n\tComment: " + certComment);
ThreadUtil.SetValue(options, "Comment", certComment);
}
if (StringUtil.EqualsIgnoreCase("PFX", format) || StringUtil.EqualsIgnoreCase("PKCS12", format)) {
// For PFX or PKCS12 output through the exporter, the certificate subject is passed as an option.
ThreadUtil.SetValue(options, "FakeCertSubject", currentCert.GetSubject());
}
exportedData = CertificateBuilder.Export(certStore, format, withPrivateKey, exportPassword, options);
options = null;
}
LogInfo("Successfully exported certificate.");
LogStoreContent(exportedData, "Exported certificate content");
// Applied after logging, so the log shows the unencoded data. P7B becomes PEM with a PKCS7 label,
// PFX/PKCS12 becomes base64, and other formats are unchanged.
if (encodeExportedCert) {
if (StringUtil.EqualsIgnoreCase(format, "P7B") || StringUtil.EqualsIgnoreCase(format, "PKCS12") || StringUtil.EqualsIgnoreCase(format, "PFX")) LogInfo("Encoding the exported certificate data in Base64 format.");
if (StringUtil.EqualsIgnoreCase(format, "P7B")) {
exportedData = StringUtil.PemEncode(exportedData, "PKCS7");
} else if (StringUtil.EqualsIgnoreCase(format, "PFX") || StringUtil.EqualsIgnoreCase(format, "PKCS12")) {
exportedData = StringUtil.Base64Encode(exportedData);
}
}
try {
if (StringUtil.IsNullOrEmpty(fileName)) {
return;
}
LogInfo("Writing exported certificate data to file: " + fileName + ".");
FileStream stream = null;
try {
// FileMode.Create truncates an existing file, and FileShare.None blocks other access while the
// file is being written.
stream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None);
await stream.WriteAsync(exportedData, 0, exportedData.Length);
} finally {
if (stream != null) stream.Dispose();
}
} catch (Exception ex) {
string message = "Cannot export certificate: " + MailException.DescribeError(ex);
throw new MailException(288, message);
}
}
internal async Task GenerateKey(string keyName) {
// On Windows, an existing native key with that name blocks generation unless ReplaceKey is set.
if (Defaults.IsWindows() && NativeInterop.CngKeyExists(keyName) && !replaceKey) throw new MailException(221, "Could not generate key: A key with that name already exists.");
keyStore.Reset();
try {
string algorithm = StringUtil.IsNullOrEmpty(publicKeyAlgorithm) ? "RSA" : publicKeyAlgorithm;
// A CSP name containing "DSS" forces DSA regardless of the public key algorithm. An empty
// algorithm falls back to RSA.
AsymmetricKeyPair key = CertificateBuilder.GenerateKeyPair((csp.Contains("DSS")) ? "DSA" : algorithm, keyLength);
if (Defaults.IsWindows() && !key.IsPublicOnly()) {
string pem = CertificateBuilder.ExportPrivateKeyPem(key, "");
// Adds 128 when ReplaceKey is set and 32 for the machine location (1). With both, the flags are
// 160, and with neither they are 0.
uint flags = (uint)((replaceKey ? 128 : 0) | (storeLocation == 1 ? 32 : 0));
// The key is serialized to PEM and then decoded back to the DER "PRIVATE KEY" block, which the
// native import takes.
NativeInterop.ImportCngKey(keyName, CertificateBuilder.DecodePem(pem, "PRIVATE KEY"), flags, keyType);
pem = null;
}
key.SetName(keyName);
keyStore.AddKey(key);
algorithm = null;
key = null;
} catch (Exception ex) {
throw new MailException(202, "Key creation failed: " + MailException.DescribeError(ex));
}
}
internal async Task DeleteKey(string keyName) {
if (!Defaults.IsWindows()) throw new MailException(702, String.Concat("Functionality not available on ", RuntimeInfo.GetFrameworkName(), "."));
string provider = csp;
// Takes the provider name by reference, so it may rewrite provider while deriving the provider
// type from the CSP setting.
uint providerType = CryptoContext.ParseProviderType(ref provider);
if (this.UseNativeStore()) {
IntPtr handle = IntPtr.Zero;
try {
// When the legacy provider call fails, the named key is removed through the native key API
// instead. Only when that also throws does the method report error 221.
if (!NativeInterop.AcquireContext(ref handle, keyName, provider, providerType, 16u)) {
try {
NativeInterop.DeleteCngKey(keyName, (uint)(storeLocation == 1 ? 32 : 0));
return;
} catch (Exception) {
}
throw new MailException(221, "Could not delete keyset.");
}
} finally {
if (handle != IntPtr.Zero) {
NativeInterop.ReleaseContext(handle, 0u);
}
}
} else {
// Setting PersistKeyInCsp to false and calling Clear removes the named key container from the
// provider.
System.Security.Cryptography.RSACryptoServiceProvider rsa = new System.Security.Cryptography.RSACryptoServiceProvider(new System.Security.Cryptography.CspParameters((int)providerType, provider, keyName));
rsa.PersistKeyInCsp = false;
rsa.Clear();
rsa = null;
}
}
internal async Task<string> CreateCsr(string subject, string keyName) {
try {
ObjectList attributes = new ObjectList();
SignatureWriter extensions = null;
// Each extension of the current certificate is copied into the request. The extensions collector
// is created lazily, so a request with no extensions gets no extension attribute.
for (int i = 0; i < certExtensions.GetCount(); i++) {
CustomExtension extension = (CustomExtension)certExtensions[i];
SignatureWriter item = new SignatureWriter();
item.Reset();
item.SetOid(extension.GetOid());
item.SetValue(extension.GetValue());
if (extensions == null) {
extensions = new SignatureWriter();
extensions.Reset();
}
extensions.AddChild(item);
}
if (!StringUtil.IsNullOrEmpty(requestSubjectAltNames)) {
AltNameList altNames = CertificateBuilder.ParseSubjectAltNames(requestSubjectAltNames);
SignatureWriter item = new SignatureWriter();
item.Reset();
item.SetOid("2.5.29.17");
item.SetValue(altNames.Encode());
if (extensions == null) {
extensions = new SignatureWriter();
extensions.Reset();
}
extensions.AddChild(item);
}
// Usage flags of 0 or less add no key usage extension.
if (requestUsageFlags > 0) {
DerEncoder encoder = new DerEncoder();
encoder.Bits = StringUtil.IntToBytes(requestUsageFlags, 2);
SignatureWriter item = new SignatureWriter();
item.Reset();
item.SetOid("2.5.29.15");
item.SetValue(encoder.Encode());
if (extensions == null) {
extensions = new SignatureWriter();
extensions.Reset();
}
extensions.AddChild(item);
}
if (!StringUtil.IsNullOrEmpty(requestExtendedKeyUsage)) {
SignatureWriter item = new SignatureWriter();
item.Reset();
item.SetOid("2.5.29.37");
item.SetValue(CertificateBuilder.EncodeExtendedKeyUsage(requestExtendedKeyUsage));
if (extensions == null) {
extensions = new SignatureWriter();
extensions.Reset();
}
extensions.AddChild(item);
}
if (extensions != null) {
Attribute2 attribute = new Attribute2();
ExtensionSequence sequence = new ExtensionSequence();
sequence.SetItems(extensions.GetChildren());
// Uses the PKCS#9 extensionRequest attribute type to carry the collected extensions in the
// request.
attribute.Type.Oid = "1.2.840.113549.1.9.14";
attribute.Values.Add(sequence);
attributes.Add(attribute);
}
AsymmetricKeyPair key = keyStore.FindKey("CSRKey");
if (key != null) LogInfo("Using private key specified by the CSRKey setting.");
// Key order is the CSRKey setting first, then an existing native key named keyName on Windows, and
// otherwise a new key pair generated for this request alone.
if (key == null) {
if (Defaults.IsWindows() && NativeInterop.CngKeyExists(keyName)) {
key = new AsymmetricKeyPair();
byte[] blob = NativeInterop.ExportCngKey(keyName);
CertificateBuilder.ImportKeyBlob(key, blob, false, false, "");
blob = null;
} else {
string algorithm = StringUtil.IsNullOrEmpty(publicKeyAlgorithm) ? "RSA" : publicKeyAlgorithm;
key = CertificateBuilder.GenerateKeyPair(csp.Contains("DSS") ? "DSA" : algorithm, keyLength);
}
}
CsrResult request = CertificateBuilder.BuildSignedResponse(key, subject, signatureAlgorithm, attributes);
// Returns the signed request as PEM text labelled "CERTIFICATE REQUEST".
return StringUtil.GetText(StringUtil.PemEncode(request.GetEncoded(), "CERTIFICATE REQUEST"));
} catch (Exception ex) {
// Any failure is rethrown as error 285, keeping the original exception as the cause.
throw new MailException(ex, 285, ex.Message);
}
}
internal async Task<string> SignCsr(byte[] request, int serialNumber) {
string signed = "";
// The current certificate acts as the issuer, and its store signs first. When that store throws or
// returns an empty result, the request is signed by CertificateBuilder.
ISessionClient store = currentCert.GetStore();
try {
signed = store.SignRequest(request, serialNumber, validityOffset, validityTime, signatureAlgorithm);
if (StringUtil.IsNullOrEmpty(signed) == false) return signed;
} catch (Exception ex) {
LogInfo("CSR signing via Windows API failed: " + MailException.DescribeError(ex));
}
try {
signed = CertificateBuilder.SignCertificateRequest(request, serialNumber, validityOffset, validityTime, currentCert, signatureAlgorithm);
} catch (Exception ex) {
throw new MailException(202, "CSR signing failed: " + MailException.DescribeError(ex));
}
return signed;
}
internal async Task<string> ParseInput(string data) {
string[] result = new string[1];
// Assigns the field directly instead of calling SetCurrentCert, so certExtensions keeps its
// previous contents. The parser's text result comes back through the one-element array.
this.currentCert = CertificateBuilder.ParseCertificate(data, result);
return result[0];
}
internal async Task ImportSignedCsr(byte[] data, string keyName) {
if (!Defaults.IsWindows()) throw new MailException(702, String.Concat("Functionality not available on ", RuntimeInfo.GetFrameworkName(), "."));
ISessionClient store = OpenStore();
// Data that begins with a PEM PKCS7 header is first unpacked into plain certificate data through a
// blob store opened with type 12.
if (ByteBuffer2.StartsWith(data, StringUtil.ToBytes("-----BEGIN PKCS7-----"))) {
LogInfo("Decoding signed CSR from PKCS#7 format.");
BlobCertStore pkcs7Store = new BlobCertStore();
pkcs7Store.Open(12, data, "");
data = pkcs7Store.GetCertificateData();
pkcs7Store = null;
}
try {
LogInfo("Importing signed CSR into current certificate store.");
store.ImportSignedRequest(data, keyName, csp, keyType);
} finally {
// The current store is closed even if the import fails.
store.Close();
}
LogInfo("Successfully imported signed CSR into current certificate store.");
}
/// <summary>
/// Lists every legacy key container of the configured CSP, then appends all native keys through
/// CloseEnumeration. Each key becomes one tab-separated line and one event.
/// </summary>
internal async Task<string> EnumerateKeys() {
if (!UseNativeStore()) throw new MailException(702, String.Concat("Functionality not available on ", RuntimeInfo.GetFrameworkName(), "."));
uint contextFlags = 0xF0000000;
uint enumFlags = 1;
byte[] buffer = new byte[1000];
// The length is reset before every call, because the native call overwrites it with the size it
// actually returned.
int length = buffer.Length - 1;
output = new StringWriter();
CryptoContext context = new CryptoContext();
context.AcquireContextWithFlags(csp, null, contextFlags);
string containerName = "";
// The first call passes 1 in the enumeration flags, and every later call passes 0 to continue the
// same enumeration.
while (NativeInterop.GetProvParam(context.GetProviderHandle(), 2u, buffer, ref length, enumFlags)) {
// Stops the enumeration with any error raised by an event handler during the previous entry.
ThrowPendingError();
enumFlags = 0;
containerName = ReadNullTerminated(buffer);
CryptoContext keyContext = new CryptoContext();
try {
keyContext.AcquireContextWithFlags(csp, containerName, 0u);
AddKeyInfo(keyContext, 1, containerName);
AddKeyInfo(keyContext, 2, containerName);
} catch {
AddKeyListEntry(containerName, 0, "", 0);
}
length = buffer.Length - 1;
}
CloseEnumeration();
return output.ToString();
}
private string ReadNullTerminated(byte[] buffer) {
// Returns the text before the first zero byte in the buffer.
int end = ByteBuffer2.IndexOf(buffer, new byte[1]);
return StringUtil.GetTextRange(buffer, 0, end);
}
/// <summary>
/// Walks all keys of the native key provider and adds each one as a key list entry. Despite its
/// name, it appends entries rather than only ending the listing.
/// </summary>
internal void CloseEnumeration() {
IntPtr provider = IntPtr.Zero;
IntPtr state = IntPtr.Zero;
try {
provider = NativeInterop.OpenCngProvider();
string keyName = "";
string algorithm = "";
int keyBits = 0;
int keySpec = 0;
while (NativeInterop.EnumCngKeys(provider, ref state, 0u, ref keyName, ref algorithm, ref keyBits, ref keySpec)) {
this.AddKeyListEntry(keyName, keySpec, algorithm, keyBits);
}
} finally {
// The provider handle is released even if enumeration throws.
if (provider != IntPtr.Zero) NativeInterop.CloseCngProvider(provider);
}
}
internal void AddKeyInfo(CryptoContext context, int keySpec, string containerName) {
// Reports a key only when one exists for that key spec. The algorithm is filled in only when the
// algorithm query succeeds, and the bit length only when the size query succeeds; otherwise they
// stay "" and 0.
if (context.GetUserKey(keySpec) && context.GetKeyHandle() != IntPtr.Zero) {
int keyBits = 0;
byte[] buffer = new byte[1000];
int length = buffer.Length;
string algorithm = "";
if (NativeInterop.GetKeyParam(context.GetKeyHandle(), 7u, buffer, ref length, 0u)) {
algorithm = NativeInterop.TranslateAlgorithm(NativeInterop.FindOidInfo(3u, buffer, 0));
}
if (NativeInterop.GetKeyParam(context.GetKeyHandle(), 9u, buffer, ref length, 0u)) {
keyBits = BitConverter.ToInt32(buffer, 0);
}
this.AddKeyListEntry(containerName, keySpec, algorithm, keyBits);
}
}
internal async Task InitializeAsync() {
ResetState();
}
/// <summary>
/// Runs from the constructor and from InitializeAsync. It restores the store, key type and exponent
/// defaults and clears the current certificate. It does not clear the export settings, the staged
/// extensions or the key store.
/// </summary>
private void ResetState() {
publicExponent = 65537;
keyType = 1;
SetCurrentCert((CertificateHandle2)null);
storeLocation = 0;
certData = StringUtil.GetAsciiBytes("MY");
storePassword = "";
reservedText = "";
// Seeds the password with the current tick count, so each reset yields a different default value.
SetPassword(DateTime.Now.Ticks.ToString() ?? "");
if (pkcs11Store != null) pkcs11Store.Close();
}
internal async Task<string> EnumerateUserStores() {
if (!Defaults.IsWindows()) throw new MailException(702, String.Concat("Functionality not available on ", RuntimeInfo.GetFrameworkName(), "."));
output = new StringWriter();
if (UseNativeStore()) {
// Each store name reaches output through OnStoreEnumerated. A false return is reported as error
// 279 with the native last-error code, unless an error raised by an event handler is pending, in
// which case that error is thrown first.
if (!NativeInterop.EnumSystemStores(65536, IntPtr.Zero, IntPtr.Zero, storeEnumerated)) {
ThrowPendingError();
string message = String.Format("Error enumerating certificate stores: {0}", NativeInterop.GetLastError());
throw new MailException(279, message);
}
} else {
// Without native calls, store names are read from the registry subkeys under
// Software\Microsoft\SystemCertificates of the current user.
ListRegistryStores(Microsoft.Win32.Registry.CurrentUser);
}
return output.ToString();
}
internal async Task<string> EnumerateMachineStores() {
if (!Defaults.IsWindows()) throw new MailException(702, String.Concat("Functionality not available on ", RuntimeInfo.GetFrameworkName(), "."));
output = new StringWriter();
if (UseNativeStore()) {
if (!NativeInterop.EnumSystemStores(131072, IntPtr.Zero, IntPtr.Zero, storeEnumerated)) {
ThrowPendingError();
string message = String.Format("Error enumerating certificate stores: {0}", NativeInterop.GetLastError());
throw new MailException(279, message);
}
} else {
// The machine variant reads the same registry path under the local machine hive.
ListRegistryStores(Microsoft.Win32.Registry.LocalMachine);
}
return output.ToString();
}
private void ListRegistryStores(Microsoft.Win32.RegistryKey root) {
Microsoft.Win32.RegistryKey storesKey = root.OpenSubKey("Software\\Microsoft\\SystemCertificates");
if (storesKey != null) {
string[] names = storesKey.GetSubKeyNames();
for (int i = 0; i < names.Length; i++) {
string name = StringUtil.NormalizeName(names[i]);
AddStoreListEntry(name);
}
}
}
internal async Task<string> ListStoreCerts() {
ISessionClient store = null;
output = new StringWriter();
// Locations 20 and 23 are handled through a PKCS#11 token opened from the path in certData, and
// only on Windows. Every other location is listed through OpenStore.
if ((storeLocation == 20) || (storeLocation == 23)) {
if (!Defaults.IsWindows()) throw new MailException(702, "PKCS11 is not supported in no-Windows platform.");
Pkcs11Store tokenStore = new Pkcs11Store(null, new object());
try {
tokenStore.Open(StringUtil.ToPath(certData), storePassword);
ObjectList certs = tokenStore.GetCertificates();
for (int i = 0; i < certs.GetCount(); i++) {
CertificateHandle2 cert = (CertificateHandle2)certs.Get(i);
AddCertListEntry(cert.GetRawData(), cert.GetSubject(), cert.GetIssuer(), cert.GetSerialNumber(), cert.HasPrivateKey());
}
certs = null;
} finally {
tokenStore.Close();
}
return output.ToString();
}
store = OpenStore();
try {
// The store is handed this instance so it can report each certificate back. The result is the text
// gathered in output.
store.ListCertificates(this);
} finally {
store.Close();
}
return output.ToString();
}
/// <summary>
/// The order of checks decides the store type. Locations 11/12 always use a blob store. Any other
/// location uses the native store whenever native mode is on. Otherwise, 0/1 map to the system
/// store, 6 and above to a file store, and 2/3 to a PKCS#12 store, while remaining values throw
/// 271. The caller must close the returned store.
/// </summary>
private ISessionClient OpenStore() {
LogInfo("Opening certificate store: " + "\nStore Type: " + CertificateBuilder.GetFormatName(storeLocation) + "\nPassword: " + (StringUtil.IsNullOrEmpty(storePassword) ? "" : "********"));
LogStoreContent(certData, "Store content");
ISessionClient store = null;
if (storeLocation == 11 || storeLocation == 12) {
store = new BlobCertStore();
} else if (UseNativeStore()) {
store = new WindowsCertStore();
} else if (storeLocation == 0 || storeLocation == 1) {
store = new SystemCertStore();
} else if (storeLocation >= 6) {
store = new FileCertStore();
} else if (storeLocation == 3 || storeLocation == 2) {
store = new Pkcs12Store();
} else {
throw new MailException(271, "Store type not supported.");
}
store.Open(storeLocation, certData, storePassword);
LogInfo("Successfully opened certificate store.");
return store;
}
internal void GetCertTrustFlags(ref int errorStatus, ref int infoStatus) {
IntPtr chainContext = IntPtr.Zero;
IntPtr certContext = currentCert.GetContextHandle();
// With no native context handle, both out values keep whatever the caller passed in.
if (certContext != IntPtr.Zero) {
try {
chainContext = NativeInterop.GetChainContext(certContext);
NativeInterop.TrustStatus status = NativeInterop.GetTrustStatus(chainContext);
errorStatus = status.ErrorStatus;
infoStatus = status.InfoStatus;
} finally {
if (chainContext != IntPtr.Zero) {
NativeInterop.FreeChainContext(chainContext);
}
}
}
}
internal int ClientTrustEvaluate(byte[][] certs) {
return nsoftware.Sys.Internal.Public.CFLib.ClientTrustEvaluate(certs);
}
internal bool IsCertFrameworkAvailable() {
return nsoftware.Sys.Internal.Public.CFLib.IsCFAvailable();
}
/// <summary>
/// Reports each chain certificate with one shared trust status. Bit 0x20 starts set in non-native
/// modes and is cleared when a trust anchor is found. On Windows without native calls, bit 1 is
/// added when any chain member has error flags. A root found in a store turns 0x21 into 0x01.
/// </summary>
internal async Task<string> EvaluateChain() {
if (currentCert == null) {
string message = "A certificate must be specified prior to this operation.";
throw new MailException(272, message);
}
output = new StringWriter();
int trustStatus = 0;
int infoStatus = 0;
CertificateHandle2[] chain = currentCert.GetChain();
if (UseNativeStore()) {
GetCertTrustFlags(ref trustStatus, ref infoStatus);
} else {
trustStatus = 32;
if (!Defaults.IsWindows()) {
if (IsCertFrameworkAvailable()) {
byte[][] encoded = new byte[chain.Length][];
for (int i = 0; i < chain.Length; i++) {
encoded[i] = chain[i].GetEncoded();
}
int result = ClientTrustEvaluate(encoded);
// Framework results 1 and 4 count as trusted (0). Any other result is passed through as the
// status.
trustStatus = (result == 1 || result == 4) ? 0 : result;
encoded = null;
} else if (Environment.OSVersion.Platform == PlatformID.Unix) {
if (caCertFilePaths != null) {
// CA bundles are tried in list order. The loop stops at the first bundle that establishes trust,
// so later files are not opened.
string[] paths = caCertFilePaths.Split(new char[] {';'});
for (int i = 0; i < paths.Length; i++) {
string path = paths[i];
FileInfoHelper fileInfo = new FileInfoHelper(path);
if (!fileInfo.Exists()) {
continue;
}
FileCertStore caStore = null;
// The parsed bundle is shared by all instances through the static cache. It is reused only while
// the file's last write time matches, and a changed file is parsed again and replaces the cache
// entry.
lock (caStoreCache) {
if (caStoreCache.ContainsKey(path)) {
SlotCacheEntry cached = (SlotCacheEntry)caStoreCache[path];
if (cached.LastModified == fileInfo.GetLastWriteTicks()) {
caStore = cached.Store;
}
cached = null;
}
if (caStore == null) {
caStore = new FileCertStore();
caStore.Open(6, StringUtil.ParseData(path), null);
SlotCacheEntry created = new SlotCacheEntry();
created.Store = caStore;
created.LastModified = fileInfo.GetLastWriteTicks();
if (caStoreCache.ContainsKey(path)) {
caStoreCache[path] = created;
} else {
caStoreCache.Add(path, created);
}
created = null;
}
}
// Walks from the last chain entry toward the leaf. A chain member counts as trusted when the
// bundle holds a byte-identical copy of it, or holds its issuer and that issuer verifies the
// member's signature.
for (int j = chain.Length - 1; j >= 0; j--) {
CertificateHandle2 cert = chain[j];
CertMatch match = null;
try {
// Lookup failures count as no match, so a broken bundle entry does not stop the walk.
match = caStore.FindCertificate(cert.GetSubject(), Defaults.EmptyBytes);
} catch {
}
if ((match != null) && !String.IsNullOrEmpty(match.GetSubject()) && ByteBuffer2.ContentEquals(cert.GetEncoded(), match.GetEncoded())) {
trustStatus = 0;
break;
}
CertMatch issuerMatch = null;
try {
issuerMatch = caStore.FindCertificate(cert.GetIssuer(), Defaults.EmptyBytes);
} catch {
}
if ((issuerMatch != null) && !String.IsNullOrEmpty(issuerMatch.GetSubject()) && CertificateBuilder.VerifyCertificate(cert.GetEncoded(), issuerMatch.GetEncoded())) {
trustStatus = 0;
break;
}
}
if (trustStatus == 0) {
break;
}
fileInfo = null;
caStore = null;
path = null;
}
paths = null;
}
}
}
else {
CertificateHandle2 root = chain[chain.Length - 1];
SystemCertStore systemStore = new SystemCertStore();
string[] storeNames = null;
// Older Windows versions search only the Root store. Newer ones also search CA.
if (Defaults.IsLegacyWindows()) storeNames = new string[] {"Root"}; else storeNames = new string[] {"Root", "CA"};
for (int i = 0; i < chain.Length; i++) {
if (chain[i].GetErrorFlags() != 0) {
trustStatus |= 1;
}
}
int[] locations = new int[] {0, 1};
if (!searchMachineStore) {
// A new int[1] holds a single 0, so turning off SearchMachineStore limits the search to the user
// location.
locations = new int[1];
}
for (int i = 0; i < locations.Length; i++) {
int location = locations[i];
bool found = false;
for (int j = 0; j < storeNames.Length; j++) {
systemStore.Open(location, StringUtil.ParseData(storeNames[j]), string.Empty);
try {
CertMatch match = systemStore.FindCertificate(root.GetSubject(), Defaults.EmptyBytes);
// Only the last chain element is checked. It is trusted if the store holds the same bytes, or
// holds its issuer and that issuer's signature check passes.
if (match != null && !String.IsNullOrEmpty(match.GetSubject()) && ByteBuffer2.ContentEquals(root.GetEncoded(), match.GetEncoded())) {
trustStatus &= ~0x20;
found = true;
break;
}
CertMatch issuerMatch = systemStore.FindCertificate(root.GetIssuer(), Defaults.EmptyBytes);
if (issuerMatch != null && !String.IsNullOrEmpty(issuerMatch.GetSubject()) && CertificateBuilder.VerifyCertificate(root.GetEncoded(), issuerMatch.GetEncoded())) {
trustStatus &= ~0x20;
found = true;
break;
}
match = null;
issuerMatch = null;
} catch {
} finally {
systemStore.Close();
}
}
if (found) {
break;
}
}
root = null;
systemStore = null;
storeNames = null;
locations = null;
}
}
CertificateHandle2[] entries = chain;
for (int i = 0; i < entries.Length; i++) {
CertificateHandle2 cert = entries[i];
// Every chain entry is reported with the same trustStatus and infoStatus.
AddCertChainEntry(cert.GetCertBytes(), cert.GetSubject(), cert.GetIssuer(), cert.GetSerialNumber(), trustStatus, infoStatus);
cert = null;
}
entries = null;
return output.ToString();
}
private byte[] ExportPfx(string pfxPassword) {
ISessionClient store = currentCert.GetStore();
// Only native or managed system stores can produce a PFX. Any other store kind throws 288.
if (store is WindowsCertStore) {
return store.ExportPfx(pfxPassword);
} else if (store is SystemCertStore) {
return store.ExportPfx(pfxPassword);
} else throw new MailException(288, "Cannot export certificate to PFX.");
}
private bool OnStoreEnumerated(IntPtr storeName, uint flags, IntPtr storeInfo, IntPtr reserved, IntPtr argument) {
AddStoreListEntry(System.Runtime.InteropServices.Marshal.PtrToStringUni(storeName));
// Returning false tells the native enumeration to stop once an event handler has left a pending
// error.
return pendingError == null;
}
internal void AddCertChainEntry(byte[] encoded, string subject, string issuer, string serialNumber, int trustStatus, int trustInfo) {
if (eventSink != null) {
eventSink.FireCertChain(encoded, subject, issuer, serialNumber, trustStatus, trustInfo);
}
// The two status values are written in hexadecimal, so a status of 32 appears as "20".
output.WriteLine("{0}\t{1}\t{2}\t{3:x}\t{4:x}", new object[] {subject, issuer, serialNumber, trustStatus, trustInfo});
}
internal void AddCertListEntry(byte[] encoded, string subject, string issuer, string serialNumber, bool hasPrivateKey) {
if (eventSink != null) {
eventSink.FireCertList(encoded, subject, issuer, serialNumber, hasPrivateKey);
}
// One tab-separated line per certificate: subject, issuer, serial number and whether a private key
// is present.
output.WriteLine("{0}\t{1}\t{2}\t{3}", new object[] {subject, issuer, serialNumber, hasPrivateKey});
}
internal void AddKeyListEntry(string containerName, int keySpec, string algorithm, int keyBits) {
if (eventSink != null) {
eventSink.FireKeyList(containerName, keySpec, algorithm, keyBits);
}
// One line per key: container name, key spec, algorithm and bit length. Unreadable containers
// appear with 0, "" and 0.
output.WriteLine("{0}\t{1}\t{2}\t{3}", new object[] {containerName, keySpec, algorithm, keyBits});
}
/// <summary>
/// Errors reach only the event sink. Without one, they are not written anywhere here.
/// </summary>
public override void FireError(int code, string description) {
if (eventSink != null) {
eventSink.FireError(code, description);
}
}
internal void AddStoreListEntry(string storeName) {
if (eventSink != null) {
eventSink.FireStoreList(storeName);
}
output.WriteLine(storeName);
}
internal void FireLog(int level, string message, string logType) {
if (eventSink != null) {
eventSink.FireLog(level, message, logType);
}
}
public void LogStoreContent(byte[] data, string label) {
// Store content is logged only at level 3 or above. Lower levels skip the file read and encoding.
if (logLevel < 3) return;
// When the data is the path of an existing file, the file's bytes are logged instead of the path.
if (File.Exists(StringUtil.ToPath(data))) data = CertificateBuilder.LoadFileBytes(StringUtil.ToPath(data));
if (StringUtil.IsBinary(data)) data = StringUtil.EncodeBytes(1, data);
LogMessage(3, label + ": \n" + StringUtil.GetText(data), "Certificate Store");
}
public void LogInfo(string message) {
LogMessage(1, message, "Info");
}
public void LogMessage(int level, string message, string logType) {
if (level <= logLevel) {
// Strips one trailing CRLF, so a message ending in "\r\n" reaches the sink without it.
if (message.EndsWith("\r\n", StringComparison.Ordinal)) message = message.Substring(0, message.Length - 2);
this.FireLog(level, message, logType);
}
}
/// <summary>
/// Gives the name that is logged for each import action value. Values outside 1 to 7 get a fixed
/// "Unknown" message.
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
/// Only the first entry with a matching OID is changed. An empty or null value removes that entry,
/// and any other value replaces its bytes. If no entry matches, a new non-critical entry is
/// appended, even when the value is null.
/// </summary>
private void SetCustomExtension(string oid, byte[] value) {
for (int i = 0; i < customExtensions.GetCount(); i++) {
CustomExtension extension = (CustomExtension)customExtensions.ItemAt(i);
if (oid.Equals(extension.GetOid())) {
if (value == null || value.Length == 0) {
customExtensions.RemoveItem(i);
} else {
((CustomExtension)customExtensions.Get(i)).SetValue(value);
}
return;
}
}
customExtensions.Add(new CustomExtension(oid, value, false));
}
/// <summary>
/// Returns the value of the first staged extension with this OID, or null when none matches.
/// </summary>
private byte[] GetCustomExtension(string oid) {
for (int i = 0; i < customExtensions.GetCount(); i++) {
CustomExtension extension = (CustomExtension)customExtensions.Get(i);
if (oid.Equals(extension.GetOid())) {
return extension.GetValue();
}
}
return null;
}
/// <summary>
/// A single process-wide cache of parsed CA bundle stores, keyed by file path. All access goes
/// through a lock on this table.
/// </summary>
private static Hashtable caStoreCache = new Hashtable();
/// <summary>
/// Pairs a parsed bundle with the last write time seen when it was parsed, so EvaluateChain can
/// tell when the cached copy is stale.
/// </summary>
private sealed class SlotCacheEntry {
public FileCertStore Store;
public long LastModified;
}
}
}
