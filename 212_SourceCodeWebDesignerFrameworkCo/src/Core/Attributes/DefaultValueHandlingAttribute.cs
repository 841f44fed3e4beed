using System;

namespace SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes
{
    /// <summary>
    /// The property is written even when it holds its default value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class DefaultValueHandlingAttribute : Attribute
    {
    }
}
