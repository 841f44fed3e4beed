namespace SourceCode.Forms.Management
{
  using System;
  using System.Diagnostics;

  /// <summary>
  /// A view could not be located on the server.
  /// </summary>
  [Serializable]
  public class ViewNotFoundException : FormsManagementException
  {
    public ViewNotFoundException(Guid guid, string name)
      : base(SR.GetString(SR.ErrorViewNotFound, string.IsNullOrEmpty(name) ? guid.ToString() : name))
    {
      View = new ViewInfo(guid, name);
    }

    /// <summary>
    /// Gets the view; only its guid or its name may be known.
    /// </summary>
    public ViewInfo View { get; private set; }

    [Serializable]
    [DebuggerDisplay("{Name} ({Guid})")]
    public class ViewInfo
    {
      public ViewInfo(Guid guid, string name)
      {
        Guid = guid;
        Name = name;
      }

      public Guid Guid { get; private set; }

      public string Name { get; private set; }
    }
  }
}
