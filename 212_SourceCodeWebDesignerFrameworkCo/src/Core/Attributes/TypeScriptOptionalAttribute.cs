using System;

namespace SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes
{
    /// <summary>
    /// The generated script model may leave the property unset.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class TypeScriptOptionalAttribute : Attribute
    {
    }
}
