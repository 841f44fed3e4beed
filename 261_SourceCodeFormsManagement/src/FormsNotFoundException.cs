/*
 * Reports, as an exception, forms the server could not find; the constructor turns each guid into
 * a FormInfo with a null name. The list survives runtime serialization under the key "Forms",
 * written by GetObjectData and read by the protected constructor.
 */
namespace SourceCode.Forms.Management
{
  using System;
  using System.Collections.ObjectModel;
  using System.Diagnostics;
  using System.Runtime.Serialization;
  using System.Security.Permissions;

  /// <summary>
  /// One or more forms could not be located on the server.
  /// </summary>
  [Serializable]
  public class FormsNotFoundException : FormsManagementException
  {
    private Collection<FormInfo> _forms;

    public FormsNotFoundException(Guid[] guids)
      : base(SR.GetString(SR.ErrorFormsNotFound))
    {
      // One entry per guid, in array order, with duplicates kept; an empty array gives an empty
      // list and a null array throws NullReferenceException.
      foreach (Guid item in guids)
      {
        // Name stays null because only the guid of a missing form is known; the first Add creates
        // the collection through the getter.
        Forms.Add(new FormInfo(item, null));
      }
    }

    protected FormsNotFoundException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      _forms = (Collection<FormInfo>)info.GetValue("Forms", typeof(Collection<FormInfo>));
    }

    [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      info.AddValue("Forms", Forms);
      base.GetObjectData(info, context);
    }

    /// <summary>
    /// Gets the forms that could not be located; only their guids are known.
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
