using System;

namespace SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes
{
    /// <summary>
    /// The property exists only in the browser designer's model.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ClientSideOnlyAttribute : Attribute
    {
    }
}
