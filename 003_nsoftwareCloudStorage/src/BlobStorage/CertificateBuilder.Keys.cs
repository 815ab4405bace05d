using System;
using System.Collections;
using System.Security.Cryptography;
namespace BlobStorage {
// The members of CertificateBuilder that its pieces call and no piece holds: public key encodings,
// PEM blocks, a request's extensions, new key pairs, signature algorithm names.
internal sealed partial class CertificateBuilder {
// the SubjectPublicKeyInfo of a key
static Asn1Element BuildPublicKeyInfo(AsymmetricKeyPair key) {
Asn1Element info = new Asn1Element();
info.Decode(key.Key.EncodePublicKeyInfo());
return info;
}
// a key read from a SubjectPublicKeyInfo
static void LoadPublicKeyInfo(AsymmetricKeyPair key, Asn1Element info) {
key.LoadDer(info.Encode());
}
// the bytes of the PEM block of a label in text, or null
static byte[] DecodePemBlock(string text, string label) {
string begin = "-----BEGIN " + label + "-----";
string end = "-----END " + label + "-----";
int start = text.IndexOf(begin, StringComparison.Ordinal);
if (start < 0) return null;
int stop = text.IndexOf(end, start, StringComparison.Ordinal);
if (stop < 0) return null;
string body = text.Substring(start + begin.Length, stop - start - begin.Length);
try {
return Convert.FromBase64String(body.Replace("\r", "").Replace("\n", "").Trim());
}
catch (FormatException) {
return null;
}
}
// the PEM blocks of text: their labels, headers (Hashtable) and decoded bodies; false when none
static bool ParsePemBlocks(string text, ObjectList types, ObjectList headers, ObjectList blocks) {
int position = 0;
while (true) {
int start = text.IndexOf("-----BEGIN ", position, StringComparison.Ordinal);
if (start < 0) break;
int labelEnd = text.IndexOf("-----", start + 11, StringComparison.Ordinal);
if (labelEnd < 0) break;
string label = text.Substring(start + 11, labelEnd - start - 11);
string end = "-----END " + label + "-----";
int stop = text.IndexOf(end, labelEnd, StringComparison.Ordinal);
if (stop < 0) break;
string[] lines = text.Substring(labelEnd + 5, stop - labelEnd - 5).Replace("\r", "").Split('\n');
Hashtable header = new Hashtable();
System.Text.StringBuilder body = new System.Text.StringBuilder();
foreach (string line in lines) {
int colon = line.IndexOf(':');
if (colon > 0 && body.Length == 0) header[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
else body.Append(line.Trim());
}
try {
blocks.Add(Convert.FromBase64String(body.ToString()));
}
catch (FormatException) {
return false;
}
types.Add(label);
headers.Add(header);
position = stop + end.Length;
}
return types.Count > 0;
}
// the encoded Extensions of a request's extensionRequest attribute, or null
static byte[] GetExtensionRequest(RequestAttributes attributes) {
for (int index = 0; index < attributes.Values.Count; index++) {
Attribute3 attribute = attributes.Values[index] as Attribute3;
if (attribute != null && attribute.Type.Value.Equals("1.2.840.113549.1.9.14") && attribute.Values.Count > 0) {
return attribute.Values.U(0).Encode();
}
}
return null;
}
// the extensions (CustomExtension items) of an encoded Extensions
static ObjectList ParseExtensions(byte[] encoded) {
ObjectList result = new ObjectList();
if (encoded == null) return result;
ExtensionList list = new ExtensionList();
list.Decode(encoded);
ObjectList2 entries = list.Entries;
for (int index = 0; index < entries.Count; index++) {
Extension entry = (Extension) entries[index];
result.Add(new CustomExtension(entry.ExtnId.Value, entry.ExtnValue.Data, entry.Critical.Value));
}
return result;
}
// a new key pair: RSA, DSA, ECDSA_P256/P384/P521, Ed25519 or Ed448
public static AsymmetricKeyPair GenerateKeyPair(string algorithm, int keySize) {
AsymmetricKeyPair pair = new AsymmetricKeyPair();
string name = (algorithm ?? "RSA").ToUpperInvariant();
if (name.Equals("RSA") || name.Length == 0) {
using (RSA rsa = RSA.Create()) {
rsa.KeySize = keySize > 0 ? keySize : 2048;
pair.Key.SetRsa(rsa.ExportParameters(true), true);
}
}
else if (name.Equals("DSA")) {
using (DSACryptoServiceProvider dsa = new DSACryptoServiceProvider(keySize > 0 ? keySize : 1024)) {
pair.Key.SetDsa(dsa.ExportParameters(true), true);
}
}
else {
int curve = name.Equals("ECDSA_P256") ? 0 : name.Equals("ECDSA_P384") ? 1 : name.Equals("ECDSA_P521") ? 2 : name.Equals("ED25519") ? 3 : name.Equals("ED448") ? 4 : -1;
if (curve < 0) throw new MailException(202, "Unsupported key algorithm: " + algorithm);
pair.Key.SetCurveKey(EdKeyParameters.Generate(curve), true);
}
return pair;
}
// the name of a signature algorithm OID
static string GetAlgorithmName(string oid) {
switch (oid) {
case "1.2.840.113549.1.1.2": return "RSA_MD2RSA";
case "1.2.840.113549.1.1.11": return "RSA_SHA256RSA";
case "1.2.840.113549.1.1.12": return "RSA_SHA384RSA";
case "1.2.840.113549.1.1.13": return "RSA_SHA512RSA";
case "1.2.840.113549.1.1.14": return "RSA_SHA224RSA";
case "2.16.840.1.101.3.4.3.2": return "dsa-with-sha256";
}
return oid;
}
// reads a key (PEM text or base64 of its PKCS#8, PKCS#1 or SubjectPublicKeyInfo encoding) into key
public static void YH(AsymmetricKeyPair key, string text) {
CertificateHelper.aX(key.Key, text);
}
// the index of the first certificate (ChainLink, Certificate2) of the list whose subject matches, or -1
public static int bK(ObjectList certificates, string subject) {
for (int index = 0; index < certificates.Count; index++) {
object item = certificates[index];
ChainLink link = item is Certificate2 ? ((Certificate2) item).M : item as ChainLink;
if (link != null && CertificateHelper.SubjectMatches(link.Subject, subject)) return index;
}
return -1;
}
// ---- the key formats the key store reads (ParseInputData)
// the key as PEM text (PKCS#8 PRIVATE KEY, or PUBLIC KEY)
static string RU(AsymmetricKeyPair key) {
return key.Key.ExportPem();
}
// a public key from PEM text (PUBLIC KEY, RSA PUBLIC KEY)
static void Yc(AsymmetricKeyPair key, string text) {
CertificateHelper.aX(key.Key, text);
}
// a PKCS#1 / SEC1 private key: 1 RSA, 2 DSA, 3 EC
static void J(AsymmetricKeyPair key, int type, byte[] body) {
key.Key.LoadTypedPrivateKey(type, body);
}
// a PKCS#8 private key, encrypted or not
static void P(AsymmetricKeyPair key, byte[] body, bool publicOnly, bool encrypted, string password) {
if (encrypted) key.Key.LoadEncryptedPrivateKeyInfo(body, password);
else key.LoadDer(body);
}
// an SSH public key blob (SSH2 PUBLIC KEY body, or the raw blob)
static void YQ(AsymmetricKeyPair key, byte[] blob) {
key.Key.LoadSshPublicKey(blob);
}
// an OpenSSH public key line: type, base64 blob, comment
static void Yd(AsymmetricKeyPair key, string line) {
string[] parts = line.Trim().Split(' ');
if (parts.Length < 2 || !parts[0].StartsWith("ssh-", StringComparison.Ordinal) && !parts[0].StartsWith("ecdsa-", StringComparison.Ordinal)) throw new MailException(500, "Not an OpenSSH public key.");
key.Key.LoadSshPublicKey(Convert.FromBase64String(parts[1]));
}
// a JSON web key
static void Yw(AsymmetricKeyPair key, string text) {
key.Key.LoadJwk(text);
}
// the certificates (X509Certificate elements) and keys (RSAKeyValue, DSAKeyValue) of XML text
static void E(string text, ObjectList certificates, ObjectList keys) {
int found = 0;
foreach (System.Text.RegularExpressions.Match match in System.Text.RegularExpressions.Regex.Matches(text, "<X509Certificate>([^<]*)</X509Certificate>")) {
certificates.Add(new Certificate2(Convert.FromBase64String(match.Groups[1].Value.Trim())));
found++;
}
foreach (System.Text.RegularExpressions.Match match in System.Text.RegularExpressions.Regex.Matches(text, "<(RSA|DSA)KeyValue>.*?</(RSA|DSA)KeyValue>", System.Text.RegularExpressions.RegexOptions.Singleline)) {
AsymmetricKeyPair key = new AsymmetricKeyPair();
key.Key.LoadXmlKey(match.Value);
keys.Add(key);
found++;
}
if (found == 0) throw new MailException(500, "No XML certificate or key found.");
}
// a PuTTY private key file (PPK version 2, unencrypted or aes256-cbc), its MAC checked
static void r(AsymmetricKeyPair key, string text, string password) {
string[] lines = text.Replace("\r\n", "\n").Replace("\r", "\n").Split('\n');
Hashtable fields = new Hashtable();
string publicText = "", privateText = "";
for (int index = 0; index < lines.Length; index++) {
int colon = lines[index].IndexOf(": ", StringComparison.Ordinal);
if (colon < 0) continue;
string name = lines[index].Substring(0, colon);
string value = lines[index].Substring(colon + 2).Trim();
fields[name] = value;
if (name.Equals("Public-Lines") || name.Equals("Private-Lines")) {
int count = int.Parse(value);
System.Text.StringBuilder body = new System.Text.StringBuilder();
for (int line = 0; line < count; line++) body.Append(lines[index + 1 + line].Trim());
if (name.Equals("Public-Lines")) publicText = body.ToString(); else privateText = body.ToString();
index += count;
}
}
if (fields["PuTTY-User-Key-File-3"] != null) throw new MailException(271, CertStoreErrorMessage.Replace(" in FIPS compliance mode", ""));
string algorithm = (string) fields["PuTTY-User-Key-File-2"];
if (algorithm == null) throw new MailException(500, "Not a PuTTY key file.");
string encryption = (string) fields["Encryption"] ?? "none";
string comment = (string) fields["Comment"] ?? "";
byte[] publicBlob = Convert.FromBase64String(publicText);
byte[] privateBlob = Convert.FromBase64String(privateText);
if (encryption.Equals("aes256-cbc")) privateBlob = DecryptAes256Blob(privateBlob, null, password, encryption);
else if (!encryption.Equals("none")) throw new MailException(271, "Cannot open certificate store: Unknown algorithm identifer \"" + encryption + "\".");
System.IO.MemoryStream macData = new System.IO.MemoryStream();
foreach (byte[] part in new byte[][] { System.Text.Encoding.ASCII.GetBytes(algorithm), System.Text.Encoding.ASCII.GetBytes(encryption), System.Text.Encoding.UTF8.GetBytes(comment), publicBlob, privateBlob }) {
macData.Write(StringUtil.IntToBytes(part.Length), 0, 4);
macData.Write(part, 0, part.Length);
}
byte[] macKey = SHA1.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes("putty-private-key-file-mac-key" + (encryption.Equals("none") ? "" : password)));
string mac = StringUtil.ToHexString(new HMACSHA1(macKey).ComputeHash(macData.ToArray()));
if (!StringUtil.EqualsIgnoreCase(mac, (string) fields["Private-MAC"] ?? "")) throw new MailException(271, LastError);
key.Key.LoadSshPublicKey(publicBlob);
key.Key.LoadPuttyPrivate(privateBlob);
}
// an OpenSSH private key (openssh-key-v1, not encrypted)
static void m(AsymmetricKeyPair key, byte[] body, string password) {
key.Key.LoadOpenSshPrivateKey(body);
}
// an SSH2 (RFC 4716 / ssh.com) encrypted private key: the 3DES-CBC key of its passphrase is not derived here
static void y(AsymmetricKeyPair key, byte[] body, string password) {
throw new MailException(271, "Cannot open certificate store: SSH2 encrypted private keys are not supported.");
}
// the PEM blocks of text
static bool T(string text, ObjectList tags, ObjectList headers, ObjectList bodies) {
return ParsePemBlocks(text, tags, headers, bodies);
}
// the position of the first character at or after pos that is not white space
static int bY(string text, int pos) {
while (pos < text.Length && char.IsWhiteSpace(text[pos])) pos++;
return pos;
}
// the line of text at pos in line[0]; the position after it
static int z(string text, int pos, string[] line) {
int end = text.IndexOf('\n', pos);
if (end < 0) end = text.Length;
line[0] = text.Substring(pos, end - pos).TrimEnd('\r');
return end < text.Length ? end + 1 : end;
}
// the contents of a file
public static byte[] Rp(string path) {
return ReadAllFileBytes(path);
}
// equal byte arrays
public static bool Yz(byte[] first, byte[] second) {
if (first == null || second == null || first.Length != second.Length) return first == second;
for (int index = 0; index < first.Length; index++) if (first[index] != second[index]) return false;
return true;
}
}
}
