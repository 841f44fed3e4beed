using System;

namespace SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes
{
    /// <summary>
    /// The property must be set; on a type, Name says which inherited property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Interface, AllowMultiple = true)]
    public sealed class RequiredPropertyAttribute : Attribute
    {
        public string Name { get; set; }
    }
}
