using SourceCode.Sync.Enums;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.HashFunction.CityHash;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

namespace SourceCode.Sync
{
    /// <summary>
    /// Represents a sync object key or unique identifier that is cross platform.
    /// </summary>
    public class SyncKey
    {
        /// <summary>
        /// Gets the value of the key.
        /// </summary>
        public IReadOnlyList<byte> Value { get; }

        /// <summary>
        /// Gets an empty instance of the keys.
        /// </summary>
        public static SyncKey Empty { get; } = new SyncKey();

        /// <summary>
        /// Gets the get hash of the key.
        /// </summary>
        public long Hash { get; }

        /// <summary>
        /// Gets the original value that the key was generated from.
        /// </summary>
        public string StringValue { get; }

        /// <summary>
        /// Gets a value indicating whether this key has a value.
        /// </summary>
        public bool HasValue => Value != null;

        /// <summary>
        /// Creates a new 64-bit CityHash instance on every access.
        /// </summary>
        private static ICityHash CityHash => CityHashFactory.Instance.Create(new CityHashConfig { HashSizeInBits = 64 });

        /// <summary>
        /// Used only for Empty, whose Value stays null, so HasValue is false and Hash is 0.
        /// </summary>
        private SyncKey()
        {
        }

        internal SyncKey(byte[] key, string stringValue) : this()
        {
            Value = key ?? throw new ArgumentException(nameof(key));
            Hash = GenerateHash(key);
            StringValue = stringValue;
        }

        /// <summary>
        /// Creates a new key using a string value.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static SyncKey Create(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentException(nameof(key));
            }

            // UTF-8 without a byte order mark, so equal strings always give equal bytes. Blank
            // strings are refused.
            return new SyncKey(GetStorage(new UTF8Encoding(false).GetBytes(key), PropertyType.String), key);
        }

        /// <summary>
        /// Creates a new key using a int value.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static SyncKey Create(int key)
            => new SyncKey(GetStorage(BitConverter.GetBytes(key), PropertyType.Int32), key.ToString());

        /// <summary>
        /// Creates a new key using a byte array value.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static SyncKey Create(byte[] key)
            => new SyncKey(GetStorage(key, PropertyType.ByteList), Encoding.UTF8.GetString(key));

        /// <summary>
        /// Creates a new key using a long value.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static SyncKey Create(long key)
            => new SyncKey(GetStorage(BitConverter.GetBytes(key), PropertyType.Int64), key.ToString());

        /// <summary>
        /// Creates a new key using a Guid value.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static SyncKey Create(Guid key)
            => new SyncKey(GetStorage(key.ToByteArray(), PropertyType.Guid), key.ToString());

        /// <summary>
        /// Output is one longer than the input: a 16-byte Guid gives 17 bytes, with the
        /// PropertyType in byte 0, so equal bytes of different types give different keys.
        /// </summary>
        internal static byte[] GetStorage(byte[] array, PropertyType type)
        {
            if (array == null)
            {
                throw new ArgumentException(nameof(array));
            }
            if (array.Length == 0)
            {
                throw new ArgumentException(nameof(array));
            }

            // The first byte represents the type of the object (PropertyType)

            var storage = new byte[1 + array.Length];
            // The cast keeps only the low 8 bits of the enum value.
            storage[0] = (byte)type;
            Buffer.BlockCopy(array, 0, storage, 1, array.Length);
            return storage;
        }

        internal static long GenerateHash(IReadOnlyList<byte> value)
        {
            if (value == null)
            {
                throw new ArgumentException(nameof(value));
            }

            // Hashes in 64-byte chunks: a 17-byte key is one chunk, while 130 bytes make chunks of
            // 64, 64 and 2.
            const int maxByteSizeToProcess = 64;
            long reducedHash = 0;
            for (int i = 0; i < value.Count; i += maxByteSizeToProcess)
            {
                var chunk = value.Skip(i).Take(maxByteSizeToProcess).ToArray();
                using (var stream = new MemoryStream())
                {
                    var formatter = new BinaryFormatter();
                    // Hashes the BinaryFormatter output of each chunk, not the raw bytes, so the
                    // hash depends on that format.
                    formatter.Serialize(stream, chunk);
                    var chunkHash = BitConverter.ToInt64(CityHash.ComputeHash(stream.ToArray()).Hash, 0);
                    // XOR ignores order, so reordered chunks give the same hash, and two identical
                    // chunks cancel to zero. An empty list hashes to 0.
                    reducedHash = (reducedHash ^ (chunkHash));
                }
            }
            return reducedHash;
        }
    }
}
