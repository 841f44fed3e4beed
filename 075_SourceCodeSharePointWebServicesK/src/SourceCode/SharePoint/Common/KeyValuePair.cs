using System;

namespace SourceCode.SharePoint.Common
{
    /// <summary>
    /// One named value of a record the web services hand back.
    /// </summary>
    [Serializable]
    public class KeyValuePair
    {
        public string Key { get; set; }
        public string Value { get; set; }

        public KeyValuePair()
        {
        }

        public KeyValuePair(string key, string value)
        {
            Key = key;
            Value = value;
        }
    }
}
