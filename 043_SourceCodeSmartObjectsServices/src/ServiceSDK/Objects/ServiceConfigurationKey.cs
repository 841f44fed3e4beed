/*
 * Identifies a configuration setting by its name and carries its required and protected flags.
 * Equality and hashing use only the name, so two keys with the same name but different flags count
 * as the same dictionary key, and a plain string name can find an entry.
 */
namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects
{

    #region ServiceConfigurationKey

    internal sealed class ServiceConfigurationKey : System.MarshalByRefObject
    {
        /// <summary>
        /// The service configuration key key name
        /// </summary>
        private System.String _key;
        /// <summary>
        /// The service configuration key required property
        /// </summary>
        private System.Boolean _isRequired = false;
        /// <summary>
        /// Whether or not the field requires encryption or decryption
        /// </summary>
        private System.Boolean _isProtectedField = false;

        internal ServiceConfigurationKey(System.String key, System.Boolean isrequired, System.Boolean isProtectedField)
        {
            Key = key;
            IsRequired = isrequired;
            IsProtectedField = isProtectedField;
        }

        internal System.String Key
        {
            get { return _key; }
            set { _key = value;}
        }

        internal System.Boolean IsRequired
        {
            get { return _isRequired; }
            set { _isRequired = value;}
        }

        internal System.Boolean IsProtectedField
        {
            get { return _isProtectedField; }
            set { _isProtectedField = value; }
        }

        /// <summary>
        /// A string or another key matches by an ordinal, case-sensitive comparison of names; any
        /// other object falls back to reference equality.
        /// </summary>
        public override System.Boolean Equals(System.Object obj)
        {
            if (obj is System.String)
            {
                return Key.Equals((System.String) obj);
            }
            else if (obj is ServiceConfigurationKey)
            {
                return Key.Equals(((ServiceConfigurationKey) obj).Key);
            }

            return base.Equals (obj);
        }

        /// <summary>
        /// Returns the name's own hash code, so a lookup by plain string lands in the same bucket
        /// as the key.
        /// </summary>
        public override int GetHashCode()
        {
            return Key.GetHashCode();
        }
    }
    
    #endregion
}
