using System;

namespace SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes
{
    /// <summary>
    /// The generated type is a plain serializable value rather than a component.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class)]
    public sealed class GenerateSerializableAttribute : Attribute
    {
    }
}
