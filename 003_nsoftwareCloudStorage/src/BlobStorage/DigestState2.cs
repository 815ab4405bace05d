/*
 * Plain mutable holder with no behavior, made of public byte buffers, 64-bit and 32-bit word
 * arrays, counters and positions. Arrays start null, isFinal starts true and currentIndex starts
 * at -1.
 */
using System;
using System.IO.IsolatedStorage;
using System.Security.Cryptography;

namespace BlobStorage {
	internal sealed class DigestState2 {
		public byte[] input = null;
		public byte[] output = null;
		public byte[] nonce = null;
		public byte[] tag = null;
		public uint counter = 0;
		public int round = 0;
		public bool isFinal = true;
		public UInt64 totalLength = 0;
		public UInt64 bitCount = 0;
		public UInt64[] schedule = null;
		public UInt64[] state = null;
		public byte[] pending = null;
		public uint[] words = null;
		public int position = 0;
		public int currentIndex = -1;
	}
}
