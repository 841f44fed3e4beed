using System;
using System.Collections.Generic;
using System.Text;

namespace SourceCode.Serialization
{
	/// <summary>
	/// Readers and writers of the archive. The first 8 bytes at StartIndex are the header that
	/// Update writes, and every Add keeps current, so Buffer can be sent or read back as it is:
	/// the size in bytes (header included) as an Int32, the item count in the next 3 bytes and the
	/// version in the last byte. Items follow without type tags, little-endian, so
	/// they are read back in the order they were added. Strings, arrays and objects carry an Int32
	/// length, -1 standing for null.
	/// </summary>
	public partial class ArchiveX : IDisposable
	{
		public ArchiveX(byte[] buffer)
			: this(buffer, 0)
		{
		}

		public ArchiveX(byte[] buffer, int startIndex)
		{
			m_Buf = buffer;
			m_BufSize = buffer.Length;
			m_StartIndex = startIndex;
			m_Size = BitConverter.ToInt32(buffer, startIndex);
			m_Count = buffer[startIndex + 4] | (buffer[startIndex + 5] << 8) | (buffer[startIndex + 6] << 16);
			m_Version = (sbyte)buffer[startIndex + 7];
			m_Pos = startIndex + 8;
		}

		/// <summary>
		/// Writes size, count and version into the header; each Add and AddVersion calls it.
		/// </summary>
		public void Update()
		{
			System.Buffer.BlockCopy(BitConverter.GetBytes(m_Size), 0, m_Buf, m_StartIndex, 4);
			m_Buf[m_StartIndex + 4] = (byte)m_Count;
			m_Buf[m_StartIndex + 5] = (byte)(m_Count >> 8);
			m_Buf[m_StartIndex + 6] = (byte)(m_Count >> 16);
			m_Buf[m_StartIndex + 7] = (byte)m_Version;
		}

		public void AddVersion(sbyte version)
		{
			m_Version = version;
			Update();
		}

		/// <summary>
		/// The version travels in the header, so this reads no item.
		/// </summary>
		public sbyte GetVersion()
		{
			return m_Version;
		}

		private void Write(byte[] bytes, int offset, int length)
		{
			CheckBuf(length);
			System.Buffer.BlockCopy(bytes, offset, m_Buf, m_Pos, length);
			m_Pos += length;
			m_Size = m_Pos - m_StartIndex;
			Update();
		}

		private void Write(byte[] bytes)
		{
			Write(bytes, 0, bytes.Length);
			m_Count++;
			Update();
		}

		private byte[] Read(int length)
		{
			if (m_Pos + length > m_StartIndex + m_Size)
				throw new IndexOutOfRangeException("Read past the end of the archive.");
			byte[] result = new byte[length];
			System.Buffer.BlockCopy(m_Buf, m_Pos, result, 0, length);
			m_Pos += length;
			return result;
		}

		/// <summary>
		/// Writes the Int32 length (-1 for null) and then the bytes, as one item.
		/// </summary>
		public void AddByteArray(byte[] val, int offset, int length)
		{
			Write(BitConverter.GetBytes(val == null ? -1 : length), 0, 4);
			if (val != null)
				Write(val, offset, length);
			m_Count++;
			Update();
		}

		public byte[] GetByteArray()
		{
			int length = BitConverter.ToInt32(Read(4), 0);
			return length < 0 ? null : Read(length);
		}

		/// <summary>
		/// With allowNull false a null string is written as an empty one.
		/// </summary>
		public void AddString(String val, bool allowNull)
		{
			if (val == null && !allowNull)
				val = String.Empty;
			AddByteArray(val == null ? null : Encoding.UTF8.GetBytes(val));
		}

		public String GetString()
		{
			byte[] bytes = GetByteArray();
			return bytes == null ? null : Encoding.UTF8.GetString(bytes);
		}

		/// <summary>
		/// Binary-formats the object; with compress true the bytes are deflated, and the reader
		/// must then call GetObject(true).
		/// </summary>
		public void AddObject(object val, bool compress)
		{
			byte[] bytes = null;
			if (val != null)
			{
				bytes = Serialize(val);
				if (compress)
					bytes = Compress(bytes, bytes.Length);
			}
			AddByteArray(bytes);
		}

		public object GetObject(bool compressed)
		{
			byte[] bytes = GetByteArray();
			if (bytes == null)
				return null;
			if (compressed)
				bytes = Decompress(bytes);
			return Deserialize(bytes, 0, bytes.Length);
		}

		public void AddBool(bool val) { Write(new byte[] { val ? (byte)1 : (byte)0 }); }
		public bool GetBool() { return Read(1)[0] != 0; }

		public void AddByte(byte val) { Write(new byte[] { val }); }
		public byte GetByte() { return Read(1)[0]; }

		public void AddChar(char val) { Write(BitConverter.GetBytes(val)); }
		public char GetChar() { return BitConverter.ToChar(Read(2), 0); }

		public void AddInt16(short val) { Write(BitConverter.GetBytes(val)); }
		public short GetInt16() { return BitConverter.ToInt16(Read(2), 0); }

		public void AddInt32(int val) { Write(BitConverter.GetBytes(val)); }
		public int GetInt32() { return BitConverter.ToInt32(Read(4), 0); }

		/// <summary>
		/// Overwrites the Int32 added at pos, the Position before it was added: a count or checksum
		/// written once the items after it are known.
		/// </summary>
		public void SetInt32(int pos, int val)
		{
			if (pos < m_StartIndex + 8 || pos + 4 > m_StartIndex + m_Size)
				throw new IndexOutOfRangeException("Write past the end of the archive.");
			System.Buffer.BlockCopy(BitConverter.GetBytes(val), 0, m_Buf, pos, 4);
		}

		public void AddInt64(long val) { Write(BitConverter.GetBytes(val)); }
		public long GetInt64() { return BitConverter.ToInt64(Read(8), 0); }

		public void AddDouble(double val) { Write(BitConverter.GetBytes(val)); }
		public double GetDouble() { return BitConverter.ToDouble(Read(8), 0); }

		public void AddGuid(Guid val) { Write(val.ToByteArray()); }
		public Guid GetGuid() { return new Guid(Read(16)); }

		public void AddDateTime(DateTime val) { Write(BitConverter.GetBytes(val.ToBinary())); }
		public DateTime GetDateTime() { return DateTime.FromBinary(BitConverter.ToInt64(Read(8), 0)); }

		/// <summary>
		/// The local ticks followed by the offset in minutes as an Int16.
		/// </summary>
		public void AddDateTimeOffset(DateTimeOffset val)
		{
			Write(BitConverter.GetBytes(val.Ticks), 0, 8);
			Write(BitConverter.GetBytes((short)val.Offset.TotalMinutes));
		}

		public DateTimeOffset GetDateTimeOffset()
		{
			long ticks = BitConverter.ToInt64(Read(8), 0);
			return new DateTimeOffset(ticks, TimeSpan.FromMinutes(BitConverter.ToInt16(Read(2), 0)));
		}

		public void AddDecimal(decimal val)
		{
			int[] bits = decimal.GetBits(val);
			for (int i = 0; i < 4; i++)
				Write(BitConverter.GetBytes(bits[i]), 0, 4);
			m_Count++;
			Update();
		}

		public decimal GetDecimal()
		{
			int[] bits = new int[4];
			for (int i = 0; i < 4; i++)
				bits[i] = BitConverter.ToInt32(Read(4), 0);
			return new decimal(bits);
		}

		public void AddBoolArray(bool[] val)
		{
			byte[] bytes = null;
			if (val != null)
			{
				bytes = new byte[val.Length];
				for (int i = 0; i < val.Length; i++)
					bytes[i] = val[i] ? (byte)1 : (byte)0;
			}
			AddByteArray(bytes);
		}

		public bool[] GetBoolArray()
		{
			byte[] bytes = GetByteArray();
			if (bytes == null)
				return null;
			bool[] result = new bool[bytes.Length];
			for (int i = 0; i < bytes.Length; i++)
				result[i] = bytes[i] != 0;
			return result;
		}

		/// <summary>
		/// Writes the assembly-qualified names, one a line. The bytes of each type sequence are
		/// built once and kept in m_TypesSerializeLookup, a tree walked type by type.
		/// </summary>
		public void AddTypeArray(Type[] val)
		{
			if (val == null)
			{
				AddByteArray(null);
				return;
			}

			byte[] bytes;
			lock (m_TypesSerializeLookup)
			{
				Node<Type, byte[]> node = m_TypesSerializeLookup;
				foreach (Type type in val)
					node = node.GetOrAddChild(type);

				if (node.Value == null)
				{
					string[] names = new string[val.Length];
					for (int i = 0; i < val.Length; i++)
						names[i] = val[i].AssemblyQualifiedName;
					node.Value = Encoding.UTF8.GetBytes(String.Join("\n", names));
				}
				bytes = node.Value;
			}
			AddByteArray(bytes);
		}

		/// <summary>
		/// Resolves the names written by AddTypeArray; a name that does not load throws.
		/// </summary>
		public Type[] GetTypeArray()
		{
			byte[] bytes = GetByteArray();
			if (bytes == null)
				return null;

			Type[] types;
			lock (m_TypesDeserializeLookup)
			{
				if (!m_TypesDeserializeLookup.TryGetValue(bytes, out types))
				{
					string[] names = bytes.Length == 0 ? new string[0] : Encoding.UTF8.GetString(bytes).Split('\n');
					types = new Type[names.Length];
					for (int i = 0; i < names.Length; i++)
						types[i] = Type.GetType(names[i], true);
					m_TypesDeserializeLookup.Add(bytes, types);
				}
			}
			return (Type[])types.Clone();
		}

		protected virtual void Dispose(bool disposing)
		{
			m_Buf = null;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
