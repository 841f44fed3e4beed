using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Services.ServiceSDK
{
    /// <summary>
    /// Xml Serializer cache. Recommended to always be used when serializing/deserializing XML that is 
    /// also used elsewhere in the entire ServiceSDK code.
    /// 
    /// Use the Instance property to obtain the static instance of the SerializeCache class.
    /// </summary>
    public class SerializerCache
    {
        /// <summary>
        /// Singleton instance of SerializerCache
        /// </summary>
        public static readonly SerializerCache Instance = new SerializerCache();

        /// <summary>
        /// Keyed by type handle; guarded by locking on this dictionary itself.
        /// </summary>
        Dictionary<RuntimeTypeHandle, XmlSerializer> _cachedObjects = new Dictionary<RuntimeTypeHandle, XmlSerializer>();

        private SerializerCache()
        { }

        /// <summary>
        /// Returns a <see cref="XmlSerializer"/> for the specified <paramref name="runtimeTypeHandle"/>.
        /// </summary>
        public XmlSerializer GetSerializer(RuntimeTypeHandle runtimeTypeHandle)
        {
            return AutoSerializer(runtimeTypeHandle);
        }

        public XmlSerializer GetSerializer<T>()
        {
            return AutoSerializer(typeof(T).TypeHandle);
        }

        /// <summary>
        /// Null is rejected here; the handle overloads take a struct and cannot receive null.
        /// </summary>
        public XmlSerializer GetSerializer(Type type)
        {
            if (type == null)
                throw new ArgumentNullException("type");


            return GetSerializer(type.TypeHandle);
        }


        /// <summary>
        /// Retrieves a cached serializer for the specified <see cref="RuntimeTypeHandle"/>. If no such
        /// serializer currently exists, a new one will be constructed and cached.
        /// 
        /// Caching can have a dramatic affect on performance, please do use this method in 
        /// preference to direct instantiation of XmlSerializer.
        /// </summary>
        /// <param name="rth">The <see cref="RuntimeTypeHandle"/> referencing the Type 
        /// for which we want to obtain a <see cref="XmlSerializer"/> instance.</param>
        /// <returns>Cached instance of <see cref="XmlSerializer"/> for the type referenced by <paramref name="rth"/>.</returns>
        private XmlSerializer AutoSerializer(RuntimeTypeHandle rth)
        {
            XmlSerializer serializer;

            // The lookup and add share one lock so two threads cannot both create and add a
            // serializer for the same type; Add would throw on the duplicate.
            lock (_cachedObjects)
            {
                // Check if Serializer already exists in our cache
                if (TryGetSerializer(rth, out serializer))
                    return serializer;

                // Since we're here, we need to create a new serializer for the type
                serializer = new XmlSerializer(Type.GetTypeFromHandle(rth));

                // Remove any old one that may be there (probably not needed)
                _cachedObjects.Remove(rth);

                // Finally add the new serializer to the cache
                _cachedObjects.Add(rth, serializer);
            }

            return serializer;
        }

        private bool TryGetSerializer(RuntimeTypeHandle rth, out XmlSerializer serializer)
        {
            // Re-entering the same lock from AutoSerializer is allowed because Monitor locks are
            // reentrant.
            lock (_cachedObjects)
            {
                return _cachedObjects.TryGetValue(rth, out serializer);
            }
        }
    }
}
