/*
 * Keeps process-wide per-type answers behind a lazily created singleton. One cache records whether
 * a type has ignored types, as stored by callers. The other records whether a type survives a
 * serialize-then-deserialize round trip through an endpoint formatter, which is worked out here on
 * first request. Each cache has its own lock, so both can be used at once from different threads
 * while each dictionary is touched by one thread at a time.
 */
using System;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;

namespace SourceCode.SmartObjects.Services.Endpoints.ODataV4.Extensions
{
    internal sealed class InstanceCache
    {
        /// <summary>
        /// Lazy&lt;T&gt; built with only a factory uses its thread-safe mode, so only one instance
        /// is ever created.
        /// </summary>
        private static readonly Lazy<InstanceCache> lazy = new Lazy<InstanceCache>(() => new InstanceCache());
        private readonly Dictionary<Type, bool> _hasIgnoreTypesCache = new Dictionary<Type, bool>();
        private readonly Dictionary<Type, bool> _isSerializableAndDeserializableCache = new Dictionary<Type, bool>();
        private object _hasIgnoreTypesLock = new object();
        private object _isSerializableAndDeserializableLock = new object();

        private InstanceCache() { }

        internal static InstanceCache Instance => lazy.Value;

        /// <summary>
        /// The first value stored for a type wins; later calls for the same type are ignored and do
        /// not overwrite it.
        /// </summary>
        internal void AddHasIgnoredTypes(Type type, bool hasIgnoredTypes)
        {
            lock (_hasIgnoreTypesLock)
            {
                if (!_hasIgnoreTypesCache.ContainsKey(type))
                {
                    _hasIgnoreTypesCache.Add(type, hasIgnoredTypes);
                }
            }
        }

        /// <summary>
        /// Null means nothing has been stored for the type yet, as distinct from a stored false.
        /// </summary>
        internal bool? HasIgnoredTypes(Type type)
        {
            lock (_hasIgnoreTypesLock)
            {
                if (_hasIgnoreTypesCache.ContainsKey(type))
                {
                    return _hasIgnoreTypesCache[type];
                }

                return null;
            }
        }

        /// <summary>
        /// The check runs and its result is cached under the lock, so concurrent callers asking
        /// about a new type wait and then reuse one result. The formatter passed on the first call
        /// for a type decides the answer every later caller gets, whichever formatter those callers
        /// pass.
        /// </summary>
        internal bool IsSerializableAndDeserializable(Type type, IEndpointFormatter endpointFormatter)
        {
            lock (_isSerializableAndDeserializableLock)
            {
                // Results are keyed by the type GetComplexType returns, not by the type passed in.
                Type complexType = type.GetComplexType();
                if (!_isSerializableAndDeserializableCache.ContainsKey(complexType))
                {
                    bool result;

                    // Simple types, enums, arrays or enumerables and void count as usable without
                    // a trial. Interfaces, abstract types and delegates cannot be instantiated for
                    // a trial, so they are false.
                    if (complexType.IsSimpleType() || complexType.IsEnum || complexType.IsArrayOrEnumerable() || complexType == typeof(void))
                    {
                        result = true;
                    }
                    else if (complexType.IsInterface || complexType.IsAbstract || typeof(Delegate).IsAssignableFrom(complexType))
                    {
                        result = false;
                    }
                    else
                    {
                        try
                        {
                            // Any other type is instantiated and round-tripped. An exception from
                            // creation, serialization or deserialization, or an empty serialized
                            // string, gives false.
                            object instance = complexType.CreateInstance();
                            string serilizedValue = endpointFormatter.Serialize(instance, complexType);

                            if (!string.IsNullOrEmpty(serilizedValue))
                            {
                                endpointFormatter.Deserialize(serilizedValue, complexType);
                                result = true;
                            }
                            else
                            {
                                result = false;
                            }
                        }
                        catch
                        {
                            result = false;
                        }
                    }

                    if (!_isSerializableAndDeserializableCache.ContainsKey(complexType))
                    {
                        _isSerializableAndDeserializableCache.Add(complexType, result);
                    }
                }

                return _isSerializableAndDeserializableCache[complexType];
            }
        }

    }
}
