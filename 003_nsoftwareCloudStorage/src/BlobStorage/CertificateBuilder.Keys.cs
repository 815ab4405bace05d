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
ObjectList2 entries = list.c();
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
pair.Key.SetCurveKey(EdKeyParameters.Bc(curve), true);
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
}
}
