/*
 * Reports forms or views that are not checked in. The thrower adds a ContextInfo for each one,
 * holding its guid, name and display name and whether it is a form or a view, and the Contexts
 * list is carried through serialization under the key Contexts.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace SourceCode.Forms.Management
{
  [Serializable]
  public class NotCheckedInException : FormsManagementException
  {
    private Collection<ContextInfo> _contexts;

    public NotCheckedInException() :
      base(SR.GetString("ErrorNotCheckedIn"))
    {
    }

    public NotCheckedInException(string message, Exception inner) :
      base(message, inner) { }

    protected NotCheckedInException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      _contexts = (Collection<ContextInfo>)info.GetValue("Contexts", typeof(Collection<ContextInfo>));
    }

    [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      // Uses the property, so a list that was never read is serialized as an empty collection
      // rather than null.
      info.AddValue("Contexts", Contexts);
      base.GetObjectData(info, context);
    }

    public Collection<ContextInfo> Contexts
    {
      get
      {
        if (_contexts == null)
          _contexts = new Collection<ContextInfo>();

        return _contexts;
      }
    }

    [Serializable]
    [DebuggerDisplay("Type={ContextType}, Name={Name}, Guid={Guid}, DisplayName={DisplayName}")]
    public class ContextInfo
    {
      public ContextInfo(Guid guid, string name, string displayName, ContextType contextType)
      {
        Guid = guid;
        Name = name;
        DisplayName = displayName;
        ContextType = contextType;
      }

      public Guid Guid { get; private set; }

      public string Name { get; private set; }

      public string DisplayName { get; private set; }

      public ContextType ContextType { get; private set; }
    }

    public enum ContextType
    {
      Form,
      View
    }
  }
}
