using System;

namespace SourceCode.Forms.Controls.Web.Framework
{
  /// <summary>
  /// Marks a <see cref="Control"/> class with a <see cref="CssResource"/> for registration at the page level.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  public sealed class CssResourceAttribute : Attribute
  {
    /// <summary>
    /// Get the embedded css resource name.
    /// </summary>
    public string ResourceName { get; private set; }

    /// <summary>
    /// Specify if the resource is rendered/undrendered during Runtime (Default) and/or Design mode.
    /// </summary>
    public Shared.ControlState ControlStates { get; set; }

    /// <summary>
    /// Marks a <see cref="Control"/> class with a <see cref="CssResource"/> for registration at the page level.
    /// </summary>
    /// <param name="resourceName">Pass empty string to render inline</param>
    public CssResourceAttribute(string resourceName)
    {
      // An empty name means the css is rendered inline rather than as a resource reference.
      ResourceName = resourceName;
      // Runtime is the default state. Set ControlStates to include design mode when the resource
      // is also needed there.
      ControlStates = Shared.ControlState.Runtime;
    }
  }
}
