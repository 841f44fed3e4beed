using System.Windows;
using SourceCode.Workflow.WizardFramework.Controls;

namespace SourceCode.Workflow.VisualDesigners.WizardHost
{
    /// <summary>
    /// Class to help with the customised Error message container
    /// </summary>
    class K2ErrorObject
    {
        /// <summary>
        /// The custom error control
        /// </summary>
        public K2Error k2Err;
        /// <summary>
        /// A false or true value to determine if the popup is open or closed 
        /// </summary>
        public bool isOpen = false;        
    }
}
