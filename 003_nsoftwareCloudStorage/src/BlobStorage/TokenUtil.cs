/*
 * Static helpers: a serialized blob of a flag, a string, two byte arrays and a clock value, a
 * non-cryptographic random int, and uppercase hex encoding.
 */
using System;

namespace BlobStorage
{
	internal sealed class TokenUtil
	{
		public static byte[] BuildSignedBlob(bool c, string d, byte[] e, byte[] f)
		{
			SignatureWriter q;
	
			q = new SignatureWriter();
	
			q.U(c?1:0);
			q.J(StringUtil.Pd(d));
			q.J(e);
			q.J(f);
			q.o(Clock.a());
	
			return q.Tm();
		}

		public static int RandomInt(int c)
		{
			// non-crytographic random number.
	    return random.Next(0, c);
		}
	
		public static string ToHex(byte[] c)
		{
		    int d;
	    	char[] e;
	
		    d = 0;
	    	e = new char[c.Length * 2]; // allocate that much char space
	
		    foreach(byte f in c)
	    	{
	    	    int i = f & 0xff;
	    
	    	    // Two uppercase digits per byte, high nibble first, so 0x3A gives "3A".
	    	    e[d++] = HexDigits[i >> 4];
	    	    e[d++] = HexDigits[i & 0x0f];
	    	}
	
	    	return new string(e);
		}

		private static char[] HexDigits = "0123456789ABCDEF".ToCharArray();
		private static System.Random random = new System.Random();
	}
}
