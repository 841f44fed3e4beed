using System;

namespace SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes
{
    /// <summary>
    /// The items of the array are resolved by the static lookup ResolverClass, keyed by the item property PropertyBinding.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class CustomArrayItemResolverAttribute : Attribute
    {
        public string PropertyBinding { get; set; }

        public Type ResolverClass { get; set; }
    }
}
