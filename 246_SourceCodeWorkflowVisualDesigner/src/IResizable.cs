namespace SourceCode.Workflow.VisualDesigners
{
    /// <summary>
    /// A designer element whose size the process designer sets while an activity is resized.
    /// </summary>
    internal interface IResizable
    {
        void SetWidth(double newWidth);
        void SetHeight(double newHeight);
    }
}
