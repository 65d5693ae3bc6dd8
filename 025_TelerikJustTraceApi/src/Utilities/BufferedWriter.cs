/*
 * Collects bytes in one array and hands them to the wrapped stream only when the array fills or
 * when Flush or Dispose runs. Every writer goes through Write(byte[], int, int) under one lock.
 * Primitive values are first laid into a small scratch array in the machine's byte order. Strings
 * are written as UTF-16, either with a 7-bit length prefix or with a two-byte terminator. The lock
 * is reentrant, so the nested Write and Flush calls made while it is held do not block.
 */
#pragma warning disable 0168 // unused variables

using System;
using System.IO;
using System.Text;
namespace Telerik.JustTrace.Api.Utilities
{
	public class BufferedWriter : IDisposable
	{
		private readonly object syncObject = new object();
		private System.IO.Stream stream;
		public static readonly int DefaultBufferSize = 1048576;
		private static readonly byte bTrue = 1;
		private static readonly byte bFalse = 0;

		/// <summary>
		/// Scratch space for single primitive values; it is filled and copied into dataBuffer while
		/// the lock is held, so concurrent writers cannot overwrite each other's bytes.
		/// </summary>
		private readonly byte[] innerBuffer = new byte[16];
		private byte[] dataBuffer;
		/// <summary>
		/// Number of pending bytes at the front of dataBuffer; Flush writes exactly that many and
		/// resets it to 0.
		/// </summary>
		private int dataIndex;

		/// <summary>
		/// UTF-16 of the NUL character, i.e. two zero bytes, appended by WriteNullTerminated.
		/// </summary>
		private static readonly byte[] szNull = Encoding.Unicode.GetBytes('\0'.ToString());

		public BufferedWriter(Stream stream)
			:
			this(stream, BufferedWriter.DefaultBufferSize)
		 {   }

		public BufferedWriter(Stream stream, int bufferSize)
		{
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}

			if (bufferSize < 1)
			{
				throw new ArgumentException("must be greater than zero", "bufferSize");
			}

			this.stream = stream;
			this.dataBuffer = new byte[bufferSize];
			this.dataIndex = 0;
		}

		/// <summary>
		/// Pushes out pending bytes and drops the stream reference without closing the stream,
		/// which stays the caller's to dispose.
		/// </summary>
		public void Dispose()
		{
			this.Flush();
			this.stream = null;
		}

		public void Flush()
		{
			lock (syncObject)
			{
            // An empty buffer returns early, so the stream is not flushed either.
            if (this.dataIndex == 0)
            {
                return;
            }

			this.stream.Write(this.dataBuffer, 0, this.dataIndex);
			this.stream.Flush();

			this.dataIndex = 0;
			}
		}

		public void Write(byte value)
		{
			lock (syncObject)
			{
				this.innerBuffer[0] = value;
				this.Write(this.innerBuffer, 0, 1);
			}
		}

		public void Write(bool value)
		{
			lock (syncObject)
			{
				this.innerBuffer[0] = (value == true) ? BufferedWriter.bTrue : BufferedWriter.bFalse;
				this.Write(this.innerBuffer, 0, 1);
			}
		}

		unsafe public void Write(int value)
		{
			lock (syncObject)
			{
				fixed (byte* buffer = innerBuffer)
				{
					*(int*)buffer = value;
				}
				this.Write(this.innerBuffer, 0, 4);
			}
		}

		unsafe public void Write(uint value)
		{
			lock (syncObject)
			{
				// The cast keeps all 32 bits, so the four bytes match the uint value.
				fixed (byte* buffer = innerBuffer)
				{
					*(int*)buffer = (int)value;
				}
				this.Write(this.innerBuffer, 0, 4);
			}
		}

		unsafe public void Write(ushort value)
		{
			lock (syncObject)
			{
				fixed (byte* buffer = innerBuffer)
				{
					*(ushort*)buffer = value;
				}
				this.Write(this.innerBuffer, 0, 2);
			}
		}

		unsafe public void Write(long value)
		{
			lock (syncObject)
			{
				fixed (byte* buffer = innerBuffer)
				{
					*(long*)buffer = value;
				}
				this.Write(this.innerBuffer, 0, 8);
			}
		}

		unsafe public void Write(ulong value)
		{
			lock (syncObject)
			{
				fixed (byte* buffer = innerBuffer)
				{
					*(long*)buffer = (long)value;
				}
				this.Write(this.innerBuffer, 0, 8);
			}
		}

		public void Write(string value)
		{
			lock (syncObject)
			{
			byte[] bytes = Encoding.Unicode.GetBytes(value ?? string.Empty);
			uint length = (uint)bytes.Length;
			// Each pass emits the low 7 bits with the high bit set, then shifts; e.g. 300 bytes
			// (0x12C) gives 0xAC then 0x02, and a length below 128 is a single byte.
			for (; length >= 128; length >>= 7)
			{
				this.Write((byte)(length | 0x80));
			}
			this.Write((byte)length);
			this.Write(bytes, 0, bytes.Length);
			}
		}

		public void WriteNullTerminated(string value)
		{
			// Encoding happens outside the lock; both appends run inside one lock so no other
			// write lands between the text and its terminator.
			byte[] bytes = Encoding.Unicode.GetBytes(value ?? string.Empty);
			lock (syncObject)
			{
			this.Write(bytes, 0, bytes.Length);
			this.Write(BufferedWriter.szNull, 0, BufferedWriter.szNull.Length);
			}
		}

        public void Write(byte[] buffer, int index, int count)
        {
            int srcIndex;
            int srcEnd;
            int writeCount;
            lock (this.syncObject)
            {
                if (index < 0 || index > buffer.Length || count < 0 || index + count > buffer.Length)
                {
                    throw new ArgumentException("invalid index/count parameter combination");
                }

                if (count == 0)
                {
                    return;
                }

                // A block at least as large as the buffer skips copying: pending bytes are flushed
                // first to keep order, then the block goes straight to the stream.
                if (count >= this.dataBuffer.Length)
                {
                    this.Flush();
                    this.stream.Write(buffer, index, count);
                    return;
                }

                srcIndex = index;
                srcEnd = index + count;

                while (srcIndex < srcEnd)
                {
                    // Copies as much as fits and flushes when the buffer is full; e.g. a 16-byte
                    // buffer holding 10 bytes and a 10-byte write copies 6, flushes, then copies
                    // 4.
                    writeCount = Math.Min(this.dataBuffer.Length - this.dataIndex, srcEnd - srcIndex);
                    Array.Copy(buffer, srcIndex, this.dataBuffer, this.dataIndex, writeCount);

                    srcIndex += writeCount;
                    this.dataIndex += writeCount;

                    if (this.dataIndex >= this.dataBuffer.Length)
                    {
                        this.Flush();
                    }
                }
            }
        }
	}
}
