/*
 * Attribute marking action properties as required or optional; HasDefault is true only for a
 * non-null DefaultValue.
 */
using System;

namespace SourceCode.Install.Package.Actions
{
  [AttributeUsage(AttributeTargets.Property)]
  public class ActionProperty : Attribute
  {
    public object DefaultValue;
    public bool HasDefault => DefaultValue != null;
    public bool Required;
    public DesiredValueType DesiredValueType;

    public ActionProperty(bool required)
    {
      Required = required;
    }
  }
}
