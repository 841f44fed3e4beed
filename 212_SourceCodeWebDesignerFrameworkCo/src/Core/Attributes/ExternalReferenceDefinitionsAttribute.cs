using System;

namespace SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes
{
    /// <summary>
    /// The list holding the model's external reference definitions.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ExternalReferenceDefinitionsAttribute : Attribute
    {
    }
}
