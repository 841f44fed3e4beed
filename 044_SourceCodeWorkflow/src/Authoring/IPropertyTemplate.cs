using SourceCode.Framework.Interfaces;
using System.Windows.Forms;

namespace SourceCode.Workflow.Authoring
{
  /// <summary>
  /// Interface for property templates.
  /// </summary>
  public interface IPropertyTemplate
  {
    #region Methods

    /// <summary>
    /// Gets the control.
    /// </summary>
    UserControl GetControl();
    /// <summary>
    /// Initializes the specified K2 object.
    /// </summary>
    /// <param name="K2Object">The K2 object.</param>
    /// <param name="parentK2Object">The parent K2 object.</param>
    bool Initialize(object K2Object, object parentK2Object);
    /// <summary>
    /// Refreshes the specified K2 object.
    /// </summary>
    /// <param name="K2Object">The K2 object.</param>
    void Refresh(object K2Object);
    /// <summary>
    /// Saves this instance.
    /// </summary>
    void Save();
    /// <summary>
    /// Validates this instance.
    /// </summary>
    bool Validate();

    #endregion
  }
}
