/*
 * Pairs each property definition type with display text and builds a fixed list of those pairs for
 * choosing a type. ToString returns only the display text, so anything that shows these objects as
 * strings shows that text rather than the enum value. The list fills itself entirely in its
 * constructor, and later code works with it as an ordinary List.
 */
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.VisualDesigners.Properties;
using System;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.VisualDesigners
{
    public class PropertyDisplayType
    {
        public string Display { get; set; }
        public PropertyDefinitionType Value { get; set; }

        /// <summary>
        /// The enum value comes first and the text second, the reverse of the order in which the
        /// properties are declared above.
        /// </summary>
        public PropertyDisplayType(PropertyDefinitionType value, string display)
        {
            Display = display;
            Value = value;
        }

        /// <summary>
        /// Returns null when Display is null, so text-based consumers get no label for such an
        /// entry.
        /// </summary>
        public override string ToString()
        {
            return Display;
        }
    }

    public class PropertyDisplayTypeList : List<PropertyDisplayType>
    {
        /// <summary>
        /// Each new list holds fresh instances of the 15 entries in the order added. Finding an
        /// entry by Value means scanning the list, and nothing stops callers from adding a
        /// duplicate Value later.
        /// </summary>
        public PropertyDisplayTypeList()
        {
            this.Add(new PropertyDisplayType(PropertyDefinitionType.AutoGuid, SmartObjectResources.PropTypeAutoGuid));
            this.Add(new PropertyDisplayType(PropertyDefinitionType.Autonumber, SmartObjectResources.PropTypeAutonumber));
            this.Add(new PropertyDisplayType(PropertyDefinitionType.DateTime, SmartObjectResources.PropTypeDateTime));
            this.Add(new PropertyDisplayType(PropertyDefinitionType.Date, SmartObjectResources.PropTypeDate));
            this.Add(new PropertyDisplayType(PropertyDefinitionType.Time, SmartObjectResources.PropTypeTime));
            this.Add(new PropertyDisplayType(PropertyDefinitionType.Decimal, SmartObjectResources.PropTypeDecimal));
            this.Add(new PropertyDisplayType(PropertyDefinitionType.File, SmartObjectResources.PropTypeFile));
            this.Add(new PropertyDisplayType(PropertyDefinitionType.Guid, SmartObjectResources.PropTypeGuid));
            this.Add(new PropertyDisplayType(PropertyDefinitionType.HyperLink, SmartObjectResources.PropTypeLink));
            this.Add(new PropertyDisplayType(PropertyDefinitionType.Image, SmartObjectResources.PropTypeImage));
            this.Add(new PropertyDisplayType(PropertyDefinitionType.Memo, SmartObjectResources.PropTypeMemo));
            this.Add(new PropertyDisplayType(PropertyDefinitionType.MultiValue, SmartObjectResources.PropTypeMultivalue));
            this.Add(new PropertyDisplayType(PropertyDefinitionType.Number, SmartObjectResources.PropTypeNumber));
            this.Add(new PropertyDisplayType(PropertyDefinitionType.Text, SmartObjectResources.PropTypeText));
            this.Add(new PropertyDisplayType(PropertyDefinitionType.YesNo, SmartObjectResources.PropTypeYesNo));
        }
    }
}
