using Newtonsoft.Json;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.WizardPages.Controls
{
    /// <summary>
    /// Wrapper class for custom asset controls for the SmartWizardBuilder
    /// </summary>
    [ComponentAttribute(60004)]
    public partial class SmartWizardAssetControl : SmartWizardControl
    {
        // Reference to the parent of the control.  JsonIgnore keeps it out of serialization and avoids a circular reference.

        [JsonIgnore]
        public dynamic parent { get; set; }

        /// <summary>
        /// Parameterless constructor lets Json.NET create the control on load; parent stays null
        /// afterward because it is never serialized, so the designer must reassign it.
        /// </summary>
        public SmartWizardAssetControl()
        {
            // Partial class; InitializeComponent is defined in the other part.
            InitializeComponent();
        }
    }
}
