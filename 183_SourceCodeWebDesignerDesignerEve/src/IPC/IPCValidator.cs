/*
 * Event wizard validator for this event type that reports no validation messages.
 */
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer.MVC;
namespace SourceCode.WebDesigner.Designer.Events.IPC
{
    public class IPCValidator : IEventWizardValidator
    {
        #region Constructor
        public IPCValidator()
        {
        }
        #endregion Constructor

        #region IEventWizardValidator Members

        /// <summary>
        /// Returns an empty string for every process and activity without reading either argument.
        /// </summary>
        public string Validate(Process process, Activity activity)
        {
            string command = string.Empty;
            return command;
        }

        #endregion
    }
}
