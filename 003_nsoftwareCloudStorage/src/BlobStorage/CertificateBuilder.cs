/*
 * Converts between X.509 building blocks and the forms the rest of the code uses. It parses and
 * formats distinguished names through a shared OID-to-short-name table, and it parses and encodes
 * ASN.1 time strings. It turns certificate key objects into RSA, DSA, EC and EdDSA parameter
 * structures and XML, and it decrypts and encrypts password-protected key blobs. It also packs a
 * newly generated key and certificate into a password-protected PKCS#12 file. Key export runs
 * certificate, then a Get*Parameters method, then a Build*Parameters method, then the XML writer;
 * PKCS#12 creation runs key pair, PKCS#8 structure, encrypted bags, MAC, encoded container.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
namespace BlobStorage {
#pragma warning disable 219, 162
internal sealed partial class CertificateBuilder {
/// <summary>
/// Bit masks for the key usage flags, matched by index to KeyUsageNames: 128 pairs with "Digital
/// Signatures" and 1 with "Encryption Only". Both arrays must keep the same length and order.
/// </summary>
public static int[] KeyUsageBits = {128, 64, 32, 16, 8, 4, 2, 1};
public static string[] KeyUsageNames = {"Digital Signatures","Key Authentication","Key Encryption","Data Encryption","Key Agreement","Certificate Signing","Key Signing","Encryption Only"};
public static string LastError = "Error decoding key: The specified password is not correct.";
public static string CertStoreErrorMessage = "Cannot open certificate store: PPK version 3 is not supported in FIPS compliance mode.";
/// <summary>
/// Maps dotted OIDs to the short attribute names used in name strings. GetOidName reads it from OID
/// to name, and LookupOidForName scans it from name to OID, so each short name must appear only
/// once.
/// </summary>
protected internal static Hashtable OidNameMap = new Hashtable();
public static int SequenceNumber = 0;
private static Object syncLock = new Object();
/// <summary>
/// Fills OidNameMap before any static member runs. An OID missing here is printed by
/// BuildNameString in its dotted form, or as hex when asked. A short name missing here is used as
/// the OID itself by ParseDistinguishedName.
/// </summary>
static CertificateBuilder() {
ThreadUtil.SetValue(OidNameMap, "1.2.840.113549.1.9.1", "E");
ThreadUtil.SetValue(OidNameMap, "2.5.4.3", "CN");
ThreadUtil.SetValue(OidNameMap, "2.5.4.6", "C");
ThreadUtil.SetValue(OidNameMap, "2.5.4.7", "L");
ThreadUtil.SetValue(OidNameMap, "2.5.4.8", "S");
ThreadUtil.SetValue(OidNameMap, "2.5.4.9", "STREET");
ThreadUtil.SetValue(OidNameMap, "2.5.4.10", "O");
ThreadUtil.SetValue(OidNameMap, "2.5.4.11", "OU");
ThreadUtil.SetValue(OidNameMap, "2.5.4.12", "T");
ThreadUtil.SetValue(OidNameMap, "2.5.4.17", "PostalCode");
ThreadUtil.SetValue(OidNameMap, "2.5.4.20", "Phone");
ThreadUtil.SetValue(OidNameMap, "2.5.4.4", "SN");
ThreadUtil.SetValue(OidNameMap, "2.5.4.42", "G");
ThreadUtil.SetValue(OidNameMap, "2.5.4.43", "I");
ThreadUtil.SetValue(OidNameMap, "0.9.2342.19200300.100.1.25", "DC");
ThreadUtil.SetValue(OidNameMap, "0.9.2342.19200300.100.1.1", "UID");
ThreadUtil.SetValue(OidNameMap, "2.5.4.5", "SERIALNUMBER");
}
/// <summary>
/// Turns an ASN.1 time string into a DateTime. Tag 24 (GeneralizedTime) goes through the pattern
/// list; any other tag is read as UTCTime with a two-digit year.
/// </summary>
public static DateTime ParseAsn1Time(int tag, string text) {
int year;
if (tag == 24) {
// GeneralizedTime may omit minutes or seconds, carry fractions, and end with or without Z, so each
// of these patterns is accepted.
string[] formats = {"yyyyMMddHH","yyyyMMddHHmm","yyyyMMddHHmmss","yyyyMMddHHmmss.fff","yyyyMMddHHZ","yyyyMMddHHmmZ","yyyyMMddHHmmssZ","yyyyMMddHHmmss.ffZ","yyyyMMddHHmmss.fffZ"};
return StringTransform.ParseExact(text, formats, true);
}
else {
year = StringUtil.ParseInt(StringUtil.Slice(text, 0, 2));
// Two-digit years below 50 are moved into the 2000s by prefixing "20": "491231235959Z" becomes
// "20491231235959Z", while "990101000000Z" is passed on as is.
if (year < 50) text = "20" + text;
return StringTransform.ParseTime(text);
}
}
/// <summary>
/// Returns null when the OID has no short name, which BuildNameString relies on to detect unknown
/// types.
/// </summary>
public static String GetOidName(string oid) {
return (string) ThreadUtil.GetValue(OidNameMap, oid);
}
/// <summary>
/// Reports whether a name value contains a character that must be quoted in a distinguished name
/// string, or has a leading or trailing space. When quoted is true the outer characters are set
/// aside first, so the quotes themselves do not count. For example "\"a,b\"" yields true because of
/// the comma, while "\"ab\"" yields false.
/// </summary>
public static bool NeedsQuoting(string value, bool quoted) {
if (quoted) {
value = StringUtil.Slice(value, 1, value.Length - 1);
}
return value.Contains(",") || value.Contains("+") || value.Contains("=") || value.Contains("#") || value.Contains("<") || value.Contains(">") || value.Contains("\"") || value.StartsWith(" ", StringComparison.Ordinal) ||
        value.EndsWith(" ", StringComparison.Ordinal);
}
/// <summary>
/// Parses a comma-separated name such as "CN=Test, O=Acme" with a one-pass state machine.
/// Characters before '=' build the key, with spaces dropped, and the rest build the value. A comma
/// outside double quotes, or the last character, ends the attribute. Each attribute becomes its own
/// single-attribute RDN in input order, so '+' is kept as value text. An empty string yields an
/// empty name.
/// </summary>
public static DistinguishedName ParseDistinguishedName(string text) {
DistinguishedName name = new DistinguishedName();
HeaderWriter key = new HeaderWriter();
HeaderWriter value = new HeaderWriter();
bool inKey = true;
bool inQuotes = false;
bool complete = false;
for (int index = 0; index < text.Length; index++) {
char ch = text[index];
if (inKey) {
// Skipping spaces in the key removes the blank after each separating comma: in "CN=a, O=b" the
// second key is "O".
if (ch == '=') inKey = false;
else if (ch != ' ') key.Append(ch);
}
else {
// Inside quotes, commas and '=' are kept as value text. The quote characters are kept too and
// stripped later only if needed.
if (inQuotes) {
if (ch == '"') {
inQuotes = false;
value.Append(ch);
}
else {
value.Append(ch);
}
}
else {
if (ch == '"') {
inQuotes = true;
value.Append(ch);
}
else if (ch == ',') {
inKey = true;
complete = true;
}
else {
// Unquoted spaces and '=' stay in the value, so "CN=a , O=b" gives the value "a " with its
// trailing space.
value.Append(ch);
}
}
// The final character closes the last attribute even without a trailing comma. A trailing comma
// sets complete in the same step, so "CN=a," still yields one attribute.
if (index == text.Length - 1) {
complete = true;
}
if (complete) {
AttributeTypeAndValue attribute = new AttributeTypeAndValue();
string oid = LookupOidForName(key.GetText());
string valueText = value.GetText();
attribute.Type.Value = oid;
// The string tag is chosen from the value text while it may still carry its quote characters.
attribute.Value.Tag = GetAttributeValueTag(oid, valueText);
// Quotes are stripped only when the inner text needs them: "\"abc\"" keeps its quotes in the
// encoded content, while "\"A, B\"" becomes "A, B", with any \" inside turned into a plain quote.
if (valueText.StartsWith("\"", StringComparison.Ordinal) && valueText.EndsWith("\"", StringComparison.Ordinal) && NeedsQuoting(valueText, true)) {
valueText = StringUtil.Slice(valueText, 1, valueText.Length - 1);
if (valueText.Contains("\\\"")) valueText = valueText.Replace("\\\"", "\"");
}
// UTF8String (tag 12) values are stored as UTF-8 bytes. The other tags this method produces (19
// and 22) are stored as ASCII bytes.
attribute.Value.Content = attribute.Value.Tag == 12 ? StringUtil.GetUtf8Bytes(valueText) : StringUtil.GetAsciiBytes(valueText);
RelativeDistinguishedName rdn = new RelativeDistinguishedName();
rdn.Add(attribute);
name.Add(rdn);
// The buffers are reset so the next key and value start empty; inKey was already set back by the
// comma.
complete = false;
key = new HeaderWriter();
value = new HeaderWriter();
}
}
}
return name;
}
public static string ToDistinguishedNameString(DistinguishedName name) {
return FormatDistinguishedName(name, false);
}
/// <summary>
/// Formats a name without hex-encoding unknown types; reverse lists RDNs from last to first.
/// </summary>
public static string FormatDistinguishedName(DistinguishedName name, bool reverse) {
return BuildNameString(name, false, reverse);
}
/// <summary>
/// Decodes a DER name and formats it in stored order. With hexUnknown, values of unrecognised OIDs
/// print as '#' plus hex of their encoding.
/// </summary>
public static string DecodeNameFromBytes(byte[] data, bool hexUnknown) {
DistinguishedName name = new DistinguishedName();
name.Decode(data);
return FormatRdnSequence(name, hexUnknown);
}
public static string FormatRdnSequence(DistinguishedName name, bool hexUnknown) {
return BuildNameString(name, hexUnknown, false);
}
/// <summary>
/// Builds the display string. RDNs are joined by ", ", and the attributes inside one RDN by a
/// single space. With reverse, each RDN is placed in front of the text built so far, so RDNs C=US
/// then O=Acme give "O=Acme, C=US".
/// </summary>
public static string BuildNameString(DistinguishedName name, bool hexUnknown, bool reverse) {
ObjectList rdns = name.Items;
string result = "";
for (int rdnIndex = 0; rdnIndex < rdns.Count; rdnIndex++) {
RelativeDistinguishedName rdn = (RelativeDistinguishedName) rdns[rdnIndex];
ObjectList attributes = rdn.Items;
string rdnText = "";
for (int attributeIndex = 0; attributeIndex < attributes.Count; attributeIndex++) {
AttributeTypeAndValue attribute = (AttributeTypeAndValue) attributes[attributeIndex];
string typeName = attribute.Type.Value;
string valueText = "";
bool known = false;
if (GetOidName(typeName) != null) {
typeName = GetOidName(typeName);
known = true;
}
// The value is hex-dumped only when the type has no short name and hexUnknown is set; known types
// are always decoded as text.
if (!known & hexUnknown) {
valueText = "#" + StringUtil.ToHexString(attribute.Value.GetEncoded().Value);
}
else {
valueText = FormatAttributeValue(attribute.Value);
}
// A value containing a comma is wrapped in quotes unless it already starts or ends with one. Other
// special characters are left as they are.
if (valueText.IndexOf(",", StringComparison.Ordinal) >= 0 && !valueText.StartsWith("\"", StringComparison.Ordinal) && !valueText.EndsWith("\"", StringComparison.Ordinal)) {
valueText = "\"" + valueText + "\"";
}
rdnText = rdnText + (rdnText.Length > 0 ? " " : "") + typeName + "=" + valueText;
}
if (reverse) result = rdnText + (result.Length > 0 ? ", " : "") + result;
else result = result + (result.Length > 0 ? ", " : "") + rdnText;
}
return result;
}
/// <summary>
/// Decodes by string tag: 30 (BMPString) as UTF-16 big-endian, 12 (UTF8String) as UTF-8, and
/// anything else as ASCII.
/// </summary>
private static string FormatAttributeValue(Asn1Element element) {
if (element.Tag == 30) {
return StringUtil.DecodeString(element.Content, "UTF-16BE");
}
else if (element.Tag == 12) {
return StringUtil.DecodeUtf8(element.Content);
}
else {
return StringUtil.ToAsciiString(element.Content);
}
}
/// <summary>
/// Finds the OID for a short name by a case-insensitive scan of OidNameMap, so "cn" and "CN" both
/// give 2.5.4.3. A name not in the table is returned unchanged.
/// </summary>
private static string LookupOidForName(string name) {
IEnumerator keys = ThreadUtil.GetKeys(OidNameMap);
while (keys.MoveNext()) {
string oid = (string) keys.Current;
String shortName = (String) ThreadUtil.GetValue(OidNameMap, oid);
if (StringUtil.EqualsIgnoreCase(name, shortName)) {
return oid;
}
}
return name;
}
/// <summary>
/// Picks the ASN.1 string type for a name value. The four listed OIDs get 22 (IA5String). Otherwise
/// the value gets 19 (PrintableString) when every character is a letter, a digit or one of the
/// listed marks, and 12 (UTF8String) if not. For example "Acme Inc." gives 19, and "Acme &amp; Co"
/// gives 12 because of '&amp;'.
/// </summary>
private static int GetAttributeValueTag(string oid, string value) {
if (oid.Equals("1.2.840.113549.1.9.1") || oid.Equals("0.9.2342.19200300.100.1.25") || oid.Equals("0.9.2342.19200300.100.1.3") || oid.Equals("1.2.840.113549.1.9.2")) {
return 22;
}
else {
bool printable = true;
for (int index = 0; index < value.Length; index++) {
char ch = value[index];
bool invalid = false;
// The nested ifs reach the switch only for characters outside A-Z, a-z and 0-9.
if (ch < 'A' || ch > 'Z') if (ch < 'a' || ch > 'z') if (ch < '0' || ch > '9') {
switch (ch) {
case ' ': case '\'': case '(': case ')': case '+': case ',': case '-': case '.': case '/': case ':': case '=': case '?':
break;
default:
invalid = true;
break;
}
}
if (invalid) {
printable = false;
break;
}
}
return printable ? 19 : 12;
}
}
/// <summary>
/// Encodes a certificate validity time and returns its tag through tag[0], so the array needs at
/// least one element. Years up to 2049 use UTCTime (tag 23, "yyMMddHHmmssZ"), and 2050 onward use
/// GeneralizedTime (tag 24, four-digit year). The DateTime is formatted without conversion, so the
/// trailing Z is only correct for a UTC value.
/// </summary>
public static string EncodeCertificateTime(System.DateTime time, int[] tag) {
string utcTime = time.ToString("yyMMddHHmmss", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "Z";
string generalizedTime = time.ToString("yyyyMMddHHmmss", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "Z";
if (time.Year < 2050) {
tag[0] = 23;
return utcTime;
}
else {
tag[0] = 24;
return generalizedTime;
}
}
/// <summary>
/// Returns boxed RSAParameters, including private parts when the certificate has a private key, or
/// null when neither key is usable.
/// </summary>
public static object GetPrivateKeyParameters(CertificateHandle2 certificate) {
return GetRsaParameters(certificate, false);
}
/// <summary>
/// Collects the certificate's RSA keys. A zero-length encoded public key drops the public key,
/// HasPrivateKey false drops the private one, and publicOnly skips the private key altogether. Both
/// casts assume an RSA certificate.
/// </summary>
public static object GetRsaParameters(CertificateHandle2 certificate, bool publicOnly) {
IItemProvider privateKey = publicOnly ? null : (IItemProvider) certificate.GetPrivateKey();
IEntryProvider publicKey = (IEntryProvider) certificate.GetPublicKey();
if (certificate.GetEncodedPublicKey().Length <= 0) publicKey = null;
if (certificate.HasPrivateKey() == false) privateKey = null;
return BuildRsaParameters(privateKey, publicKey);
}
/// <summary>
/// Fills RSAParameters from whichever keys are present and returns them boxed, or returns null when
/// both are null. The private key is applied after the public one, so its modulus wins. Exponent
/// and the CRT values P through InverseQ are set from it only when it is an IItemAccessor;
/// otherwise Exponent comes from the public key alone.
/// </summary>
public static object BuildRsaParameters(IItemProvider privateKey, IEntryProvider publicKey) {
if (privateKey == null && publicKey == null) {
return null;
}
else {
RSAParameters parameters;
parameters = new RSAParameters();
if (publicKey != null) {
parameters.Modulus = GetKeyBytes(publicKey.GetModulus());
parameters.Exponent = GetKeyBytes(publicKey.GetExponent());
}
if (privateKey != null) {
parameters.Modulus = GetKeyBytes(privateKey.GetModulus());
parameters.D = GetKeyBytes(privateKey.GetPrivateExponent());
if (privateKey is IItemAccessor ) {
IItemAccessor crtKey = (IItemAccessor) privateKey;
parameters.Exponent = GetKeyBytes(crtKey.GetPublicExponent());
parameters.P = GetKeyBytes(crtKey.GetP());
parameters.Q = GetKeyBytes(crtKey.GetQ());
parameters.DP = GetKeyBytes(crtKey.GetDP());
parameters.DQ = GetKeyBytes(crtKey.GetDQ());
parameters.InverseQ = GetKeyBytes(crtKey.GetInverseQ());
}
}
return parameters;
}
}
/// <summary>
/// Applies the same key gating as GetRsaParameters for DSA, always taking the private key when one
/// is present.
/// </summary>
public static object GetDsaKeyParameters(CertificateHandle2 certificate) {
IContainerProvider privateKey = (IContainerProvider) certificate.GetPrivateKey();
IRequestSource publicKey = (IRequestSource) certificate.GetPublicKey();
if (certificate.GetEncodedPublicKey().Length <= 0) publicKey = null;
if (certificate.HasPrivateKey() == false) privateKey = null;
return BuildDsaParameters(privateKey, publicKey);
}
/// <summary>
/// Sets Y from the public key and X from the private key. The domain values P, Q and G come from
/// the private key when present, else from the public key, and stay null when neither supplies
/// them.
/// </summary>
public static object BuildDsaParameters(IContainerProvider privateKey, IRequestSource publicKey) {
if (privateKey == null && publicKey == null) {
return null;
}
else {
DSAParameters parameters;
parameters = new DSAParameters();
IRequestBuilder domain = null;
if (publicKey != null) {
parameters.Y = GetKeyBytes(publicKey.GetY());
domain = publicKey.GetParameters();
}
if (privateKey != null) {
parameters.X = GetKeyBytes(privateKey.GetX());
domain = privateKey.GetParameters();
}
if (domain != null) {
parameters.P = GetKeyBytes(domain.GetP());
parameters.G = GetKeyBytes(domain.GetG());
parameters.Q = GetKeyBytes(domain.GetQ());
}
return parameters;
}
}
public static object GetEcParameters(CertificateHandle2 certificate) {
return ReadEcParameters(certificate, false);
}
/// <summary>
/// Applies the same key gating as GetRsaParameters for EC keys, with publicOnly skipping the
/// private key.
/// </summary>
public static object ReadEcParameters(CertificateHandle2 certificate, bool publicOnly) {
IResourceProvider privateKey = publicOnly ? null : (IResourceProvider) certificate.GetPrivateKey();
IResourceAccessor publicKey = (IResourceAccessor) certificate.GetPublicKey();
if (certificate.GetEncodedPublicKey().Length <= 0) publicKey = null;
if (certificate.HasPrivateKey() == false) privateKey = null;
return BuildEcParameters(privateKey, publicKey);
}
/// <summary>
/// Builds an EcPublicParams from an EC key pair. The curve id comes from the private key first,
/// else from the public key. Each scalar and coordinate is left-padded to the curve's field size,
/// so shorter values come out at full length. A curve the table maps to -1 raises error 280.
/// </summary>
public static object BuildEcParameters(IResourceProvider privateKey, IResourceAccessor publicKey) {
if (privateKey == null && publicKey == null) {
return null;
}
else {
EcPublicParams key = new EcPublicParams();
EcCurve curve = null;
int curveId = -1;
if (privateKey != null) {
curve = privateKey.GetCurve();
curveId = CurveTable.GetCurveId(curve);
key.D = EcPublicParams.PadToLength(GetKeyBytes(privateKey.GetD()), EcPublicParams.GetFieldSize(curveId));
}
if (publicKey != null) {
curve = publicKey.GetCurve();
if (curveId == -1) curveId = CurveTable.GetCurveId(curve);
key.X = EcPublicParams.PadToLength(GetKeyBytes(publicKey.GetPoint().GetX()), EcPublicParams.GetFieldSize(curveId));
key.Y = EcPublicParams.PadToLength(GetKeyBytes(publicKey.GetPoint().GetY()), EcPublicParams.GetFieldSize(curveId));
}
if (curve != null) {
if (curveId == -1) {
throw new MailException(280, "Error decoding key: Unsupported EC algorithm.");
}
key.Curve = curveId;
}
return key;
}
}
/// <summary>
/// Applies the same key gating for EdDSA keys, with direct casts to the Ed key types.
/// </summary>
public static object GetEdParameters(CertificateHandle2 certificate) {
EdPrivateKey privateKey = (EdPrivateKey) certificate.GetPrivateKey();
EdPublicKey publicKey = (EdPublicKey) certificate.GetPublicKey();
if (certificate.GetEncodedPublicKey().Length <= 0) publicKey = null;
if (certificate.HasPrivateKey() == false) privateKey = null;
return BuildEdParameters(privateKey, publicKey);
}
/// <summary>
/// Copies the raw EdDSA key bytes without padding. The curve id comes from the private key first,
/// else the public key, and -1 raises error 280.
/// </summary>
public static object BuildEdParameters(EdPrivateKey privateKey, EdPublicKey publicKey) {
if (privateKey == null && publicKey == null) return null;
else {
EcPublicParams key = new EcPublicParams();
EdCurve curve = null;
int curveId = -1;
if (privateKey != null) {
curve = privateKey.GetCurve();
curveId = curve.GetId();
key.PrivateKey = privateKey.GetKeyBytes();
}
if (publicKey != null) {
curve = publicKey.GetCurve();
if (curveId == -1) curveId = curve.GetId();
key.PublicKey = publicKey.GetKeyBytes();
}
if (curveId == -1) {
throw new MailException(280, "Error decoding key: Unsupported EdDSA algorithm.");
}
key.Curve = curveId;
return key;
}
}
/// <summary>
/// Exports the certificate's key as .NET key XML. Key type 1 goes through the RSA path and 2
/// through the DSA path. Any other type, a null certificate or a certificate with no usable key
/// yields "". Private values are always read when available; includePrivate only decides whether
/// they are written.
/// </summary>
public static string ExportKeyXml(CertificateHandle2 certificate, bool includePrivate) {
if (certificate == null) return ""; else if (certificate.GetKeyType() == 1) {
object rsaObject = GetPrivateKeyParameters(certificate);
if (rsaObject == null) return ""; else {
RSAParameters rsaParameters = (RSAParameters)rsaObject;
return ToRsaXml(rsaParameters, includePrivate);
}
}
else if (certificate.GetKeyType() == 2) {
object dsaObject = GetDsaKeyParameters(certificate);
if (dsaObject == null) return ""; else {
DSAParameters dsaParameters = (DSAParameters)dsaObject;
return ToDsaXml(dsaParameters, includePrivate);
}
}
else {
return "";
}
}
/// <summary>
/// Writes RSAKeyValue with Modulus and Exponent, then P, Q, DP, DQ, InverseQ and D when
/// includePrivate is set. Values are normalised by CipherFactory first, and null or empty parts are
/// left out.
/// </summary>
public static string ToRsaXml(RSAParameters parameters, bool includePrivate) {
HeaderWriter builder = new HeaderWriter();
CipherFactory.NormalizeRsaParameters(ref parameters);
builder.Append("<RSAKeyValue>");
AppendXmlElement(builder, "Modulus", parameters.Modulus);
AppendXmlElement(builder, "Exponent", parameters.Exponent);
if (includePrivate) {
AppendXmlElement(builder, "P", parameters.P);
AppendXmlElement(builder, "Q", parameters.Q);
AppendXmlElement(builder, "DP", parameters.DP);
AppendXmlElement(builder, "DQ", parameters.DQ);
AppendXmlElement(builder, "InverseQ", parameters.InverseQ);
AppendXmlElement(builder, "D", parameters.D);
}
builder.Append("</RSAKeyValue>");
return builder.GetText();
}
/// <summary>
/// Writes DSAKeyValue as P, Q, G, Y and J, and with includePrivate also X. Absent values, such as a
/// null J, produce no element.
/// </summary>
public static string ToDsaXml(DSAParameters parameters, bool includePrivate) {
CipherFactory.NormalizeDsaParameters(ref parameters);
HeaderWriter builder = new HeaderWriter();
builder.Append("<DSAKeyValue>");
AppendXmlElement(builder, "P", parameters.P);
AppendXmlElement(builder, "Q", parameters.Q);
AppendXmlElement(builder, "G", parameters.G);
AppendXmlElement(builder, "Y", parameters.Y);
AppendXmlElement(builder, "J", parameters.J);
if (includePrivate) {
AppendXmlElement(builder, "X", parameters.X);
}
builder.Append("</DSAKeyValue>");
return builder.GetText();
}
/// <summary>
/// Appends &lt;name&gt;base64&lt;/name&gt;, skipping null or empty values so missing key parts
/// produce no element at all.
/// </summary>
private static void AppendXmlElement(HeaderWriter builder, string name, byte[] value) {
if (value != null && value.Length != 0) {
builder.Append("<" + name + ">");
builder.Append(StringUtil.GetString(StringUtil.Base64Encode(value, false)));
builder.Append("</" + name + ">");
}
}
/// <summary>
/// Passes null through so absent key parts stay null in the parameter structures.
/// </summary>
private static byte[] GetKeyBytes(BigNumber number) {
if (number == null) {
return null;
}
else return number.ToByteArray();
}
/// <summary>
/// Reads a whole file into a buffer sized from the file length. An open failure raises error 303
/// and a read failure raises 305. A file that yields fewer bytes than its reported length raises
/// 305 as an unexpected EOF.
/// </summary>
public static byte[] ReadAllFileBytes(string path) {
FileReadStream stream = null;
FileInfoHelper info;
byte[] data;
int read, total;
try {
stream = new FileReadStream(path);
}
catch (IOException) {
string message = "Could not open file (" + path + ").";
throw new MailException(303, message);
}
info = new FileInfoHelper(path);
data = new byte[(int) info.GetLength()];
read = 0;
total = 0;
try {
try {
// Each Read fills from offset total; the loop stops when Read returns 0 or the buffer is full.
while ((read = stream.Read(data, total, data.Length - total)) > 0 && total < data.Length) {
total += read;
}
}
catch (IOException) {
throw new MailException(305, "Could not read file contents (" + path + ").");
}
}
finally {
// Close errors are swallowed so they cannot replace the result or an error already thrown from the
// read.
try {
stream.Close();
}
catch (IOException) {
}
}
if (total < data.Length) {
string message = "Could not read file contents: Reached unexpected EOF (" + path + ").";
throw new MailException(305, message);
}
return data;
}
/// <summary>
/// Hashes data with the named algorithm and returns the digest as text from StringUtil.Encode. Null
/// or empty data gives "". A failure to create or run the hash leaves the digest empty, so the
/// encoding of no bytes is returned instead of an exception.
/// </summary>
public static string ComputeHashHex(string algorithm, byte[] data) {
if (data == null || data.Length == 0) {
return "";
} else {
byte[] hash = Defaults.EmptyBytes;
try {
HashAlgorithm hasher = CipherFactory.CreateHash(algorithm);
hash = hasher.ComputeHash(data);
} catch (Exception) {
}
return StringUtil.ToAsciiString(StringUtil.Encode(8, hash, 0, hash.Length));
}
}
/// <summary>
/// Returns the first PEM block's bytes when data parses as PEM, and the input unchanged otherwise,
/// so callers can pass PEM or raw binary alike.
/// </summary>
protected internal static byte[] DecodeSequenceContent(byte[] data) {
ObjectList types = new ObjectList();
ObjectList headers = new ObjectList();
ObjectList blocks = new ObjectList();
if (ParsePemBlocks(StringUtil.GetString(data), types, headers, blocks)) {
return (byte[]) blocks[0];
} else return data;
}
/// <summary>
/// Prepends one zero byte unless the data already begins with zero.
/// </summary>
public static byte[] EnsureLeadingZero(byte[] data) {
if (!StringUtil.StartsWithZero(data)) {
data = StringUtil.PrependZeros(1, data);
}
return data;
}
/// <summary>
/// Decrypts with the default key derivation: no hash override, zero iterations and no explicit IV.
/// </summary>
public static byte[] DecryptKeyBlob(byte[] data, string password, string algorithm, byte[] salt, bool deriveIv) {
return DecryptWithCipher(data, password, algorithm, salt, deriveIv, null, 0, null);
}
/// <summary>
/// Decrypts a password-protected key blob; a null algorithm or "none" returns data unchanged. The
/// algorithm name fixes the cipher, key length and padding. The key comes from PBKDF2 when
/// hashAlgorithm names an HMAC, and from PbkdfDeriver otherwise. Failures become error 271, except
/// the FIPS refusal (4001), which is rethrown as is.
/// </summary>
public static byte[] DecryptWithCipher(byte[] data, string password, string algorithm, byte[] salt, bool deriveIv, string hashAlgorithm, int iterations, byte[] explicitIv) {
if (algorithm != null && !StringUtil.EqualsIgnoreCase(algorithm, "none")) {
SymmetricAlgorithm cipher = null;
byte[] key = null;
byte[] derivedIv = null;
string cipherName = "";
int keyLength = 0;
bool splitKey = false;
PaddingMode padding = PaddingMode.None;
// The three triple-DES names are matched case-sensitively and share a 24-byte key. Only
// DES-EDE3-CBC removes PKCS7 padding; 3des-cbc and DES-EDE3-CFB decrypt with no padding removed.
if (algorithm.Equals("DES-EDE3-CBC") || algorithm.Equals("3des-cbc") || algorithm.Equals("DES-EDE3-CFB")) {
cipherName = "3des";
keyLength = 24;
if (algorithm.Equals("DES-EDE3-CBC")) padding = PaddingMode.PKCS7;
}
else if (StringUtil.EqualsIgnoreCase(algorithm, "AES-128-CBC")) {
cipherName = "aes";
keyLength = 16;
padding = PaddingMode.PKCS7;
}
else if (StringUtil.EqualsIgnoreCase(algorithm, "AES-256-CBC")) {
cipherName = "aes";
keyLength = 32;
padding = PaddingMode.PKCS7;
}
else if (StringUtil.EqualsIgnoreCase(algorithm, "DES-CBC")||StringUtil.EqualsIgnoreCase(algorithm, "RC2-CBC")) {
// DES and RC2 derive 16 bytes, which are split later into an 8-byte key and an 8-byte IV.
cipherName = StringUtil.EqualsIgnoreCase(algorithm, "DES-CBC")?"des":"rc2";
keyLength = 16;
padding = PaddingMode.PKCS7;
splitKey = true;
}
else {
string message = "Cannot open certificate store: Unknown algorithm identifer \"" + algorithm + "\".";
throw new MailException(271, message);
}
key = new byte[keyLength];
if (deriveIv) {
derivedIv = new byte[8];
}
try {
cipher = CipherFactory.CreateSymmetric(cipherName);
}
catch ( Exception ex) {
throw new MailException(271, MailException.DescribeError(ex));
}
// Only names ending in CFB select CFB mode; all others use CBC.
CipherFactory.SetMode(cipher, algorithm.EndsWith("CFB", StringComparison.Ordinal) ? CipherMode.CFB : CipherMode.CBC);
CipherFactory.SetPadding(cipher, padding);
try {
byte[] kdfSalt = salt;
byte[] iv;
PbkdfDeriver deriver;
// PBKDF2 uses the full salt and derives exactly the key length chosen above.
if (!StringUtil.IsNullOrEmpty(hashAlgorithm) && hashAlgorithm.Contains("hmac")) {
key = CipherFactory.DerivePbkdf2(iterations, hashAlgorithm, StringUtil.GetPasswordBytes(password), kdfSalt, key.Length);
}
else {
if(Defaults.FipsMode)	throw new MailException(4001, "PBKDF1 is not supported in FIPS approved mode");
// The other derivation uses at most 8 salt bytes. A 16-byte AES IV passed as salt contributes only
// its first 8 bytes to the key, while all 16 bytes still serve as the IV below.
if (salt != null && salt.Length > 8) {
kdfSalt = StringUtil.SubArray(salt, 0, 8);
}
deriver = new PbkdfDeriver();
if (hashAlgorithm != null) deriver.SetHashAlgorithm(hashAlgorithm);
deriver.SetPassword(password);
deriver.SetSalt(kdfSalt);
deriver.DeriveKey(iterations, key, derivedIv, deriveIv);
}
// IV choice: the derived IV when deriveIv is set, else the salt itself. A non-empty explicitIv
// overrides both, and the DES/RC2 split overrides everything.
iv = deriveIv ? derivedIv : salt;
if (explicitIv != null && explicitIv.Length != 0) iv = explicitIv;
if (splitKey) {
// Example: 16 derived bytes k0..k15 give key k0..k7 and IV k8..k15.
iv = StringUtil.SubArray(key, 8, 8);
key = StringUtil.SubArray(key, 0, 8);
}
ICryptoTransform transform = cipher.CreateDecryptor(key, iv);
data = transform.TransformFinalBlock(data, 0, data.Length);
}
catch (Exception ex) {
// The FIPS refusal is raised inside this try, so it is let through with code 4001 instead of being
// wrapped as 271.
if ( ex is MailException && ((MailException) ex).GetCode() == 4001	) throw (MailException) ex;
string message = "Cannot open certificate store: Could not decrypt data (" + MailException.DescribeError(ex) + ").";
throw new MailException(ex, 271, message);
}
}
return data;
}
/// <summary>
/// Encrypts with triple-DES, selected by the empty algorithm name, with the salt also serving as
/// IV.
/// </summary>
public static byte[] EncryptKeyBlob(byte[] data, string password, byte[] salt) {
return EncryptWithCipher(data, password, "", salt, false, null, 0, null);
}
/// <summary>
/// Counterpart of DecryptWithCipher, with these differences: an empty algorithm means 24-byte
/// triple-DES, PKCS7 padding is used for every cipher, and the key always comes from PbkdfDeriver
/// using at most 8 salt bytes. The IV rules are the same: derived IV, else the salt, overridden by
/// a non-empty explicitIv. Failures become error 271.
/// </summary>
public static byte[] EncryptWithCipher(byte[] data, string password, string algorithm, byte[] salt, bool deriveIv, string hashAlgorithm, int iterations, byte[] explicitIv) {
SymmetricAlgorithm cipher = null;
byte[] key = null;
byte[] derivedIv = null;
string cipherName = "";
int keyLength = 0;
if (StringUtil.IsNullOrEmpty(algorithm) || algorithm.Equals("DES-EDE3-CBC") || algorithm.Equals("3des-cbc") || algorithm.Equals("DES-EDE3-CFB")) {
cipherName = "3des";
keyLength = 24;
}
else if (StringUtil.EqualsIgnoreCase(algorithm, "AES-128-CBC")) {
cipherName = "aes";
keyLength = 16;
}
else if (StringUtil.EqualsIgnoreCase(algorithm, "AES-256-CBC")) {
cipherName = "aes";
keyLength = 32;
}
else {
string message = "Cannot open certificate store: Unknown algorithm identifer \"" + algorithm + "\".";
throw new MailException(271, message);
}
key = new byte[keyLength];
if (deriveIv) {
derivedIv = new byte[8];
}
try {
cipher = CipherFactory.CreateSymmetric(cipherName);
}
catch (Exception ex) {
throw new MailException(271, MailException.DescribeError(ex));
}
CipherFactory.SetMode(cipher, algorithm.EndsWith("CFB", StringComparison.Ordinal) ? CipherMode.CFB : CipherMode.CBC);
CipherFactory.SetPadding(cipher, PaddingMode.PKCS7);
try {
PbkdfDeriver deriver = new PbkdfDeriver();
if (hashAlgorithm != null) deriver.SetHashAlgorithm(hashAlgorithm);
deriver.SetPassword(password);
if (salt != null && salt.Length > 8) {
deriver.SetSalt(StringUtil.SubArray(salt, 0, 8));
} else {
deriver.SetSalt(salt);
}
deriver.DeriveKey(iterations, key, derivedIv, deriveIv);
byte[] iv = deriveIv ? derivedIv : salt;
if (explicitIv != null && explicitIv.Length != 0) iv = explicitIv;
ICryptoTransform transform = cipher.CreateEncryptor(key, iv);
data = transform.TransformFinalBlock(data, 0, data.Length);
}
catch (Exception ex) {
string message = "Could not encrypt data (" + MailException.DescribeError(ex) + ").";
throw new MailException(271, message);
}
return data;
}
/// <summary>
/// Encrypts data as legacy encrypted PEM. Eight random bytes serve both as the triple-DES salt and
/// as the CBC IV. The same bytes are written in hex into the DEK-Info header, so a reader can
/// repeat the derivation with DecryptWithCipher.
/// </summary>
public static byte[] EncodeEncryptedPem(byte[] data, string label, string password) {
byte[] iv = CipherFactory.RandomBytes(8);
byte[] encrypted = EncryptKeyBlob(data, password, iv);
string header = "Proc-Type: 4,ENCRYPTED\r\n" + "DEK-Info: DES-EDE3-CBC," + StringUtil.GetString(StringUtil.ToHexBytes(8, iv, true)) + "\r\n" + "\r\n";
return StringUtil.EncodePem(encrypted, label, 5, 64, header);
}
/// <summary>
/// Decrypts an AES-256-CBC blob. The name is matched case-insensitively, and anything other than
/// aes256-cbc raises 271; null or "none" returns the data unchanged. No padding is removed, so the
/// input length must be a multiple of 16.
/// </summary>
public static byte[] DecryptAes256Blob(byte[] data, byte[] keyMaterial, string password, string algorithm) {
if (algorithm != null && !StringUtil.EqualsIgnoreCase(algorithm, "none")) {
algorithm = algorithm.ToLower(System.Globalization.CultureInfo.InvariantCulture);
SymmetricAlgorithm cipher = null;
if (algorithm.Equals("aes256-cbc")) {
try {
cipher = CipherFactory.CreateSymmetric("aes");
}
catch (Exception ex) {
throw new MailException(271, MailException.DescribeError(ex));
}
CipherFactory.SetMode(cipher, CipherMode.CBC);
CipherFactory.SetPadding(cipher, PaddingMode.None);
try {
byte[] key = new byte[32];
byte[] iv = new byte[16];
if (keyMaterial != null) {
// Given key material, the first 32 bytes are the key and the next 16 the IV, so it must hold at
// least 48 bytes.
System.Array.Copy(keyMaterial, 0, key, 0, 32);
System.Array.Copy(keyMaterial, 32, iv, 0, 16);
}
else {
// Without key material the IV stays all zero. The 32-byte key is the SHA-1 of a 4-byte counter 0
// followed by the password (20 bytes), then the first 12 bytes of the SHA-1 of counter 1 followed
// by the password.
byte[] passwordBytes = StringUtil.GetPasswordBytes(password);
HashAlgorithm sha = CipherFactory.CreateHash("SHA1");
// TransformBlock copies its input into the output buffer, which briefly puts the counter bytes
// into key; the CopyArray after hashing overwrites them.
sha.TransformBlock(new byte[4], 0, 4, key, 0);
sha.TransformFinalBlock(passwordBytes, 0, passwordBytes.Length);
ThreadUtil.CopyArray(CipherFactory.GetHash(sha), 0, key, 0, 20);
sha.Initialize();
sha.TransformBlock(new byte[] {
0,0,0,1
}, 0, 4, key, 20);
sha.TransformFinalBlock(passwordBytes, 0, passwordBytes.Length);
ThreadUtil.CopyArray(CipherFactory.GetHash(sha), 0, key, 20, 12);
}
ICryptoTransform transform = cipher.CreateDecryptor(key, iv);
data = transform.TransformFinalBlock(data, 0, data.Length);
}
catch (Exception ex) {
string message = "Cannot open certificate store: Could not decrypt data (" + MailException.DescribeError(ex) + ").";
throw new MailException(ex, 271, message);
}
}
else {
string message = "Cannot open certificate store: Unknown algorithm identifer \"" + algorithm + "\".";
throw new MailException(271, message);
}
}
return data;
}
/// <summary>
/// Wraps the RSA values in a PKCS#1 RSAPrivateKey (version 0, no other-prime info). Its encoding
/// becomes the content of a PKCS#8 PrivateKeyInfo under the rsaEncryption OID.
/// </summary>
private static PrivateKeyInfo BuildRsaPrivateKeyInfo(RSAParameters parameters) {
RsaPrivateKey rsaKey = new RsaPrivateKey();
rsaKey.Version.Value = 0;
rsaKey.Modulus.Content = EnsurePositiveInteger(parameters.Modulus);
rsaKey.PublicExponent.Content = EnsurePositiveInteger(parameters.Exponent);
rsaKey.PrivateExponent.Content = EnsurePositiveInteger(parameters.D);
rsaKey.Prime1.Content = EnsurePositiveInteger(parameters.P);
rsaKey.Prime2.Content = EnsurePositiveInteger(parameters.Q);
rsaKey.Exponent1.Content = EnsurePositiveInteger(parameters.DP);
rsaKey.Exponent2.Content = EnsurePositiveInteger(parameters.DQ);
rsaKey.Coefficient.Content = EnsurePositiveInteger(parameters.InverseQ);
rsaKey.OtherPrimeInfos.IsPresent = false;
PrivateKeyInfo keyInfo = new PrivateKeyInfo();
keyInfo.Version.Value = 0;
keyInfo.Algorithm.Oid.Value = "1.2.840.113549.1.1.1";
keyInfo.PrivateKey.Content = rsaKey.Encode();
keyInfo.Attributes.IsPresent = true;
return keyInfo;
}
/// <summary>
/// Builds PKCS#8 for DSA. Here DsaPrivateKey holds the domain values P, Q and G, which go into the
/// algorithm parameters. DsaParameters holds only the private value X, whose encoding is the key
/// content.
/// </summary>
private static PrivateKeyInfo BuildDsaPrivateKeyInfo(DSAParameters parameters) {
DsaPrivateKey domain = new DsaPrivateKey();
domain.Generator.Content = EnsurePositiveInteger(parameters.G);
domain.Prime.Content = EnsurePositiveInteger(parameters.P);
domain.Subprime.Content = EnsurePositiveInteger(parameters.Q);
DsaParameters privateValue = new DsaParameters();
privateValue.Content = EnsurePositiveInteger(parameters.X);
PrivateKeyInfo keyInfo = new PrivateKeyInfo();
keyInfo.Version.Value = 0;
keyInfo.Algorithm.Oid.Value = "1.2.840.10040.4.1";
keyInfo.Algorithm.Parameters = domain;
keyInfo.PrivateKey.Content = privateValue.Encode();
keyInfo.Attributes.IsPresent = true;
return keyInfo;
}
/// <summary>
/// Builds PKCS#8 for EC and Edwards keys. An Edwards key stores its private bytes wrapped in an
/// OCTET STRING under the curve's own OID with no parameters. When it has a public key, it switches
/// to version 1 and adds that key as field [1] (tag 129). Other curves use an ECPrivateKey
/// SEQUENCE: version 1, the private scalar padded to the field size, and the public point in [1]
/// (tag 161). That structure goes under id-ecPublicKey, with the curve OID as parameter.
/// </summary>
private static PrivateKeyInfo BuildEcPrivateKeyInfo(EcPublicParams key) {
PrivateKeyInfo keyInfo = new PrivateKeyInfo();
keyInfo.Version.Value = 0;
if (key.IsEdwards()) {
SignatureWriter writer = new SignatureWriter();
writer.WriteOctetString(key.PrivateKey);
keyInfo.PrivateKey.Content = writer.ToArray();
keyInfo.Algorithm.Oid.Value = key.GetCurveOid();
keyInfo.Algorithm.Parameters.IsPresent = false;
keyInfo.Attributes.IsPresent = false;
if (key.HasPublicKey()) {
keyInfo.Version.Value = 1;
SignatureWriter publicWriter = new SignatureWriter();
publicWriter.WritePrimitive(key.PublicKey, 129);
keyInfo.PublicKey = publicWriter.ToArray();
}
}
else {
SignatureWriter ecWriter = new SignatureWriter();
ecWriter.BeginSequence();
ecWriter.WriteInteger(1);
byte[] privateValue = EcPublicParams.PadToLength(key.D, EcPublicParams.GetFieldSize(key.GetCurveId()));
ecWriter.WritePrimitive(privateValue, 4);
byte[] publicPoint = key.GetPublicPoint(false);
ecWriter.BeginContext(161);
ecWriter.WriteBitString(publicPoint, 3);
ecWriter.EndContext();
ecWriter.EndSequence();
keyInfo.PrivateKey.Content = ecWriter.ToArray();
ObjectIdentifier curveOid = new ObjectIdentifier();
curveOid.Value = key.GetCurveOid();
keyInfo.Algorithm.Oid.Value = "1.2.840.10045.2.1";
keyInfo.Algorithm.Parameters = curveOid;
keyInfo.Attributes.IsPresent = true;
}
return keyInfo;
}
/// <summary>
/// Generates a new key pair, builds a certificate for it and returns both as a password-protected
/// PKCS#12 blob.
/// </summary>
public static byte[] CreateEncryptedKeyBlob(string subject, int serialNumber, string password, int validFrom, int validTo, CertificateHandle2 issuer, CertMatch match, ObjectList extensions, int keySize, string signatureAlgorithm, string keyAlgorithm) {
// With no key algorithm given, the issuer's algorithm decides first, then match's, falling back to
// RSA. DSA, EC and EdDSA map to DSA, ECDSA_P256 and Ed25519.
if (StringUtil.IsNullOrEmpty(keyAlgorithm)) {
keyAlgorithm = "RSA";
if (issuer != null && issuer.GetKeyAlgorithm().Equals("X957_DSA")) {
keyAlgorithm = "DSA";
} else if (issuer != null && issuer.GetKeyAlgorithm().Equals("IdEcPublicKey")) {
keyAlgorithm = "ECDSA_P256";
} else if (issuer != null && issuer.GetKeyAlgorithm().Equals("EdDSA")) {
keyAlgorithm = "Ed25519";
} else if (match != null && match.GetKeyAlgorithm().Equals("X957_DSA")) {
keyAlgorithm = "DSA";
} else if (match != null && match.GetKeyAlgorithm().Equals("IdEcPublicKey")) {
keyAlgorithm = "ECDSA_P256";
} else if (match != null && match.GetKeyAlgorithm().Equals("EdDSA")) {
keyAlgorithm = "Ed25519";
}
}
AsymmetricKeyPair keyPair = GenerateKeyPair(keyAlgorithm, keySize);
CertificateStructure certificate = BuildCertificate(keyPair, subject, serialNumber, validFrom, validTo, issuer, extensions, signatureAlgorithm);
return BuildPkcs12Container(certificate, password, keyPair, issuer);
}
/// <summary>
/// Assembles the PKCS#12 file. The private key goes as an encrypted PKCS#8 shrouded key bag inside
/// a plain data content. The certificate and the issuer chain go inside a password-encrypted
/// content. A SHA-1 MAC covers both. The key bag and the new certificate's bag share a localKeyId
/// so readers can pair them.
/// </summary>
public static byte[] BuildPkcs12Container(CertificateStructure certificate, string password, AsymmetricKeyPair keyPair, CertificateHandle2 issuer) {
// The key pair must be RSA, DSA, EC or EdDSA; otherwise keyInfo stays null when Encode is called
// on it below.
PrivateKeyInfo keyInfo = null;
if (keyPair.IsRsa()) {
keyInfo = BuildRsaPrivateKeyInfo(keyPair.GetRsaParameters());
}
else if (keyPair.IsDsa()) {
keyInfo = BuildDsaPrivateKeyInfo(keyPair.GetDsaParameters());
}
else if (keyPair.IsEc() || keyPair.IsEdDsa()) {
keyInfo = BuildEcPrivateKeyInfo(keyPair.IsEc() ? keyPair.GetEcKey() : keyPair.GetEdKey());
}
AlgorithmIdentifier2 pbeParameters = new AlgorithmIdentifier2();
byte[] salt = CipherFactory.RandomBytes(8);
CipherFactory.FillRandom(salt);
pbeParameters.Salt.Content = salt;
// The key is encrypted with pbeWithSHAAnd3-KeyTripleDES-CBC, using 8 random salt bytes and 2000
// iterations.
pbeParameters.Iterations.Value = 2000;
KeyBag keyBag = new KeyBag();
keyBag.Algorithm.Oid.Value = "1.2.840.113549.1.12.1.3";
keyBag.Algorithm.Parameters = pbeParameters;
keyBag.EncryptedData.Content = EncryptWithPbe(keyInfo.Encode(), "1.2.840.113549.1.12.1.3", pbeParameters.Salt.Content, pbeParameters.Iterations.Value, password);
Attribute3 localKeyId = new Attribute3();
localKeyId.Type.Value = "1.2.840.113549.1.9.21";
OctetString keyIdValue = new OctetString();
// The local key id is the bytes of 1 << 24 (16777216). The same attribute object is reused on the
// certificate bag below.
keyIdValue.Content = StringUtil.IntToBytes(1 << 24);
localKeyId.Values.Add(keyIdValue);
Attribute3 friendlyName = new Attribute3();
friendlyName.Type.Value = "1.2.840.113549.1.9.20";
string nameText = "";
System.Random random = new System.Random();
// The friendly name is 18 random decimal digits, stored as a BMPString in UTF-16 big-endian.
for (int digit = 0; digit < 18; digit++) {
nameText += random.Next(0, 9).ToString();
}
Asn1Element nameValue = new Asn1Element();
nameValue.SetTag(30);
nameValue.Content = StringUtil.EncodeString(nameText, "UTF-16BE");
friendlyName.Values.Add(nameValue);
SafeBag2 keyBagEntry = new SafeBag2();
keyBagEntry.BagId.Value = "1.2.840.113549.1.12.10.1.2";
keyBagEntry.BagValue.Inner = keyBag;
keyBagEntry.Attributes.Add(localKeyId);
keyBagEntry.Attributes.Add(friendlyName);
SafeBagList2 keyBags = new SafeBagList2();
keyBags.Add(keyBagEntry);
OctetStringHolder keyBagsData = new OctetStringHolder();
// The key bags are encoded here, before the salt is refilled below. pbeParameters and the salt
// array are shared objects, so encoding after the refill would record the wrong salt for the key
// bag.
keyBagsData.Content = keyBags.Encode();
SafeBagEntry keyContent = new SafeBagEntry();
keyContent.ContentType.Value = "1.2.840.113549.1.7.1";
keyContent.ContentValue.Inner = keyBagsData;
CertificateData certificateData = new CertificateData();
certificateData.Content = certificate.Encode();
SafeBagList2 certificateBags = new SafeBagList2();
AddCertificateBag(certificateBags, localKeyId, certificateData);
if (issuer != null) {
// Chain certificates are added without a localKeyId, so only the new certificate is tied to the
// key.
CertificateHandle2[] chain = issuer.GetChain();
for (int index = 0; index < chain.Length; index++) {
CertificateData chainData = new CertificateData();
chainData.Content = chain[index].GetEncoded();
AddCertificateBag(certificateBags, null, chainData);
}
}
// Fresh salt for the certificate content is written into the same array and pbeParameters object,
// so the iteration count stays 2000.
CipherFactory.FillRandom(salt);
pbeParameters.Salt.Content = salt;
EncryptedDataHolder encryptedData = new EncryptedDataHolder();
encryptedData.Version.Value = 0;
encryptedData.EncryptedContentInfo.ContentType.Value = "1.2.840.113549.1.7.1";
encryptedData.EncryptedContentInfo.Algorithm.Parameters = pbeParameters;
// In FIPS mode the certificates use the same triple-DES PBE as the key; otherwise they use
// pbeWithSHAAnd40BitRC2-CBC.
if (Defaults.FipsMode) {
encryptedData.EncryptedContentInfo.Algorithm.Oid.Value = "1.2.840.113549.1.12.1.3";
encryptedData.EncryptedContentInfo.EncryptedContent.Content = EncryptWithPbe(certificateBags.Encode(), "1.2.840.113549.1.12.1.3", pbeParameters.Salt.Content, pbeParameters.Iterations.Value, password);
}
else {
encryptedData.EncryptedContentInfo.Algorithm.Oid.Value = "1.2.840.113549.1.12.1.6";
encryptedData.EncryptedContentInfo.EncryptedContent.Content = EncryptWithPbe(certificateBags.Encode(), "1.2.840.113549.1.12.1.6", pbeParameters.Salt.Content, pbeParameters.Iterations.Value, password);
}
SafeBagEntry certificateContent = new SafeBagEntry();
certificateContent.ContentType.Value = "1.2.840.113549.1.7.6";
certificateContent.ContentValue.Inner = encryptedData;
BagList contents = new BagList();
contents.Add(keyContent);
contents.Add(certificateContent);
MacData macData = new MacData();
macData.Mac.DigestAlgorithm.Oid.Value = "1.3.14.3.2.26";
macData.Mac.DigestAlgorithm.Parameters.SetPresent(false);
// The MAC gets its own 20-byte random salt. With the iteration count left out, the PKCS#12 default
// of one iteration applies.
salt = new byte[20];
CipherFactory.FillRandom(salt);
macData.MacSalt.Content = salt;
// The MAC covers contents.Encode(), and the same encoding is stored as the authSafe below, so
// contents must not change between the two calls.
macData.Mac.Digest.Content = ComputeMac(contents.Encode(), salt, password);
macData.Iterations.SetPresent(false);
AuthenticatedSafe pfx = new AuthenticatedSafe();
// Version 3 is the PFX version the PKCS#12 standard requires.
pfx.Version.Value = 3;
pfx.AuthSafe.ContentType.Value = "1.2.840.113549.1.7.1";
pfx.AuthSafe.ContentValue.Inner = new OctetString(contents.Encode());
pfx.MacData = macData;
return pfx.Encode();
}
}
}
