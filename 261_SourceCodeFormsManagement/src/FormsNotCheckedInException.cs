/*
 * Reports forms that are not checked in; callers append a FormInfo for each such form to Forms,
 * which is serialized with the exception under the key Forms.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace SourceCode.Forms.Management
{
  [Serializable]
  public class FormsNotCheckedInException : FormsManagementException
  {
    private Collection<FormInfo> _forms;

    public FormsNotCheckedInException() :
      base(SR.GetString("ErrorFormsNotCheckedIn"))
    {
    }

    public FormsNotCheckedInException(string message, Exception inner) :
      base(message, inner) { }

    protected FormsNotCheckedInException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      // Stays null if the stream held null; the Forms getter then creates an empty list.
      _forms = (Collection<FormInfo>)info.GetValue("Forms", typeof(Collection<FormInfo>));
    }

    [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      info.AddValue("Forms", Forms);
      base.GetObjectData(info, context);
    }

    public Collection<FormInfo> Forms
    {
      get
      {
        // Lazy creation means readers and GetObjectData never see null.
        if (_forms == null)
          _forms = new Collection<FormInfo>();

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
