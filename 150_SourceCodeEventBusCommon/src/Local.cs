/*
 * A plain name and value string pair, collected by Locals and looked up there by name.
 */
using System;

namespace SourceCode.EventBus.Common
{
    /// <summary>
    /// Summary description for Local.
    /// </summary>
    [Serializable]
    public class Local
    {
        public string Name;
        public string Value;
        public Local(string name, string value)
        {
            this.Name = name;
            this.Value = value;
        }
    }
}
