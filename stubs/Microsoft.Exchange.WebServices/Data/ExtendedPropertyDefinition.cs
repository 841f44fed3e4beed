// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>A named MAPI property, written as an ExtendedFieldURI.</summary>
    public class ExtendedPropertyDefinition : PropertyDefinitionBase
    {
        public ExtendedPropertyDefinition(Guid propertySetId, string name, MapiPropertyType mapiType)
            : base("ExtendedProperty", null, typeof(string))
        {
            PropertySetId = propertySetId.ToString();
            Name = name;
            MapiType = mapiType;
        }

        public ExtendedPropertyDefinition(DefaultExtendedPropertySet propertySet, string name, MapiPropertyType mapiType)
            : base("ExtendedProperty", null, typeof(string))
        {
            DistinguishedPropertySetId = propertySet;
            Name = name;
            MapiType = mapiType;
        }

        public ExtendedPropertyDefinition(int tag, MapiPropertyType mapiType)
            : base("ExtendedProperty", null, typeof(string))
        {
            // This stub stores any tag as it is, whereas the library throws
            // ArgumentOutOfRangeException for a tag below 0 or above UInt16.MaxValue.
            Tag = tag;
            MapiType = mapiType;
        }

        public int? Tag { get; private set; }
        public string Name { get; private set; }
        public string PropertySetId { get; private set; }
        public DefaultExtendedPropertySet? DistinguishedPropertySetId { get; private set; }
        public MapiPropertyType MapiType { get; private set; }
    }
}
