using System;
using BlobStorage;
#pragma warning disable 219
#pragma warning disable 162
#pragma warning disable 168
#pragma warning disable 109
#pragma warning disable 108
namespace BlobStorage {
/// <summary>
/// Parameter - holds a parameter name/value pair.
/// </summary>
internal sealed class ConfigEntry2
{
private string key = "";
private string value = "";
private bool keyOnly = false;
private int index = -1;
private string indexText = "";

/// <summary>
/// Creates an entry from a name/value pair.
/// </summary>
/// <param name="text">the parameter name/value pair.</param>
/// <exception cref="MailException">If parsing the parameter fails.</exception>
public ConfigEntry2(string text) : this(text, false) {
} // ctor

/// <summary>
/// Creates an entry from a name/value pair.
/// </summary>
/// <param name="text">the parameter name/value pair.</param>
/// <param name="unescape">True if the value should be unescaped</param>
/// <exception cref="MailException">If parsing the parameter fails.</exception>
public ConfigEntry2(string text, bool unescape) {
if (text == null || text.Length == 0) {
return;
}
int separator = text.IndexOf("=", StringComparison.Ordinal);
if (separator == -1) {
keyOnly = true;
key = text.Trim();
} else {
key = ByteSlicer.Slice(text, 0, separator).Trim();
if (separator < text.Length - 1) {
value = ByteSlicer.SubstringFrom(text, separator + 1).Trim();
}
if (value.StartsWith("\"", StringComparison.Ordinal)) {
int end = value.Length;
if (value[end-1] == '"') {
	end--;
}
value = ByteSlicer.Slice(value, 1, end); // remove quotes
if (unescape) { // unescape
HeaderWriter builder = new HeaderWriter();
for (int i = 0; i < value.Length; i++) {
if (value[i] == '\\' && i + 1 < value.Length) {
i++;
if (value[i] == 'r') {
builder.pq('\r');
} else if (value[i] == 'n') {
builder.pq('\n');
} else if (value[i] == 't') {
builder.pq('\t');
} else {
builder.pq(value[i]);
}
} else {
builder.pq(value[i]);
}
}
value = builder.I();
}
} // if quotes
} // if =
separator = key.IndexOf("[", StringComparison.Ordinal); // custom tags
if (separator != -1) {
int close = key.IndexOf("]", separator, StringComparison.Ordinal);
if (close < 0) {
close = key.Length;
}
if (close != separator) { // found custom tag
indexText = ByteSlicer.Slice(key, separator + 1, close).Trim();
} // found custom tag
key = ByteSlicer.Slice(key, 0, separator) + (close == key.Length ? "" : ByteSlicer.SubstringFrom(key, close + 1));
} // end [
} // ctor

public int ParsedIndex() {
if (index < 0) {
try {
index = int.Parse(indexText);
} catch (Exception) {
}
}
return index;
} // ParsedIndex
public string GetIndexText() {
return indexText;
} // GetIndexText
public bool IsKeyOnly() {
return keyOnly;
} // IsKeyOnly
public bool MatchesKey(string name) {
return StringUtil.Xd(key, name);
} // MatchesKey
public string Key() {
return key;
} // Key
public string RawValue() {
return value;
} // RawValue
public string Value() {
return value;
} // Value
public bool AsBool() {
string text = value.ToLower(System.Globalization.CultureInfo.InvariantCulture).Trim();
if (text.Equals("1") || text.Equals("yes") || text.Equals("true")) {
return true;
} else if (text.Equals("0") || text.Equals("no") || text.Equals("false")) {
return false;
}
throw new MailException(202, "Error parsing boolean value \"" + key + "\": [" + value + "]");
} // AsBool
public int AsInt() {
string text = value.ToLower(System.Globalization.CultureInfo.InvariantCulture).Trim();
if (text.Equals("1") || text.Equals("yes") || text.Equals("true")) {
return 1;
} else if (text.Equals("0") || text.Equals("no") || text.Equals("false")) {
return 0;
}
try {
if (text.StartsWith("0x", StringComparison.Ordinal)) {
return (int)ByteSlicer.ParseHex(ByteSlicer.SubstringFrom(text, 2));
}
return int.Parse(text);
} catch (Exception) {
throw new MailException(202, "Error parsing integer value \"" + key + "\": [" + value + "]");
}
} // AsInt
public long AsLong() {
string text = value.ToLower(System.Globalization.CultureInfo.InvariantCulture).Trim();
try {
if (text.StartsWith("0x", StringComparison.Ordinal)) {
return ByteSlicer.ParseHex(ByteSlicer.SubstringFrom(text, 2));
}
return long.Parse(text);
} catch (Exception) {
throw new MailException(202, "Error parsing long value \"" + key + "\": [" + value + "]");
}
} // AsLong
// the short names HttpClientSession's option handler (HttpClientSession.Options.cs) calls: the key matched, a get, the value as bool, text, int, long
public bool T(string name) { return MatchesKey(name); }
public bool y() { return IsKeyOnly(); }
public bool n() { return AsBool(); }
public string Q() { return Value(); }
public string G() { return RawValue(); }
public int D() { return AsInt(); }
public long I() { return AsLong(); }
} // class ConfigEntry2
} // package
