using System;

namespace SourceCode.EventBus.Common
{
    /// <summary>
    /// Summary description for ResolvedInput.
    /// </summary>
    [Serializable]
    public class ResolvedInput
    {
        public string Name;
        public string Type;
        public bool IsList = false;
        public bool IsRequired = false;
        /// <summary>
        /// Value is typed as object, so any XML serializer must be told the runtime types it may
        /// hold.
        /// </summary>
        public object Value;

        // Default Constructor - Make this default constructor public to make the ResolvedInput class as xml serializable..
        public ResolvedInput()
        {
        }

        /// <summary>
        /// Value stays null here until it is assigned later.
        /// </summary>
        public ResolvedInput(string name, string type, bool isList, bool isRequired)
        {
            Name = name;
            Type = type;
            IsList = isList;
            IsRequired = isRequired;
        }

        public ResolvedInput(string name, string type, bool isList, bool isRequired, object value)
        {
            Name = name;
            Type = type;
            IsList = isList;
            IsRequired = isRequired;
            Value = value;
        }
    }
}
