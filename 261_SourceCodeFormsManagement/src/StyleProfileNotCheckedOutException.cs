/*
 * Reports a style profile that is not checked out, identified either by guid or by name. The
 * constructor used decides which field of StyleProfile is filled, and StyleProfile is serialized
 * under the key StyleProfile.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace SourceCode.Forms.Management
{
  [Serializable]
  public class StyleProfileNotCheckedOutException : FormsManagementException
  {
    public StyleProfileNotCheckedOutException(Guid guid) :
      base(SR.GetString("ErrorStyleProfileNotCheckedOut", guid))
    {
      // Only the guid is known here, so Name stays null; the name constructor sets Guid to
      // Guid.Empty instead.
      StyleProfile = new StyleProfileInfo(guid, null);
    }

    public StyleProfileNotCheckedOutException(string name) :
      base(SR.GetString("ErrorStyleProfileNotCheckedOut", name))
    {
      StyleProfile = new StyleProfileInfo(Guid.Empty, name);
    }

    /// <summary>
    /// Leaves StyleProfile null, as the message-and-inner constructor also does.
    /// </summary>
    public StyleProfileNotCheckedOutException()
    {
    }

    public StyleProfileNotCheckedOutException(string message, Exception inner) :
      base(message, inner) { }

    protected StyleProfileNotCheckedOutException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      StyleProfile = (StyleProfileInfo)info.GetValue("StyleProfile", typeof(StyleProfileInfo));
    }

    public StyleProfileInfo StyleProfile { get; private set; }

    [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      info.AddValue("StyleProfile", StyleProfile);
      base.GetObjectData(info, context);
    }

    [Serializable]
    [System.Diagnostics.DebuggerDisplay("{Name} ({Guid})")]
    public class StyleProfileInfo
    {
      /// <summary>
      /// Either argument may be null or Guid.Empty, depending on which exception constructor built
      /// the info.
      /// </summary>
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
