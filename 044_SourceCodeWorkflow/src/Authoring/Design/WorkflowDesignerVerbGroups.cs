namespace SourceCode.Workflow.Authoring.Design
{
  /// <summary>
  /// WorkflowDesignerVerbGroups is an enumerator that contains all available desginer groups.
  /// </summary>
  public enum WorkflowDesignerVerbGroups
  {
    /// <summary>SelectedItemVerbsGroup</summary>
    SelectedItemVerbsGroup,

    /// <summary>ShowCodeGroup</summary>
    ShowCodeGroup,

    /// <summary>EventActionsGroup</summary>
    EventActionsGroup,

    /// <summary>ZoomingGroup</summary>
    ZoomingGroup,

    /// <summary>ShowGroup</summary>
    ShowGroup,

    /// <summary>LabelGroup</summary>
    LabelGroup,

    /// <summary>AlignGroup</summary>
    AlignGroup,

    /// <summary>Dynamic</summary>
    Dynamic
  }
}
