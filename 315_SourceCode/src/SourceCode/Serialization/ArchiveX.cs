/*
 * Holds a growable byte buffer that values are written into and read back from sequentially at
 * m_Pos, with eight bytes reserved ahead of the data, as the constructors and Reset show.
 * AddTypeOf and GetTypeOf pick a typed writer or reader by Type and fall back to object
 * serialization. Serialize and Deserialize wrap BinaryFormatter, optionally behind
 * CustomTypeBinder. Compress and Decompress wrap a length-prefixed deflate stream around finished
 * bytes. CheckBuf doubles the buffer until a pending write of a given length fits past the current
 * position.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization.Formatters.Binary;

namespace SourceCode.Serialization
{
	public partial class ArchiveX
	{
		private byte[] m_Buf;
		/// <summary>
		/// Tracks the length of m_Buf; CheckBuf keeps the two in step when it grows the array.
		/// </summary>
		private int m_BufSize;
		/// <summary>
		/// m_Pos is the next read or write offset; m_Size is the byte count GetBytes copies,
		/// starting at m_StartIndex.
		/// </summary>
		private int m_Pos;
		private int m_Size;
		private int m_Count;
		private int m_StartIndex;
		private sbyte m_Version;

		/// <summary>
		/// Shared by all instances. The comparer is supplied because arrays otherwise compare by
		/// reference, so two arrays with equal contents would not find the same entry.
		/// </summary>
		private static Dictionary<byte[], Type[]> m_TypesDeserializeLookup = new Dictionary<byte[], Type[]>(new ByteArrayEqualityComparer());
		private static Node<Type, byte[]> m_TypesSerializeLookup = new Node<Type, byte[]>(null, null);

		public ArchiveX(int bufsize)
		{
			m_BufSize = bufsize;
			m_Buf = new byte[bufsize];
			// Size and position both start at 8, leaving the first eight bytes as a header before
			// any data.
			m_Size = 8;
			m_Pos = 8;
			m_Count = 0;
			m_StartIndex = 0;
		}

		public ArchiveX()
		{
			m_BufSize = 1000;
			m_Buf = new byte[1000];
			m_Size = 8;
			m_Pos = 8;
			m_Count = 0;
			m_StartIndex = 0;
		}

		public byte[] Buffer
		{
			// Returns the live internal array, which can be longer than Size and is replaced
			// whenever CheckBuf grows it.
			get { return m_Buf; }
		}

		public int Size
		{
			get { return m_Size; }
		}

		public int Count
		{
			get { return m_Count; }
		}

		public int Position
		{
			get { return m_Pos; }
		}

		public int StartIndex
		{
			get { return m_StartIndex; }
		}

		public sbyte Version
		{
			get { return m_Version; }
		}

		public byte[] GetBytes()
		{
			byte[] result = new byte[m_Size];
			// Copies exactly Size bytes from StartIndex, header included, so spare capacity is
			// left out of the result.
			System.Buffer.BlockCopy(m_Buf, m_StartIndex, result, 0, m_Size);
			return result;
		}

		public void Reset()
		{
			// Rewinds to just past the eight-byte header; for example, a StartIndex of 0 puts the
			// position at 8.
			m_Pos = m_StartIndex + 8;
		}

		public void AddString(String val)
		{
			AddString(val, true);
		}

		public void AddByteArray(byte[] val)
		{
			AddByteArray(val, 0, val == null ? 0 : val.Length);
		}

		public void AddObject(object val)
		{
			AddObject(val, false);
		}

		public object GetObject()
		{
			return GetObject(false);
		}

		public object GetTypeOf(Type type)
		{
			// Reads must follow the order and types of the writes. Anything not listed falls to
			// GetObject(true), matching the AddObject(value, true) that AddTypeOf uses.
			if (type == typeof(bool)) return GetBool();
			if (type == typeof(bool[])) return GetBoolArray();
			if (type == typeof(byte)) return GetByte();
			if (type == typeof(byte[])) return GetByteArray();
			if (type == typeof(char)) return GetChar();
			if (type == typeof(DateTime)) return GetDateTime();
			if (type == typeof(decimal)) return GetDecimal();
			if (type == typeof(double)) return GetDouble();
			if (type == typeof(Guid)) return GetGuid();
			if (type == typeof(short)) return GetInt16();
			if (type == typeof(int)) return GetInt32();
			if (type == typeof(long)) return GetInt64();
			if (type == typeof(Type[])) return GetTypeArray();
			if (type == typeof(String)) return GetString();
			return GetObject(true);
		}

		public void AddTypeOf(Type type, object value)
		{
			// Each cast throws InvalidCastException if value is not of the stated type, and a null
			// value for a value type throws NullReferenceException on unboxing.
			if (type == typeof(bool)) AddBool((bool)value);
			else if (type == typeof(bool[])) AddBoolArray((bool[])value);
			else if (type == typeof(byte)) AddByte((byte)value);
			else if (type == typeof(byte[])) AddByteArray((byte[])value);
			else if (type == typeof(char)) AddChar((char)value);
			else if (type == typeof(DateTime)) AddDateTime((DateTime)value);
			else if (type == typeof(decimal)) AddDecimal((decimal)value);
			else if (type == typeof(double)) AddDouble((double)value);
			else if (type == typeof(Guid)) AddGuid((Guid)value);
			else if (type == typeof(short)) AddInt16((short)value);
			else if (type == typeof(int)) AddInt32((int)value);
			else if (type == typeof(long)) AddInt64((long)value);
			else if (type == typeof(String)) AddString((String)value, true);
			else if (type == typeof(Type[])) AddTypeArray((Type[])value);
			else AddObject(value, true);
		}

		public static byte[] Compress(byte[] bytes, int size)
		{
			using (MemoryStream output = new MemoryStream())
			{
				using (DeflateStream deflate = new DeflateStream(output, CompressionMode.Compress))
				{
					// The four-byte original length is written inside the compressed data, ahead
					// of the payload, so Decompress can size its result.
					deflate.Write(BitConverter.GetBytes(size), 0, 4);
					deflate.Write(bytes, 0, size);
					deflate.Flush();
				}
				// ToArray runs after the DeflateStream is disposed, which writes its final block;
				// a MemoryStream still allows ToArray once closed.
				return output.ToArray();
			}
		}

		public static byte[] Decompress(byte[] bytes)
		{
			byte[] result = null;
			using (MemoryStream input = new MemoryStream(bytes))
			{
				using (DeflateStream inflate = new DeflateStream(input, CompressionMode.Decompress))
				{
					byte[] sizeBytes = new byte[4];
					inflate.Read(sizeBytes, 0, 4);
					int remaining = BitConverter.ToInt32(sizeBytes, 0);
					result = new byte[remaining];
					int offset = 0;
					do
					{
						// Read can return fewer bytes than requested, so the loop repeats until
						// the prefixed length is filled. A zero read ends the loop early and
						// leaves the remaining bytes zero.
						int read = inflate.Read(result, offset, remaining);
						if (read <= 0)
						{
							break;
						}
						remaining -= read;
						offset += read;
					} while (remaining > 0);
				}
			}
			return result;
		}

		internal static object Deserialize(byte[] bytes, int start, int len)
		{
			using (MemoryStream stream = new MemoryStream(bytes, start, len))
			{
				BinaryFormatter formatter = new BinaryFormatter();
				String restrictor = ConfigurationSettings.AppSettings["BinaryFormatterRestrictor"];
				// Only the value TRUE, in any letter case, installs CustomTypeBinder; a missing or
				// different setting deserializes without it.
				if (restrictor != null && String.Equals(restrictor, "TRUE", StringComparison.OrdinalIgnoreCase))
				{
					formatter.Binder = new CustomTypeBinder();
				}
				return formatter.Deserialize(stream);
			}
		}

		internal static byte[] Serialize(object val)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				new BinaryFormatter().Serialize(stream, val);
				int length = (int)stream.Length;
				byte[] result = new byte[length];
				// GetBuffer can be longer than the written data, so only Length bytes are copied.
				System.Buffer.BlockCopy(stream.GetBuffer(), 0, result, 0, length);
				return result;
			}
		}

		private void CheckBuf(int len)
		{
			int oldSize = m_BufSize;
			// Doubles until the write fits with at least one byte to spare. With a size of 1000, a
			// position of 990 and a len of 20, the sum 1010 is not below 1000, so the size becomes
			// 2000.
			while (m_Pos + len >= m_BufSize)
			{
				m_BufSize = m_BufSize << 1;
			}
			if (oldSize < m_BufSize)
			{
				byte[] oldBuf = m_Buf;
				m_Buf = new byte[m_BufSize];
				// The whole old array is copied, so the header and everything before the position
				// survive the resize.
				System.Buffer.BlockCopy(oldBuf, 0, m_Buf, 0, oldBuf.Length);
			}
		}
	}
}
