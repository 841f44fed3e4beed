/*
 * Reports forms or views that are not checked out. Each item in Contexts gives a guid, a name, a
 * display name and a ContextType that tells a form from a view, and the list is serialized under
 * the key Contexts.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace SourceCode.Forms.Management
{
  [Serializable]
  public class NotCheckedOutException : FormsManagementException
  {
    private Collection<ContextInfo> _contexts;

    public NotCheckedOutException() :
      base(SR.GetString("ErrorNotCheckedOut"))
    {
    }

    public NotCheckedOutException(string message, Exception inner) :
      base(message, inner) { }

    protected NotCheckedOutException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      // The key must match the one GetObjectData writes; a stored null leaves the field null until
      // the Contexts getter replaces it with an empty list.
      _contexts = (Collection<ContextInfo>)info.GetValue("Contexts", typeof(Collection<ContextInfo>));
    }

    [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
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

    /// <summary>
    /// Distinct from the ContextType enums nested in the other exceptions, even though the members
    /// are the same, so passing a value between them needs a cast.
    /// </summary>
    public enum ContextType
    {
      Form,
      View
    }
  }
}
