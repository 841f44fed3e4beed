using System;

namespace SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes
{
    /// <summary>
    /// Adds a property that shows the enum value's display text under PropertyName.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class EnumLookupBindingAttribute : Attribute
    {
        public EnumLookupBindingAttribute(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; }
    }
}
