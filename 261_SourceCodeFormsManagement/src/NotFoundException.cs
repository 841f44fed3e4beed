/*
 * Reports forms or views that could not be found; the thrower fills Contexts with one ContextInfo
 * per missing item, and the list survives serialization under the key Contexts.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace SourceCode.Forms.Management
{
  [Serializable]
  public class NotFoundException : FormsManagementException
  {
    private Collection<ContextInfo> _contexts;

    public NotFoundException() :
      base(SR.GetString("ErrorNotFound"))
    {
    }

    /// <summary>
    /// Takes the message as given, with no resource lookup, and starts with an empty Contexts list.
    /// </summary>
    public NotFoundException(string message, Exception inner) :
      base(message, inner) { }

    protected NotFoundException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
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
        // Created on first access, so Contexts never returns null, including after a null value
        // was deserialized and inside GetObjectData.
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
