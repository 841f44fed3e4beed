using System.Drawing;

namespace SourceCode.Workflow.Authoring
{
  /// <summary>
  /// Defines the interface for a template add-in.
  /// </summary>
  public interface ITemplate
  {
    /// <summary>
    /// Executes the template.
    /// </summary>
    /// <param name="K2Object">k2Object.</param>
    /// <returns>A bool value to deterimine if the add-in worked.</returns>
    bool Execute(object K2Object);

    /// <summary>
    /// Gets the icon for the engine.
    /// </summary>
    /// <returns>A icon.</returns>
    Icon GetIcon();
  }
}
