/*
 * Holds mutable working state for a block or digest computation as public fields that callers read
 * and write directly.
 */
using System;

namespace BlobStorage
{

	internal sealed class DigestState
	{
		public DigestState()
		{
		}
		
		public byte[] inputBlock = null;
		public byte[] outputBlock = null;
		public byte[] keystream = null;
		public byte[] buffer = null;
		public UInt32 round = 0;
		public int position = 0;
		public bool isFinal = true;
		public UInt64 length = 0;
		public UInt64 bitCount = 0;
		public UInt64[] wordState = null;
		public UInt64[] wordBuffer = null;
		public byte[] mac = null;
		public UInt32[] subKeys = null;
		public int index = 0;
        /// <summary>
        /// Starts at -1, unlike the other counters, which start at 0.
        /// </summary>
        public int offset = -1;
    }

}
