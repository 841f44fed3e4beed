namespace SourceCode.Forms.Controls.Web.Shared
{
    using System;

    /// <summary>
    /// Marks a property of an <see cref="ExtenderControlBase"/> that is sent to the client
    /// behavior; <see cref="ClientPropertyNameAttribute"/> gives its client name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ExtenderControlPropertyAttribute : Attribute
    {
    }
}
