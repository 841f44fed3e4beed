// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System;

namespace Microsoft.Exchange.WebServices.Data
{
    public class PropertyDefinition : PropertyDefinitionBase
    {
        internal PropertyDefinition(string xmlName, string fieldUri, Type valueType, bool isReadOnly = false)
            : base(xmlName, fieldUri, valueType)
        {
            IsReadOnly = isReadOnly;
        }

        /// <summary>Set by the service only: never written on create or update.</summary>
        internal bool IsReadOnly { get; private set; }

        public string Name
        {
            get { return XmlName; }
        }
    }
}
