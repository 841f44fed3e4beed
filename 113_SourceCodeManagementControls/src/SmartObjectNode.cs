using System;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// A SmartObject in the model view.
    /// </summary>
    internal class SmartObjectNode : ComplexTypeNode
    {
        public SmartObjectNode(ComplexType type) : base(type) { }

        /// <summary>
        /// After the service object's SharePoint column references took new values, the SmartObject
        /// properties named after a column's old value take its new one.
        /// </summary>
        internal static void RefactorSharePointColumnAndSmoGuid(ComplexType serviceObject, ComplexType smartObject)
        {
            var columnRefs = serviceObject.References.OfType<PropertyRef>()
                .Where(x => x.Target is TypeRef && ((TypeRef)x.Target).IsInheritedFrom("Field", "urn:SourceCode/SharePoint"));
            foreach (var columnRef in columnRefs)
            {
                var valueChange = columnRef.GetChanges().OfType<PropertyChangeInstruction>().FirstOrDefault(x => x.Property.Name.Equals("Value"));
                if (valueChange == null || valueChange.OldValue == null || columnRef.Value == null)
                    continue;
                var oldValue = ((ValueRef)valueChange.OldValue).GetValueRefFromReference().Value.ToString();
                var newValue = columnRef.Value.GetValueRefFromReference().Value.ToString();
                if (string.Equals(oldValue, newValue))
                    continue;
                foreach (Property property in smartObject.FindItems<Property>(x => x.Name.Equals(oldValue, StringComparison.OrdinalIgnoreCase)))
                    property.Name = newValue;
            }
        }
    }
}
