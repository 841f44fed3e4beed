/*
 * Reports style profiles that another user has checked out. Each StyleProfileInfo records the
 * profile's guid and name plus the holder in CheckedOutBy, and the StyleProfiles list is
 * serialized under the key StyleProfiles.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace SourceCode.Forms.Management
{
  [Serializable]
  public class StyleProfilesCheckedOutByOtherUserException : FormsManagementException
  {
    private Collection<StyleProfileInfo> _StyleProfiles;

    /// <summary>
    /// Uses the shared ErrorCheckedOutByOtherUser text with the plural word for style profiles as
    /// its argument.
    /// </summary>
    public StyleProfilesCheckedOutByOtherUserException() :
      base(SR.GetString("ErrorCheckedOutByOtherUser", Resources.StyleProfilePlural))
    {
    }

    public StyleProfilesCheckedOutByOtherUserException(string message, Exception inner) :
      base(message, inner) { }

    protected StyleProfilesCheckedOutByOtherUserException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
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
        // Created on first read, so StyleProfiles never returns null, and GetObjectData, which
        // reads it, writes an empty list rather than null.
        if (_StyleProfiles == null)
          _StyleProfiles = new Collection<StyleProfileInfo>();

        return _StyleProfiles;
      }
    }

    [Serializable]
    [DebuggerDisplay("{Name} ({Guid}), CheckedOutBy = {CheckedOutBy}")]
    public class StyleProfileInfo
    {
      public StyleProfileInfo(Guid guid, string name, string checkedOutBy)
      {
        Guid = guid;
        Name = name;
        CheckedOutBy = checkedOutBy;
      }

      public Guid Guid { get; private set; }

      public string Name { get; private set; }

      public string CheckedOutBy { get; private set; }
    }
  }
}
