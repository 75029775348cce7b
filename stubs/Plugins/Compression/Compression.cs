// Stand-in for the rest of the Unity.IO.Compression library (GZipStream, CompressionMode, DeflateInput, OutputBuffer) around src's CopyEncoder.cs; GZip handed on to System.IO.Compression.
using System;
using System.IO;

namespace Unity.IO.Compression
{
	public enum CompressionMode { Decompress = 0, Compress = 1 }

	public class GZipStream : Stream
	{
		readonly System.IO.Compression.GZipStream inner;

		public GZipStream(Stream stream, CompressionMode mode) : this(stream, mode, false) { }
		public GZipStream(Stream stream, CompressionMode mode, bool leaveOpen)
		{
			// Any mode other than Compress decompresses here. The library rejects values outside
			// the enum.
			inner = new System.IO.Compression.GZipStream(stream, mode == CompressionMode.Compress ? System.IO.Compression.CompressionMode.Compress : System.IO.Compression.CompressionMode.Decompress, leaveOpen);
		}

		public override bool CanRead => inner.CanRead;
		public override bool CanWrite => inner.CanWrite;
		public override bool CanSeek => false;
		public override long Length => throw new NotSupportedException();
		public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
		public override void Flush() => inner.Flush();
		public override int Read(byte[] array, int offset, int count) => inner.Read(array, offset, count);
		public override void Write(byte[] array, int offset, int count) => inner.Write(array, offset, count);
		public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
		public override void SetLength(long value) => throw new NotSupportedException();

		protected override void Dispose(bool disposing)
		{
			if (disposing) inner.Dispose();
			base.Dispose(disposing);
		}
	}

	// the bytes waiting to be encoded: Buffer[StartIndex .. StartIndex + Count)
	public class DeflateInput
	{
		public byte[] Buffer { get; set; }
		public int Count { get; set; }
		public int StartIndex { get; set; }

		public void ConsumeBytes(int n)
		{
			StartIndex += n;
			Count -= n;
		}
	}

	// writes bits least significant first, then whole bytes, into the array given by UpdateBuffer
	public class OutputBuffer
	{
		byte[] output;
		int position;
		uint bitBuffer;
		int bitCount;

		public void UpdateBuffer(byte[] output)
		{
			this.output = output;
			position = 0;
		}

		public int BytesWritten => position;
		public int FreeBytes => output.Length - position;
		// bytes the pending bits will take once flushed
		public int BitsInBuffer => (bitCount + 7) / 8;

		public void WriteBits(int n, uint bits)
		{
			bitBuffer |= (n < 32 ? bits & ((1u << n) - 1) : bits) << bitCount;
			bitCount += n;
			while (bitCount >= 8)
			{
				output[position++] = (byte)bitBuffer;
				bitBuffer >>= 8;
				bitCount -= 8;
			}
		}

		public void FlushBits()
		{
			if (bitCount > 0) output[position++] = (byte)bitBuffer;
			bitBuffer = 0;
			bitCount = 0;
		}

		public void WriteUInt16(ushort value)
		{
			WriteBits(8, (uint)(value & 0xFF));
			WriteBits(8, (uint)(value >> 8));
		}

		public void WriteBytes(byte[] bytes, int offset, int count)
		{
			if (bitCount == 0)
			{
				Array.Copy(bytes, offset, output, position, count);
				position += count;
				return;
			}
			for (int i = 0; i < count; i++) WriteBits(8, bytes[offset + i]);
		}
	}
}
