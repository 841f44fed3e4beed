/*
 * Reports a style profile that is still in use. It carries a StyleProfileInfo with the profile's
 * guid and name and a Forms list that the thrower fills with each form that uses the profile. The
 * whole StyleProfileInfo, forms included, is serialized under the key StyleProfile.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace SourceCode.Forms.Management
{
  [Serializable]
  public class StyleProfileInUseException : FormsManagementException
  {
    public StyleProfileInUseException(Guid guid, string name) :
      base(SR.GetString("ErrorStyleProfileInUse", guid, name))
    {
      StyleProfile = new StyleProfileInfo(guid, name);
    }

    /// <summary>
    /// Leaves StyleProfile null and the message at the Exception default, so readers must check
    /// StyleProfile before using it.
    /// </summary>
    public StyleProfileInUseException()
    {
    }

    public StyleProfileInUseException(string message, Exception inner) :
      base(message, inner) { }

    protected StyleProfileInUseException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      StyleProfile = (StyleProfileInfo)info.GetValue("StyleProfile", typeof(StyleProfileInfo));
    }

    [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      info.AddValue("StyleProfile", StyleProfile);
      base.GetObjectData(info, context);
    }

    public StyleProfileInfo StyleProfile { get; private set; }

    [Serializable]
    [DebuggerDisplay("{Name} ({Guid})")]
    public class StyleProfileInfo
    {
      public StyleProfileInfo(Guid guid, string name)
      {
        Guid = guid;
        Name = name;
        // Created together with the profile, so Forms on a newly built info is never null and
        // starts empty for the thrower to fill.
        Forms = new Collection<FormInfo>();
      }

      public Guid Guid { get; private set; }

      public string Name { get; private set; }

      public Collection<FormInfo> Forms { get; private set; }
    }

    [Serializable]
    [DebuggerDisplay("{Name} ({Guid})")]
    public class FormInfo
    {
      public FormInfo(Guid guid, string name)
      {
        Guid = guid;
        Name = name;
      }

      public Guid Guid { get; private set; }

      public string Name { get; private set; }
    }
  }
}
