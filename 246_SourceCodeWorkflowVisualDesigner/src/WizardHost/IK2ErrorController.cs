namespace SourceCode.Workflow.VisualDesigners.WizardHost
{
    /// <summary>
    /// Shows and hides the K2Error windows laid over a host's controls.
    /// </summary>
    public interface IK2ErrorController
    {
        void ShowK2Error(object applyToControl, string ErrorMessage);
        void ShowK2Error(object applyToControl, string ErrorMessage, string Title);
        void HideK2Error(object applyToControl);
        bool HasK2Error(object control);
    }
}
