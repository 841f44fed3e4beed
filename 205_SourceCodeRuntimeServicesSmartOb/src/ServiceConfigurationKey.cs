/*
 * Names a configuration setting and records whether it is required; it serves as the key type of
 * ServiceConfiguration.Settings.
 */
namespace SourceCode.Runtime.Services.SmartObjects
{
    internal class ServiceConfigurationKey : IServiceConfigurationKey
    {
        public ServiceConfigurationKey(string key, bool isrequired)
        {
            Key = key;
            IsRequired = isrequired;
        }

        public bool IsRequired { get; set; }

        public string Key { get; set; }

        /// <summary>
        /// Equality and hash use Key alone, with an ordinal, case-sensitive string comparison.
        /// IsRequired is ignored, so "a"/true and "a"/false count as the same key, and a null Key
        /// hashes to 0.
        /// </summary>
        public override bool Equals(object obj)
        {
            ServiceConfigurationKey key = obj as ServiceConfigurationKey;
            if(key == null)
            {
                return false;
            }

            return object.Equals(key.Key, this.Key);
        
        }

        public override int GetHashCode()
        {
            if(Key != null)
            {
                return Key.GetHashCode();
            }

            return 0;
        }

        public override string ToString()
        {
            return Key;
        }
    }
}
