/*
 * Validates a create-folder-in-list event. Validate ignores the process and activity it is given
 * and returns an empty string each time.
 */
using System.Xml.Linq;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace SourceCode.WebDesigner.Designer.Events.CreateFolder
{
    public class CreateFolderInListValidator : Sourcecode.WebDesigner.Designer.MVC.IEventWizardValidator
    {
        #region Fields

        private string wizardEventName = string.Empty;

        #endregion

        #region Constructors

        public CreateFolderInListValidator()
        {
            return;
        }

        #endregion

        /// <summary>
        /// The try/finally only clears the local document; the method returns string.Empty for
        /// every call, including null arguments.
        /// </summary>
        public string Validate(SourceCode.WebDesigner.Designer.ObjectModel.Process process, SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
            XDocument activityDoc = null;
            try
            {
                return string.Empty;
            }
            finally
            {
                activityDoc = null;
            }
        }
    }
}
