using System;

namespace SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes
{
    /// <summary>
    /// Whether the property holds components, each built from its own componentId.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class PropertyDefinitionAttribute : Attribute
    {
        public bool IsComponent { get; set; }
    }
}
