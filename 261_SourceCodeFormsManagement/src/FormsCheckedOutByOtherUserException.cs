/*
 * Reports, as an exception, the forms that other users hold checked out, each with the user named
 * in CheckedOutBy. No constructor takes forms, so the thrower fills Forms after construction.
 * Runtime serialization keeps the list under the key "Forms": GetObjectData writes it and the
 * protected constructor reads it back, so both sides must use the same key.
 */
namespace SourceCode.Forms.Management
{
  using System;
  using System.Collections.ObjectModel;
  using System.Diagnostics;
  using System.Runtime.Serialization;
  using System.Security.Permissions;

  /// <summary>
  /// One or more forms are checked out by other users.
  /// </summary>
  [Serializable]
  public class FormsCheckedOutByOtherUserException : FormsManagementException
  {
    /// <summary>
    /// Created on first read of Forms; after deserialization it holds the stored collection
    /// instead.
    /// </summary>
    private Collection<FormInfo> _forms;

    public FormsCheckedOutByOtherUserException()
      : base(SR.GetString(SR.ErrorCheckedOutByOtherUser, Resources.FormPlural))
    {
    }

    protected FormsCheckedOutByOtherUserException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      // info.GetValue throws a SerializationException when the stored data has no "Forms" entry.
      _forms = (Collection<FormInfo>)info.GetValue("Forms", typeof(Collection<FormInfo>));
    }

    [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      // Read through the Forms getter, so an exception with no forms stores an empty collection
      // rather than null.
      info.AddValue("Forms", Forms);
      base.GetObjectData(info, context);
    }

    /// <summary>
    /// Gets the forms that are checked out by other users.
    /// </summary>
    public Collection<FormInfo> Forms
    {
      get
      {
        if (_forms == null)
        {
          _forms = new Collection<FormInfo>();
        }
        return _forms;
      }
    }

    [Serializable]
    [DebuggerDisplay("{Name} ({Guid}), CheckedOutBy = {CheckedOutBy}")]
    public class FormInfo
    {
      public FormInfo(Guid guid, string name, string checkedOutBy)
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
