namespace SourceCode.Forms.Management
{
  using System;
  using System.Diagnostics;

  /// <summary>
  /// A form could not be located on the server.
  /// </summary>
  [Serializable]
  public class FormNotFoundException : FormsManagementException
  {
    public FormNotFoundException(Guid guid, string name)
      : base(SR.GetString(SR.ErrorFormNotFound, string.IsNullOrEmpty(name) ? guid.ToString() : name))
    {
      Form = new FormInfo(guid, name);
    }

    /// <summary>
    /// Gets the form; only its guid or its name may be known.
    /// </summary>
    public FormInfo Form { get; private set; }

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
