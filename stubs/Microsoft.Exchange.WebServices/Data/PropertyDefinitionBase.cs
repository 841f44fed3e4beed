// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>A property of an item or folder: its element name, field URI and value type.</summary>
    public abstract class PropertyDefinitionBase
    {
        internal PropertyDefinitionBase(string xmlName, string fieldUri, Type valueType)
        {
            XmlName = xmlName;
            FieldUri = fieldUri;
            ValueType = valueType;
        }

        internal string XmlName { get; private set; }
        internal string FieldUri { get; private set; }
        internal Type ValueType { get; private set; }

        public Type Type
        {
            get { return ValueType; }
        }

        public override string ToString()
        {
            return XmlName;
        }
    }
}
