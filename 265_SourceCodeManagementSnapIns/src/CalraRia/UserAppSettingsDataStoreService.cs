namespace SourceCode.Management.SnapIns.CalraRia
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.IO;
    using System.Runtime.Serialization.Formatters.Binary;
    using SourceCode.Management.Controls.Framework;
    using SourceCode.Management.SnapIns.Common;

    /// <summary>
    /// A modern (2.0+) implementation of <see cref="IDataStoreService"/> that allows remembering key/value pairs in user scope configuration.
    /// </summary>
    public class UserAppSettingsDataStoreService : IDataStoreService, IServiceProvider
    {
        /// <summary>
        /// Represents the value saved when <see langword="null"/> is stored for a key.
        /// </summary>
        private const string nullString = "##NULL##";

        /// <summary>
        /// Stores a key/type collection based on recorded key value.
        /// </summary>
        private static KeyTypeMappings keyTypeMappings = new KeyTypeMappings();

        /// <summary>
        /// May be null, in which case GetService always returns null.
        /// </summary>
        private IServiceProvider serviceProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserAppSettingsDataStoreService"/> that resolves services through the specified <paramref name="serviceProvider"/>.
        /// </summary>
        /// <param name="serviceProvider">The service provider used to resolve requested services.</param>
        public UserAppSettingsDataStoreService(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
        }

        /// <summary>
        /// A private serializable class used for storing type mapping.
        /// </summary>
        [Serializable]
        private class KeyTypeMapping
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="KeyTypeMapping"/> based on specified key value and its corresponding value type.
            /// </summary>
            /// <param name="key">Represents the key value.</param>
            /// <param name="valueType">Represents the key corresponding value type.</param>
            public KeyTypeMapping(object key, Type valueType)
            {
                this.Key = key;
                this.ValueType = valueType;
                // Anything that is neither primitive nor a string is stored as base64 binary; for
                // example an int is stored as "42", while a decimal goes through the serializer.
                this.IsComplexType = (!valueType.IsPrimitive && !valueType.Equals(typeof(string)));
                // Types that cannot be serialized themselves are wrapped in
                // GeneralSerializableAdapter.
                this.IsSerializable = (this.IsComplexType && (valueType.IsSerializable || valueType.GetInterface(typeof(ISerializable).FullName) != null));
            }

            /// <summary>
            /// Gets the key value of current mapping.
            /// </summary>
            public object Key { get; private set; }

            /// <summary>
            /// Gets the value type of current mapping.
            /// </summary>
            public Type ValueType { get; private set; }

            /// <summary>
            /// Gets a value indicating whether current mapping value type is neither a primitive type nor a string.
            /// </summary>
            public bool IsComplexType { get; private set; }

            /// <summary>
            /// Gets a value indicate whether current mapping value is serializable type.
            /// </summary>
            public bool IsSerializable { get; private set; }
        }

        #region IDataStoreService Members

        /// <summary>
        /// Saves the specified settings value in user scope configuration.
        /// </summary>
        /// <param name="key">The key representing the settings.</param>
        /// <param name="value">The value to save.</param>
        /// <exception cref="ArgumentNullException"><paramref name="key"/> is null, or <paramref name="value"/> (which can be null) is null but the key has never been used.</exception>
        void IDataStoreService.SetValue(object key, object value)
        {
            if (key == null)
                throw new ArgumentNullException("key", "The key can not be null.");
            // A null value is only allowed once the key's type is known, because that type cannot
            // be taken from null.
            if (value == null && !keyTypeMappings.ContainsKey(key))
                throw new ArgumentNullException("value", "The value parameter can not be null if the key has never been used.");

            // Records the value's type on first use of the key, saving it under "T:[key]" so it
            // can be read back later.
            KeyTypeMapping keyTypeMapping = keyTypeMappings.GetKeyTypeMapping(key, value);

            // Null is stored as a marker; simple types use ToString, and complex types go on to
            // binary serialization.
            string valueString = (value == null ? nullString : (!keyTypeMapping.IsComplexType ? value.ToString() : null));

            if (valueString == null)
            {
                byte[] serializedValue = ObjectSerialize(keyTypeMapping, value);

                valueString = Convert.ToBase64String(serializedValue);
            }
            
            DataStore.SaveAppSetting(key.ToString(), valueString);
        }

        /// <summary>
        /// Gets the saved value from user scope configuration.
        /// </summary>
        /// <param name="key">The key representing the value.</param>
        /// <returns>The object saved before, or <see langword="null"/> if value does not exist.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="key"/> is null.</exception>
        object IDataStoreService.GetValue(object key)
        {
            if (key == null)
                throw new ArgumentNullException("key", "The key can not be null.");

            KeyTypeMapping keyTypeMapping = keyTypeMappings.GetKeyTypeMapping(key);

            // An unknown key with no saved type returns null and never reaches the store.
            if (keyTypeMapping == null)
                return null;

            string valueString = DataStore.GetAppSetting(key.ToString());

            // A stored null marker is returned as null before base64 decoding or type conversion.
            if (valueString == nullString)
                return null;

            if (keyTypeMapping.IsComplexType)
            {
                byte[] serializedValue = Convert.FromBase64String(valueString);

                return ObjectDeserialize(keyTypeMapping, serializedValue);
            }
            else
                return Convert.ChangeType(valueString, keyTypeMapping.ValueType);
        }

        /// <summary>
        /// Checks the saved setting of the specified key.
        /// </summary>
        /// <param name="key">The key to test.</param>
        /// <param name="value">Not used.</param>
        /// <returns><see langword="true"/> if a setting is saved for the key; otherwise <see langword="false"/>.</returns>
        bool IDataStoreService.HasValue(object key, object value)
        {
            // Returns true when a setting exists.
            return DataStore.GetAppSetting(key.ToString()) != null;
        }

        #endregion

        #region IServiceProvider Members

        public object GetService(Type serviceType)
        {
            if (serviceProvider != null)
                return serviceProvider.GetService(serviceType);
            else
                return null;
        }

        #endregion

        #region Binary Serialize

        private byte[] ObjectSerialize(KeyTypeMapping keyTypeMapping, object objectToSerialize)
        {
            if (!keyTypeMapping.IsSerializable)
                objectToSerialize = new GeneralSerializableAdapter(objectToSerialize);

            byte[] operations = null;

            using (MemoryStream stream = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();

                formatter.Serialize(stream, objectToSerialize);

                operations = stream.ToArray();
            }

            return operations;
        }

        private object ObjectDeserialize(KeyTypeMapping keyTypeMapping, byte[] data)
        {
            object obj;

            using (MemoryStream stream = new MemoryStream(data))
            {
                BinaryFormatter formatter = new BinaryFormatter();

                stream.Position = 0;
                obj = formatter.Deserialize(stream);
            }

            if (!keyTypeMapping.IsSerializable)
                obj = ((GeneralSerializableAdapter)obj).Obj;

            return obj;
        }

        /// <summary>
        /// A serializable class that can be used for unknow serializable paramemter <see cref="obj"/>, if the object itself is non-serializable and have at least one public read-writable property.
        /// </summary>
        [Serializable]
        internal class GeneralSerializableAdapter : ISerializable
        {
            [NonSerialized]
            private object obj;

            public GeneralSerializableAdapter(object o)
            {
                obj = o;
            }

            private GeneralSerializableAdapter(SerializationInfo info, StreamingContext context)
            {
                // The class is looked up in this assembly first, then in the loaded assemblies,
                // and needs a public parameterless constructor.
                string className = info.GetString("class");
                obj = Assembly.GetExecutingAssembly().CreateInstance(className);
                if (obj == null)
                    foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                        if ((obj = assembly.CreateInstance(className)) != null)
                            break;

                foreach (PropertyInfo pi in obj.GetType().GetProperties())
                {
                    // Only writable properties with a matching SerializationInfo Get<TypeName> method,
                    // such as GetInt32 or GetString, are restored; others keep their defaults.
                    MethodInfo mi = typeof(SerializationInfo).GetMethod(String.Format("Get{0}", pi.PropertyType.Name));
                    if (mi != null && pi.CanWrite)
                        pi.SetValue(obj, mi.Invoke(info, new object[] { pi.Name }), null);
                }
            }

            #region ISerializable Members

            public void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue("class", obj.GetType().FullName);

                foreach (PropertyInfo pi in obj.GetType().GetProperties())
                {
                    // Every public property is written, so each must be readable.
                    info.AddValue(pi.Name, pi.GetValue(obj, null));
                }
            }

            #endregion

            /// <summary>
            /// Get the inner object.
            /// </summary>
            public object Obj
            {
                get
                {
                    return this.obj;
                }
            }
        }

        #endregion

        #region KeyTypeMappings

        /// <summary>
        /// The dictionary mirrors the persisted type records; a missing entry is loaded from the
        /// store on demand.
        /// </summary>
        private class KeyTypeMappings : Dictionary<object, KeyTypeMapping>
        {
            #region Members

            private const string keyTypeFormatString = "T:[{0}]";

            #endregion

            #region Constructor

            public KeyTypeMappings()
                : base()
            {
            }

            #endregion

            #region Overriden Methods

            public void Add(object key, object value)
            {
                Type valueType = (value == null ? this.GetKeyType(key) : value.GetType());

                // A new key with a null value and no saved type cannot be mapped.
                if (!base.ContainsKey(key) && valueType == null)
                    throw new ArgumentException("The specified key has not been used and its value type can not be determined.", "key");

                this.Add(key, valueType);
            }

            public void Add(object key, Type valueType)
            {
                if (key == null)
                    throw new ArgumentNullException("key", "The key can not be null.");
                if (valueType == null && !this.ContainsKey(key))
                    throw new ArgumentNullException("valueType", "The valueType parameter can not be null if the key has never been used.");

                bool saveMapping = false;

                // An existing mapping is replaced when a later value of another type is stored.
                if (!base.ContainsKey(key))
                {
                    base.Add(key, new KeyTypeMapping(key, valueType));

                    saveMapping = true;
                }
                else
                {
                    if (this[key] == null || (valueType != null && this[key].ValueType != valueType))
                    {
                        this[key] = new KeyTypeMapping(key, valueType);

                        saveMapping = true;
                    }
                }

                if (saveMapping)
                    this.SaveKeyType(key, valueType);
            }

            /// <summary>
            /// Also loads a persisted type, so this check can add entries to the dictionary.
            /// </summary>
            public new bool ContainsKey(object key)
            {
                if (base.ContainsKey(key) && this[key] != null)
                    return true;
                else
                {
                    Type valueType = this.GetKeyType(key);

                    if (valueType != null)
                        this.Add(key, valueType);

                    return (valueType != null);
                }
            }

            #endregion

            #region Other Methods

            public KeyTypeMapping GetKeyTypeMapping(object key)
            {
                if (key == null)
                    throw new ArgumentNullException("key", "The key can not be null.");

                Type valueType = (base.ContainsKey(key) && this[key] != null) ? (this[key].ValueType) : (this.GetKeyType(key));

                if (valueType != null)
                {
                    this.Add(key, valueType);

                    return this[key];
                }
                else
                    return null;
            }

            public KeyTypeMapping GetKeyTypeMapping(object key, object value)
            {
                if (key == null)
                    throw new ArgumentNullException("key", "The key can not be null.");
                if (value == null && !this.ContainsKey(key))
                    throw new ArgumentNullException("value", "The value parameter can not be null if the key has never been used.");

                this.Add(key, value);

                return this[key];
            }

            #endregion

            #region Private Methods

            private void SaveKeyType(object key, Type valueType)
            {
                DataStore.SaveAppSetting(String.Format(keyTypeFormatString, key), valueType.AssemblyQualifiedName);
            }

            private Type GetKeyType(object key)
            {
                string typeAQN = DataStore.GetAppSetting(String.Format(keyTypeFormatString, key));

                // A type name that cannot be resolved yields null, so the key is treated as
                // unused.
                return (!String.IsNullOrEmpty(typeAQN)) ? (Type.GetType(typeAQN)) : (null);
            }

            #endregion
        }

        #endregion

        /// <summary>
        /// Two public read-write properties of supported types, as the adapter's reflection round
        /// trip requires.
        /// </summary>
        internal class Data
        {
            public int Iv { get; set; }

            public string Sv { get; set; }

            public override string ToString()
            {
                return string.Format("[{0}]:[{1}]", Iv, Sv);
            }
        }
    }
}
