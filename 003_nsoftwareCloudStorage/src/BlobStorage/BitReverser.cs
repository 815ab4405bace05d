/*
 * Reverses the low 16 bits of a value through a table of 4-bit reversals that is built once when
 * the class loads.
 */
using BlobStorage;
#pragma warning disable 219
#pragma warning disable 162
#pragma warning disable 168
#pragma warning disable 109
#pragma warning disable 108
namespace BlobStorage {
internal sealed class BitReverser
{
private static byte[] reversed;
static BitReverser() {
    reversed = new byte[16];
    reversed[0] = 0;
    reversed[1] = 8;
    reversed[2] = 4;
    reversed[3] = 12;
    // Offsetting seeds 0-3 by 2, 1 or 3 reverses i+4, i+8 and i+12, so 5 (0101) gets 8+2 = 10
    // (1010).
    for (int index = 0; index < 4; index++) {
        reversed[4 + index] = (byte)(reversed[index] + 2 & 15);
        reversed[8 + index] = (byte)(reversed[index] + 1 & 15);
        reversed[12 + index] = (byte)(reversed[index] + 3 & 15);
    } // for
} // BitReverser

	
public static short ReverseNibbles(int value) {
// Each nibble is reversed and placed in the mirrored slot, so 0x0001 gives 0x8000.
return (short)(reversed[value & 15] << 12
| reversed[(value >> 4) & 15] << 8
| reversed[(value >> 8) & 15] << 4
| reversed[(value >> 12)] & 15);
} // ReverseNibbles
} // class BitReverser
} // package
