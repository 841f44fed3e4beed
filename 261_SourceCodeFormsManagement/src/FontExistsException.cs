/*
 * Signals a font that already exists, and keeps its name both in the resource message and in the
 * Name property.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace SourceCode.Forms.Management
{
  [Serializable]
  public class FontExistsException : FormsManagementException
  {
    public FontExistsException(string name) :
      base(SR.GetString("ErrorFontExists", name))
    {
      Name = name;
    }

    public string Name { get; private set; }

    /// <summary>
    /// Reads Name under the same key that GetObjectData writes, so the two must change together.
    /// </summary>
    protected FontExistsException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      Name = (string)info.GetValue("Name", typeof(string));
    }

    [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      info.AddValue("Name", Name);
      base.GetObjectData(info, context);
    }
  }
}
