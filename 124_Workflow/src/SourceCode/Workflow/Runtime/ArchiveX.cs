/*
 * Manages a growable byte buffer allocated in 4096-byte blocks, tracking a read/write position, a
 * used size and an item count. Both constructors set the size and position to 8, so data begins
 * after the first eight bytes, and Reset moves the position back there relative to the start
 * index. CheckBuf enlarges the buffer before a write of a given length. GetBytes copies the used
 * size out, beginning at the start index. Clear, Dispose and the private release methods zero the
 * buffer's contents in place.
 */
using System;

namespace SourceCode.Workflow.Runtime
{
	public partial class ArchiveX : IDisposable
	{
		private byte[] m_Buf;

		private int m_BufSize;

		private int m_Pos;

		private int m_Size;

		private int m_Count;

		private int m_StartIndex;

		private sbyte m_Version;

		public byte[] Buffer
		{
			get
			{
				return this.m_Buf;
			}
		}

		public int Size
		{
			get
			{
				return this.m_Size;
			}
		}

		public int Count
		{
			get
			{
				return this.m_Count;
			}
		}

		public int Position
		{
			get
			{
				return this.m_Pos;
			}
		}

		public int StartIndex
		{
			get
			{
				return this.m_StartIndex;
			}
		}

		public sbyte Version
		{
			get
			{
				return this.m_Version;
			}
		}

		public ArchiveX(int bufsize)
		{
			// Rounds up to the next whole 4096-byte block and always adds one block, so 100 gives
			// 4096 and 4096 gives 8192.
			int num = (bufsize / 4096 + 1) * 4096;
			this.m_BufSize = num;
			this.m_Buf = new byte[num];
			this.m_Size = 8;
			this.m_Pos = 8;
			this.m_Count = 0;
			this.m_StartIndex = 0;
		}

		public ArchiveX()
		{
			this.m_BufSize = 4096;
			this.m_Buf = new byte[4096];
			this.m_Size = 8;
			this.m_Pos = 8;
			this.m_Count = 0;
			this.m_StartIndex = 0;
		}

		public void CheckBuf(int len)
		{
			int pos = this.m_Pos;
			int num = this.m_BufSize;
			// Grows when the write would reach or pass the end; for example, with position 4000,
			// length 200 and a 4096-byte buffer, (104/4096+1)*4096+4096 gives 8192.
			bool flag = pos + len >= num;
			if (flag)
			{
				int newBufSize = ((pos - num + len) / 4096 + 1) * 4096 + num;
				this.m_BufSize = newBufSize;
				Array.Resize<byte>(ref this.m_Buf, newBufSize);
			}
		}

		public byte[] GetBytes()
		{
			int success = this.m_Size;
			byte[] result = new byte[success];
			Array.Copy(this.m_Buf, this.m_StartIndex, result, 0, success);
			return result;
		}

		public void Reset()
		{
			this.m_Pos = this.m_StartIndex + 8;
		}

		private void Free()
		{
			byte[] buf = this.m_Buf;
			bool flag = buf != null;
			if (flag)
			{
				Array.Clear(buf, 0, buf.Length);
			}
		}

		public void AddByteArray(byte[] val)
		{
			int buf_Position;
			bool flag = val == null;
			if (flag)
			{
				buf_Position = 0;
			}
			else
			{
				buf_Position = val.Length;
			}
			this.AddByteArray(val, 0, buf_Position);
		}

		public void Clear()
		{
			byte[] buf = this.m_Buf;
			Array.Clear(buf, 0, buf.Length);
		}

		public bool CheckNotEndOfBuffer()
		{
			// True only while at least two bytes remain from the position to the end of the
			// buffer.
			bool buf = this.m_Pos < this.m_BufSize - 1;
			return buf;
		}

		private void ReleaseBuffer()
		{
			byte[] buf = this.m_Buf;
			bool flag = buf != null;
			if (flag)
			{
				Array.Clear(buf, 0, buf.Length);
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				byte[] buf = this.m_Buf;
				bool flag = buf != null;
				if (flag)
				{
					Array.Clear(buf, 0, buf.Length);
				}
			}
			else
			{
				this.ReleaseBuffer();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void CheckBufferOverFlow()
		{
			bool flag = this.m_Pos >= this.m_BufSize - 1;
			if (flag)
			{
				throw new Exception("Archive buffer overflow");
			}
		}
	}
}
