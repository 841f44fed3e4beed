using System;

namespace SourceCode.Forms.Controls.Web.Framework
{
  /// <summary>
  /// Marks a <see cref="Control"/> method as callable from Javascript via Ajax.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
  public sealed class AjaxMethodAttribute : Attribute
  {
    /// <summary>
    /// Marks a <see cref="Control"/> method as callable from Javascript via Ajax.
    /// </summary>
    public AjaxMethodAttribute()
    {
    }
  }
}
