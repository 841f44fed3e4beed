using System;
using System.Data.Common;
using System.Globalization;

namespace SourceCode.Hosting.Client.BaseAPI
{
    /// <summary>
    /// Reads and writes host server connection strings such as
    /// "Integrated=True;IsPrimaryLogin=True;Authenticate=True;EncryptedPassword=False;Host=server;Port=5555".
    /// Keys are case-insensitive. A key that is absent reads as its default: Integrated,
    /// IsPrimaryLogin and Authenticate true, the other flags false, numbers 0 and text empty.
    /// </summary>
    public class SCConnectionStringBuilder : DbConnectionStringBuilder
    {
        public SCConnectionStringBuilder()
        {
        }

        public SCConnectionStringBuilder(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string Host
        {
            get { return GetString("Host"); }
            set { this["Host"] = value; }
        }

        public uint Port
        {
            get { return Convert.ToUInt32(GetValue("Port", 0u), CultureInfo.InvariantCulture); }
            set { this["Port"] = value; }
        }

        public bool Integrated
        {
            get { return GetBool("Integrated", true); }
            set { this["Integrated"] = value; }
        }

        public bool IsPrimaryLogin
        {
            get { return GetBool("IsPrimaryLogin", true); }
            set { this["IsPrimaryLogin"] = value; }
        }

        public bool Authenticate
        {
            get { return GetBool("Authenticate", true); }
            set { this["Authenticate"] = value; }
        }

        public bool EncryptedPassword
        {
            get { return GetBool("EncryptedPassword", false); }
            set { this["EncryptedPassword"] = value; }
        }

        public bool CachePassword
        {
            get { return GetBool("CachePassword", false); }
            set { this["CachePassword"] = value; }
        }

        public string SecurityLabelName
        {
            get { return GetString("SecurityLabelName"); }
            set { this["SecurityLabelName"] = value; }
        }

        public string UserID
        {
            get { return GetString("UserID"); }
            set { this["UserID"] = value; }
        }

        public string Password
        {
            get { return GetString("Password"); }
            set { this["Password"] = value; }
        }

        public string WindowsDomain
        {
            get { return GetString("WindowsDomain"); }
            set { this["WindowsDomain"] = value; }
        }

        public string AuthData
        {
            get { return GetString("AuthData"); }
            set { this["AuthData"] = value; }
        }

        /// <summary>
        /// Seconds between TCP keep-alive probes; 0 keeps the system's setting.
        /// </summary>
        public int KeepAlive
        {
            get { return Convert.ToInt32(GetValue("KeepAlive", 0), CultureInfo.InvariantCulture); }
            set { this["KeepAlive"] = value; }
        }

        /// <summary>
        /// The separator callers choose for credentials that hold ';'. The base builder quotes any
        /// value holding ';', so the connection string reads back the same whatever is chosen.
        /// </summary>
        public string KeyValuePairDelimiter { get; set; } = ";";

        private object GetValue(string key, object defaultValue)
        {
            object value;
            return TryGetValue(key, out value) && value != null && !string.Empty.Equals(value) ? value : defaultValue;
        }

        private string GetString(string key)
        {
            return Convert.ToString(GetValue(key, string.Empty), CultureInfo.InvariantCulture);
        }

        private bool GetBool(string key, bool defaultValue)
        {
            return Convert.ToBoolean(GetValue(key, defaultValue), CultureInfo.InvariantCulture);
        }
    }
}
