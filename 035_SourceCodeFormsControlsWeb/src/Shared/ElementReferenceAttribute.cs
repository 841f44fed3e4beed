namespace SourceCode.Forms.Controls.Web.Shared
{
    using System;

    /// <summary>
    /// Marks a property of an <see cref="ExtenderControlBase"/> whose value names a server control that the client
    /// behavior takes as an element.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ElementReferenceAttribute : Attribute
    {
    }
}
