/*
 * Keeps a header, a salt and a data array together as an immutable record. DataContractSerializer
 * writes and reads it in three forms: binary XML, text XML, and Base64 of the binary XML. One
 * static serializer serves every conversion. Equality compares the header ordinally and the two
 * arrays byte by byte. The Base64 and hash paths zero their intermediate binary buffers after use.
 */
using System;
using System.Runtime.Serialization;
using System.IO;
using System.Xml;
using System.Text;

namespace SourceCode.Security.Cryptography
{
	[Serializable]
	[DataContract(Name = "SaltedItem")]
	public sealed class SaltedItem : IEquatable<SaltedItem>
	{
		[DataMember(Name = "Header", Order = 1)]
		public readonly string Header;

		[DataMember(Name = "Salt", Order = 2)]
		public readonly Byte[] Salt;

		[DataMember(Name = "Data", Order = 3)]
		public readonly Byte[] Data;

		/// <summary>
		/// Leaves every field empty rather than null.
		/// </summary>
		private SaltedItem()
		{
			Header = string.Empty;
			this.Salt = new Byte[0];
			this.Data = new Byte[0];
		}

		[Obsolete("Use constructor with header parameter instead", true)]
		public SaltedItem(Byte[] data, Byte[] salt) : this(String.Empty, data, salt) { }

		/// <summary>
		/// Keeps the given arrays without copying, so later changes to them show in this item; null
		/// arrays are allowed, and Equals handles them.
		/// </summary>
		public SaltedItem(String header, Byte[] data, Byte[] salt)
		{
			Header = header;
			this.Data = data;
			this.Salt = salt;
		}
		public byte[] ToBinaryXml()
		{
			using (var stream = new MemoryStream())
			using (var writer = XmlDictionaryWriter.CreateBinaryWriter(stream))
			{
				_serializer.WriteObject(writer, this);
				// Flush pushes the writer's pending bytes to the stream before ToArray copies it.
				writer.Flush();
				return stream.ToArray();
			}
		}

		private static readonly DataContractSerializer _serializer
			= new DataContractSerializer(typeof(SaltedItem));

		public static SaltedItem FromBinaryXml(Byte[] binXml)
		{
			if (binXml == null) return null;

			using (var stream = new MemoryStream(binXml))
			using (var reader = XmlDictionaryReader.CreateBinaryReader(
				stream, XmlDictionaryReaderQuotas.Max))
			{
				// verifyObjectName requires the root element to match the SaltedItem contract
				// name.
				return (SaltedItem)_serializer.ReadObject(reader, verifyObjectName: true);
			}
		}

		public string ToXml()
		{
			var output = new StringBuilder();
			using (var writer = System.Xml.XmlWriter.Create(output, _xmlWriterSettings))
			{
				_serializer.WriteObject(writer, this);
			}

			return output.ToString();
		}

		private static readonly XmlWriterSettings _xmlWriterSettings = new XmlWriterSettings
		{
			OmitXmlDeclaration = true,
			Encoding = Encoding.UTF8
		};

		public static SaltedItem FromXml(string xml)
		{
			if (xml == null) return null;
			using (var input = new StringReader(xml))
			using (var reader = System.Xml.XmlReader.Create(input))
			{
				return (SaltedItem)_serializer.ReadObject(reader, verifyObjectName: true);
			}
		}

		public string ToBase64()
		{
			using (var swcleaner = new BufferCleaner<byte>(this.ToBinaryXml()))
			{
				return Convert.ToBase64String(swcleaner.Buffer);
			}
		}

		public string ToBase64(Base64FormattingOptions options)
		{
			using (var swcleaner = new BufferCleaner<byte>(this.ToBinaryXml()))
			{
				return Convert.ToBase64String(swcleaner.Buffer, options);
			}
		}

		public static SaltedItem FromBase64(string base64)
		{
			if (base64 == null) return null;

			using (var swcleaner = new BufferCleaner<byte>(Convert.FromBase64String(base64)))
			{
				return SaltedItem.FromBinaryXml(swcleaner.Buffer);
			}
		}

		public static bool Equals(SaltedItem item1, SaltedItem item2)
		{
			// If exactly one is null the result is false; the reference test then returns true for
			// the same instance or for two nulls.
			if ((object)item1 == null ^ (object)item2 == null) return false;
			if ((object)item1 == (object)item2) return true; // sames reference or no reference

			if (!String.Equals(item1.Header, item2.Header, StringComparison.Ordinal)) return false;
			// A null array equals only another null array.
			if (item1.Salt == null ^ item2.Salt == null) return false;
			if (item1.Data == null ^ item2.Data == null) return false;
			// Xor fails on any difference in length or bytes, e.g. {1,2} against {1,2,0}.
			if (item1.Salt != null && item2.Salt != null && !item1.Salt.Xor(item2.Salt)) return false;
			if (item1.Data != null && item2.Data != null && !item1.Data.Xor(item2.Data)) return false;

			return true;
		}

		public bool Equals(SaltedItem other)
		{
			return SaltedItem.Equals(this, other);
		}

		public override bool Equals(object other)
		{
			// Any object that is not a SaltedItem, null included, gives false.
			return other is SaltedItem && SaltedItem.Equals(this, (SaltedItem)other);
		}

		public override int GetHashCode()
		{
			// The serialized bytes are hashed, so the header, the salt and the data all feed the
			// hash.
			using (var swcleaner = new BufferCleaner<byte>(this.ToBinaryXml()))
			{
				return CryptoFactory.GetHashCodeFNV1a(swcleaner.Buffer);
			}
		}

		public static bool operator ==(SaltedItem item1, SaltedItem item2)
		{
			return SaltedItem.Equals(item1, item2);
		}

		public static bool operator !=(SaltedItem item1, SaltedItem item2)
		{
			return !SaltedItem.Equals(item1, item2);
		}
	}
}
