using System;

namespace SourceCode.EventBus.Common
{
    /// <summary>
    /// Summary description for Return.
    /// </summary>
    [Serializable]
    public class Return
    {
        public string Name;
        public string Type;
        public bool IsList = false;
        public bool IsSelected = false;
        /// <summary>
        /// Held as object, which has the same XML serialization type concern as
        /// ResolvedInput.Value.
        /// </summary>
        public object Value;

        // Default Constructor - Make this default constructor public to make the Return class as xml serializable.
        public Return()
        {
        }

        public Return(string name, string type, bool isList, bool isSelected, object value)
        {
            Name = name;
            Type = type;
            IsList = isList;
            IsSelected = isSelected;
            Value = value;
        }
    }
}
