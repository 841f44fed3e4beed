// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System.Collections.Generic;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>The base shape and the additional properties a request asks for.</summary>
    public class PropertySet : List<PropertyDefinitionBase>
    {
        /// <summary>
        /// These shared sets are ordinary mutable lists in this stub, so adding to one changes it
        /// for every caller, unlike the EWS managed API, whose IdOnly and FirstClassProperties sets
        /// are read-only and throw when modified.
        /// </summary>
        public static readonly PropertySet IdOnly = new PropertySet(BasePropertySet.IdOnly);
        public static readonly PropertySet FirstClassProperties = new PropertySet(BasePropertySet.FirstClassProperties);

        public PropertySet()
            : this(BasePropertySet.FirstClassProperties)
        {
        }

        public PropertySet(BasePropertySet basePropertySet)
        {
            BasePropertySet = basePropertySet;
        }

        public PropertySet(BasePropertySet basePropertySet, params PropertyDefinitionBase[] additionalProperties)
            : base(additionalProperties)
        {
            BasePropertySet = basePropertySet;
        }

        public PropertySet(params PropertyDefinitionBase[] additionalProperties)
            : this(BasePropertySet.IdOnly, additionalProperties)
        {
        }

        public PropertySet(BasePropertySet basePropertySet, IEnumerable<PropertyDefinitionBase> additionalProperties)
            : base(additionalProperties ?? new PropertyDefinitionBase[0])
        {
            BasePropertySet = basePropertySet;
        }

        public PropertySet(IEnumerable<PropertyDefinitionBase> additionalProperties)
            : this(BasePropertySet.IdOnly, additionalProperties)
        {
        }

        public BasePropertySet BasePropertySet { get; set; }

        public static implicit operator PropertySet(BasePropertySet basePropertySet)
        {
            return new PropertySet(basePropertySet);
        }
    }
}
