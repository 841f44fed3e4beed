using System;

namespace SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes
{
    /// <summary>
    /// The string property holds a reference path that follows its target when it moves or is renamed.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class TrackingReferenceAttribute : Attribute
    {
    }
}
