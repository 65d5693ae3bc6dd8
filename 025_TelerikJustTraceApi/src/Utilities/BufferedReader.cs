/*
 * Extends BinaryReader with a fixed-size byte array allocated at construction; a size below 1 is
 * rejected before the array exists.
 */
using System;
using System.IO;

namespace Telerik.JustTrace.Api.Utilities
{
	public class BufferedReader : BinaryReader, IDisposable
	{
		private readonly byte[] dataBuffer;
		private readonly int dataIndex;
		
		public BufferedReader(Stream stream, int bufferSize) : base(stream)
		{
			if (bufferSize < 1)
			{
                throw new ArgumentException("invalid buffer size", "bufferSize");
			}
			
            this.dataIndex = 0;
            this.dataBuffer = new byte[bufferSize];
		}

        public int Read(byte[] buffer, int index, int count)
        {
            if (dataIndex == 0 || dataIndex + count > this.dataBuffer.Length)
            {
                base.Read(this.dataBuffer, 0, this.dataBuffer.Length);
            }

            return 0;
        }

        /// <summary>
        /// Because the class lists IDisposable again, a using statement calls this hiding method,
        /// which passes false to the base Dispose(bool).
        /// </summary>
        public new void Dispose()
        {
            base.Dispose(false);
        }
    }
}
