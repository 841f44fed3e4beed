using System;
using System.Configuration;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

namespace SourceCode.Workflow.Runtime
{
	/// <summary>
	/// Readers and writers of the archive. The first 8 bytes at StartIndex are the header that
	/// Update writes: the size in bytes (header included) as an Int32, the field count in the next
	/// 3 bytes and the version in the last byte. Each field is one ArchiveXDataType byte followed by
	/// its value, little-endian; strings, byte arrays and objects carry an Int32 length, -1 standing
	/// for null. Fields are read back in the order they were added.
	/// </summary>
	public partial class ArchiveX
	{
		public ArchiveX(byte[] buffer)
			: this(buffer, 0)
		{
		}

		public ArchiveX(byte[] buffer, int startIndex)
		{
			if (buffer == null || buffer.Length < startIndex + 8)
				throw new ArgumentException("The buffer holds no archive header.", "buffer");
			this.m_Buf = buffer;
			this.m_BufSize = buffer.Length;
			this.m_StartIndex = startIndex;
			this.m_Size = BitConverter.ToInt32(buffer, startIndex);
			this.m_Count = buffer[startIndex + 4] | (buffer[startIndex + 5] << 8) | (buffer[startIndex + 6] << 16);
			this.m_Version = (sbyte)buffer[startIndex + 7];
			this.m_Pos = startIndex + 8;
			if (this.m_Size < 8 || startIndex + this.m_Size > buffer.Length)
				throw new ArgumentException("The archive size does not fit the buffer.", "buffer");
		}

		/// <summary>
		/// Writes size, count and version into the header. Call it after the last Add.
		/// </summary>
		public void Update()
		{
			System.Buffer.BlockCopy(BitConverter.GetBytes(this.m_Size), 0, this.m_Buf, this.m_StartIndex, 4);
			this.m_Buf[this.m_StartIndex + 4] = (byte)this.m_Count;
			this.m_Buf[this.m_StartIndex + 5] = (byte)(this.m_Count >> 8);
			this.m_Buf[this.m_StartIndex + 6] = (byte)(this.m_Count >> 16);
			this.m_Buf[this.m_StartIndex + 7] = (byte)this.m_Version;
		}

		/// <summary>
		/// The version travels in the header, so it is not a field.
		/// </summary>
		public void AddVersion(sbyte version)
		{
			this.m_Version = version;
		}

		/// <summary>
		/// The version read from the header, as AddVersion set it.
		/// </summary>
		public sbyte GetVersion()
		{
			return this.m_Version;
		}

		/// <summary>
		/// The type of the field at the read position.
		/// </summary>
		public ArchiveXDataType NextFieldType
		{
			get
			{
				if (this.m_Pos >= this.m_StartIndex + this.m_Size)
					throw new Exception("Archive buffer overflow");
				return (ArchiveXDataType)this.m_Buf[this.m_Pos];
			}
		}

		private void Write(ArchiveXDataType type, byte[] bytes, int offset, int length)
		{
			this.CheckBuf(1 + length);
			this.m_Buf[this.m_Pos++] = (byte)type;
			System.Buffer.BlockCopy(bytes, offset, this.m_Buf, this.m_Pos, length);
			this.m_Pos += length;
			this.m_Size = this.m_Pos - this.m_StartIndex;
			this.m_Count++;
		}

		private void Write(ArchiveXDataType type, byte[] bytes)
		{
			this.Write(type, bytes, 0, bytes.Length);
		}

		/// <summary>
		/// Writes a length-prefixed value; a null value is the length -1 alone.
		/// </summary>
		private void WriteBlock(ArchiveXDataType type, byte[] bytes, int offset, int length)
		{
			if (bytes == null)
			{
				this.Write(type, BitConverter.GetBytes(-1));
				return;
			}
			byte[] block = new byte[4 + length];
			BitConverter.GetBytes(length).CopyTo(block, 0);
			System.Buffer.BlockCopy(bytes, offset, block, 4, length);
			this.Write(type, block);
		}

		/// <summary>
		/// Checks the field's type byte and returns the position of its value.
		/// </summary>
		private int ReadField(ArchiveXDataType type, int length)
		{
			ArchiveXDataType found = this.NextFieldType;
			if (found != type)
				throw new Exception("Archive field is " + found + " where " + type + " was asked for");
			int start = this.m_Pos + 1;
			if (start + length > this.m_StartIndex + this.m_Size)
				throw new Exception("Archive buffer overflow");
			this.m_Pos = start + length;
			return start;
		}

		private byte[] ReadBlock(ArchiveXDataType type)
		{
			int start = this.ReadField(type, 4);
			int length = BitConverter.ToInt32(this.m_Buf, start);
			if (length < 0)
				return null;
			if (this.m_Pos + length > this.m_StartIndex + this.m_Size)
				throw new Exception("Archive buffer overflow");
			byte[] result = new byte[length];
			System.Buffer.BlockCopy(this.m_Buf, this.m_Pos, result, 0, length);
			this.m_Pos += length;
			return result;
		}

		public void AddByteArray(byte[] val, int offset, int length)
		{
			this.WriteBlock(ArchiveXDataType.ByteArray, val, offset, length);
		}

		public byte[] GetByteArray()
		{
			return this.ReadBlock(ArchiveXDataType.ByteArray);
		}

		public void AddString(string val)
		{
			byte[] bytes = val == null ? null : Encoding.UTF8.GetBytes(val);
			this.WriteBlock(ArchiveXDataType.String, bytes, 0, bytes == null ? 0 : bytes.Length);
		}

		public string GetString()
		{
			byte[] bytes = this.ReadBlock(ArchiveXDataType.String);
			return bytes == null ? null : Encoding.UTF8.GetString(bytes);
		}

		/// <summary>
		/// Binary-formats the object; GetObject reads it back.
		/// </summary>
		public void AddObject(object val)
		{
			byte[] bytes = null;
			if (val != null)
			{
				using (MemoryStream stream = new MemoryStream())
				{
					new BinaryFormatter().Serialize(stream, val);
					bytes = stream.ToArray();
				}
			}
			this.WriteBlock(ArchiveXDataType.Object, bytes, 0, bytes == null ? 0 : bytes.Length);
		}

		/// <summary>
		/// With the BinaryFormatterRestrictor setting TRUE only the types that CustomTypeBinder
		/// allows are read.
		/// </summary>
		public object GetObject()
		{
			byte[] bytes = this.ReadBlock(ArchiveXDataType.Object);
			if (bytes == null)
				return null;
			using (MemoryStream stream = new MemoryStream(bytes))
			{
				BinaryFormatter formatter = new BinaryFormatter();
				string restrictor = ConfigurationManager.AppSettings["BinaryFormatterRestrictor"];
				if (string.Equals(restrictor, "TRUE", StringComparison.OrdinalIgnoreCase))
					formatter.Binder = new CustomTypeBinder();
				return formatter.Deserialize(stream);
			}
		}

		public void AddBool(bool val) { this.Write(ArchiveXDataType.Bool, new byte[] { val ? (byte)1 : (byte)0 }); }
		public bool GetBool() { return this.m_Buf[this.ReadField(ArchiveXDataType.Bool, 1)] != 0; }

		public void AddByte(byte val) { this.Write(ArchiveXDataType.Byte, new byte[] { val }); }
		public byte GetByte() { return this.m_Buf[this.ReadField(ArchiveXDataType.Byte, 1)]; }

		public void AddChar(char val) { this.Write(ArchiveXDataType.Char, BitConverter.GetBytes(val)); }
		public char GetChar() { return BitConverter.ToChar(this.m_Buf, this.ReadField(ArchiveXDataType.Char, 2)); }

		public void AddInt16(short val) { this.Write(ArchiveXDataType.Int16, BitConverter.GetBytes(val)); }
		public short GetInt16() { return BitConverter.ToInt16(this.m_Buf, this.ReadField(ArchiveXDataType.Int16, 2)); }

		public void AddInt32(int val) { this.Write(ArchiveXDataType.Int32, BitConverter.GetBytes(val)); }
		public int GetInt32() { return BitConverter.ToInt32(this.m_Buf, this.ReadField(ArchiveXDataType.Int32, 4)); }

		public void AddInt64(long val) { this.Write(ArchiveXDataType.Int64, BitConverter.GetBytes(val)); }
		public long GetInt64() { return BitConverter.ToInt64(this.m_Buf, this.ReadField(ArchiveXDataType.Int64, 8)); }

		public void AddDouble(double val) { this.Write(ArchiveXDataType.Double, BitConverter.GetBytes(val)); }
		public double GetDouble() { return BitConverter.ToDouble(this.m_Buf, this.ReadField(ArchiveXDataType.Double, 8)); }

		public void AddGuid(Guid val) { this.Write(ArchiveXDataType.Guid, val.ToByteArray()); }

		public Guid GetGuid()
		{
			byte[] bytes = new byte[16];
			System.Buffer.BlockCopy(this.m_Buf, this.ReadField(ArchiveXDataType.Guid, 16), bytes, 0, 16);
			return new Guid(bytes);
		}

		/// <summary>
		/// The kind (local, UTC or unspecified) travels with the ticks.
		/// </summary>
		public void AddDateTime(DateTime val) { this.Write(ArchiveXDataType.DateTime, BitConverter.GetBytes(val.ToBinary())); }
		public DateTime GetDateTime() { return DateTime.FromBinary(BitConverter.ToInt64(this.m_Buf, this.ReadField(ArchiveXDataType.DateTime, 8))); }

		public void AddDecimal(decimal val)
		{
			int[] bits = decimal.GetBits(val);
			byte[] bytes = new byte[16];
			for (int i = 0; i < 4; i++)
				BitConverter.GetBytes(bits[i]).CopyTo(bytes, i * 4);
			this.Write(ArchiveXDataType.Decimal, bytes);
		}

		public decimal GetDecimal()
		{
			int start = this.ReadField(ArchiveXDataType.Decimal, 16);
			int[] bits = new int[4];
			for (int i = 0; i < 4; i++)
				bits[i] = BitConverter.ToInt32(this.m_Buf, start + i * 4);
			return new decimal(bits);
		}

		/// <summary>
		/// Overwrites the Int32 field that starts at pos, as taken from Position before it was
		/// added; used to patch a count once the items after it are known.
		/// </summary>
		public void SetInt32(int pos, int val)
		{
			if ((ArchiveXDataType)this.m_Buf[pos] != ArchiveXDataType.Int32 || pos + 5 > this.m_StartIndex + this.m_Size)
				throw new Exception("Archive field at " + pos + " is not an Int32");
			BitConverter.GetBytes(val).CopyTo(this.m_Buf, pos + 1);
		}
	}
}
