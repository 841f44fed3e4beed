/*
 * Reports, as an exception, a view that forms still use; View carries the view's guid and name
 * together with the forms that use it.
 */
namespace SourceCode.Forms.Management
{
  using System;
  using System.Collections.ObjectModel;
  using System.Diagnostics;

  /// <summary>
  /// A view is in use by forms and cannot be removed.
  /// </summary>
  [Serializable]
  public class ViewInUseException : FormsManagementException
  {
    /// <summary>
    /// The message falls back to the guid string when the name is null or empty, so an unnamed view
    /// is still identified.
    /// </summary>
    public ViewInUseException(Guid guid, string name, FormInfo[] forms)
      : base(SR.GetString(SR.ErrorViewInUse, string.IsNullOrEmpty(name) ? guid.ToString() : name))
    {
      View = new ViewInfo(guid, name);
      // Copies the forms in array order; a null array throws NullReferenceException and an empty
      // one leaves View.Forms empty.
      foreach (FormInfo item in forms)
      {
        View.Forms.Add(item);
      }
    }

    /// <summary>
    /// Gets the view, with the forms that use it.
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
        // Created here, so Forms is never null and can be filled after construction.
        Forms = new Collection<FormInfo>();
      }

      public Guid Guid { get; private set; }

      public string Name { get; private set; }

      public Collection<FormInfo> Forms { get; private set; }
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
