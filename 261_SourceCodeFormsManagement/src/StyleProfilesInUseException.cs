/*
 * Reports style profiles that are still in use. The count passed to one constructor only shapes
 * the message, while StyleProfiles is a separate list the thrower may fill, serialized under the
 * key StyleProfiles.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace SourceCode.Forms.Management
{
  [Serializable]
  public class StyleProfilesInUseException : FormsManagementException
  {
    private Collection<StyleProfileInfo> _StyleProfiles;

    /// <summary>
    /// The count is not checked against StyleProfiles; for example, new
    /// StyleProfilesInUseException(3) starts with an empty list.
    /// </summary>
    public StyleProfilesInUseException(int count) :
      base(SR.GetString("ErrorStyleProfilesInUse", count))
    {
    }

    /// <summary>
    /// Keeps the default Exception message.
    /// </summary>
    public StyleProfilesInUseException()
    {
    }

    public StyleProfilesInUseException(string message, Exception inner) :
      base(message, inner) { }

    protected StyleProfilesInUseException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      // A stored null is replaced by an empty list on first read.
      _StyleProfiles = (Collection<StyleProfileInfo>)info.GetValue("StyleProfiles", typeof(Collection<StyleProfileInfo>));
    }

    [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      info.AddValue("StyleProfiles", StyleProfiles);
      base.GetObjectData(info, context);
    }

    public Collection<StyleProfileInfo> StyleProfiles
    {
      get
      {
        // Lazy creation keeps StyleProfiles non-null for callers and for GetObjectData.
        if (_StyleProfiles == null)
          _StyleProfiles = new Collection<StyleProfileInfo>();

        return _StyleProfiles;
      }
    }

    [Serializable]
    [DebuggerDisplay("{Name} ({Guid})")]
    public class StyleProfileInfo
    {
      public StyleProfileInfo(Guid guid, string name)
      {
        Guid = guid;
        Name = name;
      }

      public Guid Guid { get; private set; }

      public string Name { get; private set; }
    }
  }
}
