using System;

namespace SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes
{
    /// <summary>
    /// The list holding the model's tracked references.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class TrackedReferenceListAttribute : Attribute
    {
    }
}
