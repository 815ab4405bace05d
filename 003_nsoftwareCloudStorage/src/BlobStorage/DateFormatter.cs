/*
 * Holds the separate fields of one date and time and writes them into a TextBuffer3 according to a
 * letter pattern. A constructor or SetFromUnixMilliseconds fills the fields and the UTC offset,
 * and Format then walks the pattern, groups each run of a repeated letter, and turns that run into
 * a padded number or an entry from one of the name tables. Text between single quotes is copied as
 * is, and any other character is repeated as often as it occurred. Format's return value stays
 * zero.
 */
using System;
using BlobStorage;
#pragma warning disable 219
#pragma warning disable 162
#pragma warning disable 168
#pragma warning disable 109
#pragma warning disable 108
namespace BlobStorage {
/// <summary>
/// Format date and time
/// </summary>
internal sealed class DateFormatter
{
/// <summary>
/// These stay zero when the constructor receives the Unset sentinel, because only SetFrom assigns
/// them.
/// </summary>
private int year = 0;
private int month = 0;
private int day = 0;
private int dayOfWeek = 0;

private int hour = 0;
private int minute = 0;
private int second = 0;
private int millisecond = 0;
private bool isAm = true;
/// <summary>
/// The hour and minute parts of one local offset TimeSpan, kept apart so 'G' can print both; for an
/// offset of -5:30 they are -5 and -30.
/// </summary>
private int utcOffset = 0;
private int utcOffsetMinutes = 0;

public DateFormatter() : this(false) {
} // ctor
private bool IsUnset(DateTime date) {
	return date == Unset;
} // IsUnset
public int GetUtcOffsetHours(DateTime date) {
	TimeZone zone = TimeZone.CurrentTimeZone;
	return zone.GetUtcOffset(IsUnset(date) ? DateTime.Now : date).Hours;
} // GetUtcOffsetHours
/// <summary>
/// With useNow false the Unset sentinel is passed, so the date fields stay zero while the offset is
/// still taken from the current time.
/// </summary>
public DateFormatter(bool useNow) : this(useNow ? DateTime.Now : Unset) {
} // ctor

public DateFormatter(DateTime date) {
	utcOffset = this.GetUtcOffsetHours(date);
	utcOffsetMinutes = TimeZone.CurrentTimeZone.GetUtcOffset(IsUnset(date) ? DateTime.Now : date).Minutes;
	if (!this.IsUnset(date)) {
	this.SetFrom(date);
	}
} // ctor
private void SetFrom(DateTime date) {
	this.year = date.Year;
	this.month = date.Month;
	this.day = date.Day;
	this.dayOfWeek = (int)date.DayOfWeek;
	isAm = (date.Hour < 12);
	hour = date.Hour;
	minute = date.Minute;
	second = date.Second;
	this.millisecond = date.Millisecond;
} // SetFrom
/// <summary>
/// Counts milliseconds from the Unix epoch in UTC, so both offsets are zeroed first; 86400000 gives
/// 1970-01-02 00:00, a Friday (dayOfWeek 5).
/// </summary>
public void SetFromUnixMilliseconds(long milliseconds) {
utcOffset = 0;
utcOffsetMinutes = 0;
this.SetFrom(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds((double)(milliseconds)));
} // SetFromUnixMilliseconds
/// <summary>
/// Maps hours 0–23 to 0–11 and refreshes isAm; Format prints 0 as 12, so hour 13 becomes 1 PM and
/// hour 0 becomes 12 AM.
/// </summary>
public int To12Hour() {
isAm = hour < 12;
return hour - (isAm ? 0 : 12);
} // To12Hour
/// <summary>
/// Index is offset plus 12, so -12 reads entry 0 and +12 reads entry 24; offsets above 12 return an
/// empty string.
/// </summary>
public string ZoneName() {
if (utcOffset > 12) {
return "";
}
return zoneNames[utcOffset + 12];
} // ZoneName
public int Format(TextBuffer3 output, string pattern) {
int result = 0;
int hour12 = 0;
int offset = 0;
TextBuffer3 format = new TextBuffer3();
format.m(pattern);
for (int position = 0; position < format.H(); position++) {
int repeat = 1;
char letter = format.Tl(position);
// Consumes the whole run of one letter, leaving position on its last character and repeat holding
// its length.
while ((position + 1 < format.H()) && (format.Tl(position + 1) == letter)) {
	position++;
	repeat++;
} // while

switch (letter) {
case 'Y':
case 'y':
// One to three letters request width 2 and four or more width 4; AppendPadded sets truncate, so a
// year with more digits than the width has the excess count passed to digits.TW.
switch (repeat) {
case 1:
case 2:
case 3:
this.AppendPadded(output, this.year, Min(repeat, 2), '0');
break;
default:
this.AppendPadded(output, this.year, Min(repeat, 4), '0');
break;
} // switch
break;
case 'M':
// One or two letters print the number, three the short name and four or more the full name; month
// - 1 turns the 1-based month into a table index.
switch (repeat) {
case 1:
case 2:
this.AppendPadded(output, this.month, Min(repeat, 2), '0');
break;
case 3:
output.a(shortMonths[this.month - 1]);
break;
default:
output.a(months[this.month - 1]);
break;
} // switch
break;
case 'd':
this.AppendNumber(output, this.day, Min(repeat, 2), '0', false);
break;
case 'D':
switch (repeat) {
case 1:
output.a(twoLetterDays[this.dayOfWeek]);
break;
case 2:
output.a(shortDays[this.dayOfWeek]);
break;
default:
output.a(dayNames[this.dayOfWeek]);
break;
} // switch
break;
case 'h':
hour12 = To12Hour();
if (hour12 == 0) this.AppendNumber(output, 12, Min(repeat, 2), '0', false);
else this.AppendNumber(output, hour12, Min(repeat, 2), '0', false);
break;
case 'A':
case 'a':
switch (repeat) {
case 1:
output.a(isAm ? "A" : "P");
break;
default:
output.a(isAm ? "AM" : "PM");
break;
} // switch
break;
case 'H':
this.AppendNumber(output, hour, Min(repeat, 2), '0', false);
break;
case 'm':
this.AppendNumber(output, minute, Min(repeat, 2), '0', false);
break;
case 's':
this.AppendNumber(output, second, Min(repeat, 2), '0', false);
break;
case 'x':
this.AppendNumber(output, this.millisecond, 3, '0', false);
break;
// The sign is '-' if either offset part is negative, and three or more letters append the minutes;
// an offset of -5:30 with "GGG" gives "-0530".
case 'G':
offset = utcOffset;
if (offset < 0 || utcOffsetMinutes < 0) {
output.W('-');
offset = -offset;
} else {
output.W('+');
}
this.AppendNumber(output, offset, Min(repeat, 2), '0', false);
if (repeat > 2) this.AppendNumber(output, Math.Abs(utcOffsetMinutes), 2, '0', false);
break;
case 'Z':
output.a(this.ZoneName());
break;
// Skips the opening quote and copies up to the closing one, leaving position on it for the loop's
// increment; an unclosed quote copies to the end.
case '\'':
position++;
for (; position < format.H(); position++) {
letter = format.Tl(position);
if (!(letter == '\'')) {
output.W(letter);
} else {
break;
}
}
break;
default:
while (repeat-- > 0) {
output.W(letter);
}
break;
} // switch
} // for

return result;
} // Format
private static int Min(int value, int limit) {
return value <= limit ? value : limit;
} // Min
private int AppendPadded(TextBuffer3 output, int number, int width, char padding) {
return this.AppendNumber(output, number, width, padding, true);
} // AppendPadded
/// <summary>
/// A negative number writes '-' first and then its magnitude, and padding is counted against the
/// digits only.
/// </summary>
private int AppendNumber(TextBuffer3 output, int number, int width, char padding, bool truncate) {
TextBuffer3 digits = new TextBuffer3();
if (number < 0) {
output.a("-");
number = -number;
} // if
digits.r(number);
for (int index = 0; index < width - digits.H(); index++) {
output.W(padding);
} // for
if (truncate && width < digits.H()) {
digits.TW(digits.H() - width);
}
return output.a(digits.T());
} // AppendNumber
private static string[] zoneNames = {
"IDLW", /* -12 */
"NT ", /* -11 */
"AHST", /* -10 */
"YST", /*  -9 */
"PST", /*  -8 */
"MST", /*  -7 */
"CST", /*  -6 */
"EST", /*  -5 */
"EDT", /*  -4 */
"",
"AT ",
"WAT",
"GMT",
"CET",
"EET",
"BT ", /* +3 */
"",
"",
"",
"",
"CCT",
"JST", /*  +9 */
"GST", /* +10 */
"",
"IDLE" /* +12 */
};
private static string[] shortMonths = {
"Jan", 
"Feb",
"Mar",
"Apr", 
"May",
"Jun",
"Jul",
"Aug",
"Sep", 
"Oct",
"Nov",
"Dec"
}; /* months */
private static string[] months = {
"January", 
"February",
"March",
"April", 
"May",
"June",
"July",
"August",
"September", 
"October",
"November",
"December"
}; /* months */
private static string[] twoLetterDays = {
"Su",  /* Sunday */
"Mo", /* Monday */
"Tu", /* Tuesday */
"We", /* Wednesday */
"Th", /* Thursday */
"Fr", /* Friday */
"Sa"  /* Saturday */
}; /* weekdays */
private static string[] shortDays = {
"Sun",  /* Sunday */
"Mon", /* Monday */
"Tue", /* Tuesday */
"Wed", /* Wednesday */
"Thu", /* Thursday */
"Fri", /* Friday */
"Sat"  /* Saturday */
}; /* weekdays */
private static string[] dayNames = {
"Sunday",  /* Sunday */
"Monday", /* Monday */
"Tuesday", /* Tuesday */
"Wednesday", /* Wednesday */
"Thursday", /* Thursday */
"Friday", /* Friday */
"Saturday"  /* Saturday */
}; /* weekdays */
/// <summary>
/// A DateTime of zero ticks, used as the marker for no date given.
/// </summary>
private static DateTime Unset = new DateTime(0);
} // class DateFormatter
} // package
