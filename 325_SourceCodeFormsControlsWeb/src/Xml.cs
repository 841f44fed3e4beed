namespace SourceCode.Forms.Controls.Web
{
  /// <summary>
  /// Forms in which a control's XML value reaches the client (see <see cref="ClientValueAttribute"/>).
  /// </summary>
  public enum Xml
  {
    /// <summary>
    /// The value's elements are written as attributes.
    /// </summary>
    XmlElementsAsAttribute
  }
}
