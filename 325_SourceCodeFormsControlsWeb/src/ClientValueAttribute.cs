using System;

namespace SourceCode.Forms.Controls.Web
{
  /// <summary>
  /// Names the client value a control property carries and the form its XML takes there.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public sealed class ClientValueAttribute : Attribute
  {
    public ClientValueAttribute(string name, Xml format)
    {
      Name = name;
      Format = format;
    }

    public string Name { get; private set; }

    public Xml Format { get; private set; }
  }
}
