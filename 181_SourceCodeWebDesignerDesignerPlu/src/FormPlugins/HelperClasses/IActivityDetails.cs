using SourceCode.WebDesigner.Designer.ObjectModel;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.HelperClasses
{
    /// <summary>
    /// Interface for accessing the details of the current wizard being opened
    /// </summary>
    public interface IActivityDetails
    {
        /// <summary>
        /// DataModel of the current wizard being opened
        /// </summary>
        ClientEventWizardActivity ActivityDetails { get; }
    }
}
