/*
 * Holds a name and value pair that cannot be changed from outside and is archived as the name
 * followed by the value.
 */
using System;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime
{
    /// <exclude />
    internal sealed class Setting
    {
        internal const String COLLECTION_NODE_NAME = "Settings";

        internal const String ITEM_NODE_NAME = "Setting";

        internal Setting()
        { }

        internal Setting(String name, String value)
        {
            Name = name;
            Value = value;
        }

        internal String Name
        {
            get; private set;
        }

        internal String Value
        {
            get; private set;
        }

        internal void Save(ArchiveX ax)
        {
            ax.AddString(Name);
            ax.AddString(Value);
        }
    }
}
