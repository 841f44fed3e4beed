/*
 * Reports style profiles that are not checked out; StyleProfiles lists each one by guid and name
 * and is carried through serialization under the key StyleProfiles.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace SourceCode.Forms.Management
{
  [Serializable]
  public class StyleProfilesNotCheckedOutException : FormsManagementException
  {
    private Collection<StyleProfileInfo> _StyleProfiles;

    /// <summary>
    /// The message comes from the ErrorStyleProfilesNotCheckedOut resource with no arguments, and
    /// the list starts empty.
    /// </summary>
    public StyleProfilesNotCheckedOutException() :
      base(SR.GetString("ErrorStyleProfilesNotCheckedOut"))
    {
    }

    public StyleProfilesNotCheckedOutException(string message, Exception inner) :
      base(message, inner) { }

    protected StyleProfilesNotCheckedOutException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      _StyleProfiles = (Collection<StyleProfileInfo>)info.GetValue("StyleProfiles", typeof(Collection<StyleProfileInfo>));
    }

    [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      // Going through the property writes an empty collection instead of null when nothing was
      // added.
      info.AddValue("StyleProfiles", StyleProfiles);
      base.GetObjectData(info, context);
    }

    public Collection<StyleProfileInfo> StyleProfiles
    {
      get
      {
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
