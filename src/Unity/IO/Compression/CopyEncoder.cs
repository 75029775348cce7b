using System;

namespace Unity.IO.Compression
{
	/// <summary>
	/// Writes stored (uncompressed) deflate blocks: a 3-bit header, byte alignment, LEN and NLEN,
	/// then the raw bytes.
	/// </summary>
	internal class CopyEncoder
	{
		private const int PaddingSize = 5;
		private const int MaxUncompressedBlockSize = 65536;
		// constructor
		public CopyEncoder()
		{ }

		// Puts data into the block until it is full.
		public void GetBlock(DeflateInput input, OutputBuffer output, bool isFinal) {
			int copyLength = 0;
			if (input != null) {
				// Room is left for the header bits still pending in the bit buffer and for the
				// padding, so the block fits in the free space.
				copyLength = Math.Min(input.Count, output.FreeBytes - PaddingSize - output.BitsInBuffer);
				// LEN is 16 bits; this cap keeps copyLength at most 65531 before the UInt16 cast.
				if (copyLength > MaxUncompressedBlockSize-PaddingSize)
                    copyLength = MaxUncompressedBlockSize-PaddingSize;
			}
			// output header, | Output stream pointer < blockStart > <isFinal bit> | 00 = store | 0 | ... |
			if (isFinal)
				output.WriteBits(3, 1); // BFINAL = true
			else
				output.WriteBits(3, 0); // BFINAL = false

			// Aligns to a byte boundary so LEN starts on a whole byte.
			output.FlushBits(); // Flush the bit buffer
			WriteLenNLen((UInt16)copyLength, output);
			if (input != null && copyLength > 0) {
				//Uncompressed data must be stored easily accessible by the decompressor, which means starting at a byte boundary so that the data can simply be copied into the output.
				output.WriteBytes(input.Buffer, input.StartIndex, copyLength);
				input.ConsumeBytes(copyLength);
            }
		}

		private void WriteLenNLen(UInt16 len, OutputBuffer output){
			output.WriteUInt16(len);
			// NLEN is the one's complement of LEN, e.g. LEN 5 gives NLEN 0xFFFA.
			UInt16 notLen = (UInt16) ~len;
			output.WriteUInt16(notLen);
		}
	}

}
