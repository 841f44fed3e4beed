using System;

namespace SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes
{
    /// <summary>
    /// The class is generated as a static lookup of its fields.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class StaticLookupClassAttribute : Attribute
    {
    }
}
