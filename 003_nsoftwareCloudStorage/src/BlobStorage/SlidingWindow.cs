/*
 * Keeps a power-of-two circular byte buffer: WriteByte and CopyMatch append at position, ReadFrom
 * fills from a ByteSource, and CopyOut drains the oldest pending bytes, with count tracking the
 * bytes not yet drained.
 */
using System;
using BlobStorage;
#pragma warning disable 219
#pragma warning disable 162
#pragma warning disable 168
#pragma warning disable 109
#pragma warning disable 108
namespace BlobStorage {
internal sealed class SlidingWindow
{
private int size;
private int mask;
private byte[] buffer;
private int count;
private int position;
public SlidingWindow(int windowSize) {
this.size = windowSize;
mask = windowSize - 1;
buffer = new byte[windowSize];
} // ctor

public void WriteByte(int value) {
count++;
buffer[position++] = (byte)value;
position &= mask;
} // WriteByte
private void CopyWrapped(int source, int length, int distance) {
for (int i = 0; i < length; i++) {
buffer[position++] = buffer[source++];
position &= mask;
source &= mask;
}
} // CopyWrapped
public void CopyMatch(int length, int distance) {
count += length;
// Wraps backwards, so position 5 and distance 10 in a 16-byte window give source (5 - 10) & 15 =
// 11.
int source = position - distance & mask;
int limit = size - length;
if ((source > limit)  || !(position < limit)) {
this.CopyWrapped(source, length, distance);
} else if (!(length > distance)) {
Array.Copy(buffer, source, buffer, position, length);
position += length;
} else {
// When length exceeds distance, the source overlaps the bytes being written, so this forward byte
// loop repeats them: distance 1 and length 4 writes one byte four times.
for (int i = 0; i < length; i++) {
buffer[position++] = buffer[source + i];
}
}
} // CopyMatch
public int ReadFrom(ByteSource source, int length) {
if ((size - count) < length) {
length = size - count;
} // if
if (source.c() < length) {
length = source.c();
} // if
int read;
int tail = size - position;
if (length > tail) {
read = source.a(buffer, position, tail);
// The part at index 0 is read only if the tail was filled completely.
if (read == tail) {
read += source.a(buffer, 0, length - tail);
} // if
} else {
read = source.a(buffer, position, length);
}
position = position + read & mask;
count += read;
return read;
} // ReadFrom
public int FreeSpace() {
return size - count;
} // FreeSpace
public int BytesAvailable() {
return count;
} // BytesAvailable
public int CopyOut(byte[] output, int offset, int length) {
int end = position;
if (length > count) {
length = count;
} else {
// end is where the oldest length pending bytes stop; if they wrapped past index 0, the part at the
// buffer's end is copied first.
end = position - count + length & mask;
}
int copied = length;
int wrapped = length - end;
if (wrapped > 0) {
Array.Copy(buffer, size - wrapped, output, offset, wrapped);
offset += wrapped;
length = end;
}
Array.Copy(buffer, end - length, output, offset, length);
count -= copied;
if (count < 0) {
throw new MailException(199, "window not filled");
}
return copied;
} // CopyOut
} // class SlidingWindow
} // package
