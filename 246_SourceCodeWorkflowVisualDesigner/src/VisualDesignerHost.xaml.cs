namespace SourceCode.Workflow.VisualDesigners
{
    using SourceCode.Workflow.Authoring;
    using System.Windows.Controls;

    /// <summary>
    /// This Canvas hosts the visual designer.
    /// </summary>
    public partial class VisualDesignerHost : Canvas
    {
        #region constructor
        public VisualDesignerHost()
        {
            // Loads VisualDesignerHost.xaml, which declares the canvas with no children.
            InitializeComponent();
        }
        #endregion
    }
}
