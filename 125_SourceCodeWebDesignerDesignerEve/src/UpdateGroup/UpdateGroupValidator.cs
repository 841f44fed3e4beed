using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace SourceCode.WebDesigner.Designer.Events.ActiveDirectory.UpdateGroup
{
    public class UpdateGroupValidator : IEventWizardValidator
    {
        #region IWizardValidator Members

        /// <summary>
        /// Performs the validation for UpdateGroup
        /// </summary>
        /// <param name="process">A <see cref="Process"/></param>
        /// <param name="activity">An <see cref="Activity"/></param>
        /// <returns> An list of error messages</returns>
        public string Validate(Process process, Activity activity)
        {
            return General.ValidateReferenceFields(process, activity);
        }

        #endregion
    }
}
