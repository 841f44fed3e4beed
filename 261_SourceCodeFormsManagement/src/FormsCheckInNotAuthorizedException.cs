/*
 * Reports forms that could not be checked in for lack of authorization. The thrower adds a
 * FormInfo, holding a guid and a name, to Forms for each form concerned, and the list travels with
 * the exception when it is serialized.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace SourceCode.Forms.Management
{
  [Serializable]
  public class FormsCheckInNotAuthorizedException : FormsManagementException
  {
    private Collection<FormInfo> _forms;

    public FormsCheckInNotAuthorizedException() :
      base(SR.GetString("ErrorFormsCheckInNotAuthorized", Resources.FormPlural))
    {
    }

    public FormsCheckInNotAuthorizedException(string message, Exception inner) :
      base(message, inner) { }

    protected FormsCheckInNotAuthorizedException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      _forms = (Collection<FormInfo>)info.GetValue("Forms", typeof(Collection<FormInfo>));
    }

    [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      // Goes through the Forms property rather than the field, so a list that was never touched is
      // written as an empty collection, not null.
      info.AddValue("Forms", Forms);
      base.GetObjectData(info, context);
    }

    public Collection<FormInfo> Forms
    {
      get
      {
        // Created on first read, so Forms never returns null.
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
