/*
 * Holds a single toolbar action fixed at construction; ToolbarCommandCollection.Add uses it to
 * reject a second command with the same action.
 */
namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.Options
{
  public class ToolbarCommand : DesignerObject
  {
    private ToolbarCommandActions _action = ToolbarCommandActions.None;

    public ToolbarCommand(ToolbarCommandActions action)
    {
      _action = action;
    }

    #region Public Properties

    public ToolbarCommandActions Action
    {
      get { return _action; }
    }

    #endregion
  }
}
