using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;
namespace SourceCode.WebDesigner.Designer.Events.Exchange.SendMeetingRequest
{
    /// <summary>
    /// The validator validates the event wizard before it is saved/finished.
    /// Create and implement the validation method as needed.
    /// Place this validator in the IInitializeWizardAction class as a local variable 
    /// and assign it in the constructor.
    /// </summary>
	public class SendMeetingRequestValidator : IEventWizardValidator
    {
        /// <summary>
        /// Validate the current wizard.
        /// </summary>
        /// <param name="process">Current process as a parameter in the event that the process values are required for the validation (eg. Metadata).</param>
        /// <param name="activity">The current activity.</param>
        /// <returns>Return an error message if the validation fails, eg. "The email Subject cannot be empty."</returns>
		public string Validate(Process process, Activity activity)
		{
			return string.Empty;
		}

	}
}
