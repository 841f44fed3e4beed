namespace SourceCode.SmartObjects.Services.K2Management.Extensions
{
    using System.IO;
    using System.Xml.Serialization;
    using SourceCode.SmartObjects.Services.ServiceSDK;

    /// <summary>
    /// Extensions to <see cref="System.Xml.Serialization.IXmlSerializable"/>.
    /// </summary>
    internal static class IXmlSerializableExtensions
    {
        /// <summary>
        /// Creates a deep-clone of the given Item.  A deep-clone will return an exact replica of the
        /// initial object, but is only supported by objects that can be serialized.
        /// </summary>
        /// <typeparam name="T">A IXmlSerializable coompliant type.</typeparam>
        /// <param name="value">The item to clone.</param>
        /// <returns>A cloned replica of type <typeparamref name="T"/>.</returns>
        internal static T DeepClone<T>(this T value)
            where T : IXmlSerializable
        {
            // Round-trips through XML in memory. Members the serializer skips are lost, and the
            // copy shares no references with the source.
            using (var stream = new MemoryStream())
            {
                var serializer = SerializerCache.Instance.GetSerializer<T>();
                serializer.Serialize(stream, value);
                // The stream is rewound so that deserialization starts at the beginning of what
                // was just written.
                stream.Seek(0, SeekOrigin.Begin);

                return (T)serializer.Deserialize(stream);
            }
        }
    }
}
