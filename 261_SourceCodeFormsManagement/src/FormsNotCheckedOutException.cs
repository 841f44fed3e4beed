/*
 * Reports, as an exception, the forms that are not checked out, as guid and name pairs added to
 * Forms after construction. The list survives runtime serialization under the key "Forms":
 * GetObjectData writes it and the protected constructor restores it.
 */
namespace SourceCode.Forms.Management
{
  using System;
  using System.Collections.ObjectModel;
  using System.Diagnostics;
  using System.Runtime.Serialization;
  using System.Security.Permissions;

  /// <summary>
  /// One or more forms are not checked out.
  /// </summary>
  [Serializable]
  public class FormsNotCheckedOutException : FormsManagementException
  {
    private Collection<FormInfo> _forms;

    public FormsNotCheckedOutException()
      : base(SR.GetString(SR.ErrorFormsNotCheckedOut))
    {
    }

    protected FormsNotCheckedOutException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      // info.GetValue throws a SerializationException when the stored data has no "Forms" entry.
      _forms = (Collection<FormInfo>)info.GetValue("Forms", typeof(Collection<FormInfo>));
    }

    [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      // Going through the getter stores an empty collection, not null, when no form was ever
      // added.
      info.AddValue("Forms", Forms);
      base.GetObjectData(info, context);
    }

    /// <summary>
    /// Gets the forms that are not checked out.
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
