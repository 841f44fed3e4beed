/*
 * Converts a Mapper to and from BinaryFormatter bytes, and also reads from a Base64 string.
 * Reading goes from string to bytes to a memory stream to a formatter. That formatter's binder
 * throws SerializationException for any type other than the listed mapping types or arrays and
 * List<T> of them. Writing uses a plain formatter without that binder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using SourceCode.EventBus.Authoring;
using SourceCode.EventBus.Common;
using SourceCode.EventBus.Mapping.Common;

namespace SourceCode.EventBus.Mapping
{
    public class Serialization
    {
        public static Mapper DeSerialize(string data)
        {
            // Malformed Base64 throws FormatException before any deserialization is attempted.
            return DeSerialize(Convert.FromBase64String(data));
        }

        public static Mapper DeSerialize(byte[] bufferToRead)
        {
            // Null or zero-length input returns null instead of letting the formatter fail on an
            // empty stream.
            if ((bufferToRead == null) || (bufferToRead.Length == 0))
            {
                return null;
            }

            MemoryStream stream = null;
            try
            {
                var bf = new BinaryFormatter();
                bf.Binder = new MapperSerializationBinder();
                stream = new MemoryStream();
                stream.Write(bufferToRead, 0, bufferToRead.Length);
                // Write leaves the position at the end, so without rewinding Deserialize would
                // start past the data.
                stream.Seek(0, SeekOrigin.Begin);
                // An allowed root object that is not a Mapper, such as a List<Field>, fails here
                // with InvalidCastException.
                Mapper mapData = (Mapper)bf.Deserialize(stream);
                stream.Close();
                stream.Dispose();
                // Nulling after the explicit dispose keeps finally from disposing again, so
                // finally only acts when Deserialize or the cast threw.
                stream = null;
                return mapData;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Dispose();
                    stream = null;
                }
            }
        }

        public static byte[] Serialize(Mapper mapper)
        {
            var binaryFormatter = new BinaryFormatter();
            MemoryStream ms = new MemoryStream();
            try
            {
                binaryFormatter.Serialize(ms, mapper);
                // ToArray copies everything written, whatever the stream position.
                byte[] buffer = ms.ToArray();
                ms.Close();
                ms.Dispose();
                ms = null;
                mapper = null;
                return buffer;
            }
            finally
            {
                if (ms != null)
                {
                    ms.Dispose();
                    ms = null;
                }
            }
        }

        // Only lets through the types a mapping is made of (and the lists and arrays of them)
        private sealed class MapperSerializationBinder : SerializationBinder
        {
            private static readonly Type[] MappingTypes = { typeof(Mapper), typeof(InputMapping), typeof(PolicyField), typeof(SourceField), typeof(SourceFieldPart), typeof(Common.Return), typeof(Field), typeof(FieldPart) };

            public override Type BindToType(string assemblyName, string typeName)
            {
                // Passing false makes an unresolvable name return null, which is then rejected
                // like a disallowed type.
                Type type = Type.GetType(String.Format("{0}, {1}", typeName, assemblyName), false);
                if (type == null || !IsAllowed(type))
                    throw new SerializationException(String.Format("Type '{0}' is not allowed.", typeName));
                return type;
            }

            private static bool IsAllowed(Type type)
            {
                // Arrays and lists unwrap recursively, so List<Field[]> is checked down to Field.
                if (type.IsArray)
                    return IsAllowed(type.GetElementType());
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                    return IsAllowed(type.GetGenericArguments()[0]);
                // Only exact matches pass, so a subclass of a listed type is rejected.
                return Array.IndexOf(MappingTypes, type) >= 0;
            }
        }
    }
}
