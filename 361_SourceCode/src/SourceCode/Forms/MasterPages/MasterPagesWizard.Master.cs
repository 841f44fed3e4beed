/*
 * Abstract master page for wizards. It declares placeholders for the step tree, content and step
 * headers, step description, main content and left and right button bars. It also holds four
 * heading strings that pages can set.
 */
#region Using Directives

using SourceCode.Forms.AppFramework;
using System.Web.UI;
using System.Web.UI.WebControls;

#endregion Using Directives

namespace SourceCode.Forms.MasterPages
{
	public abstract class MasterPagesWizard : BaseMasterPage
	{
		#region Local Variables

		protected ContentPlaceHolder StepTreeHeader;
		protected ContentPlaceHolder StepTreeContent;
		protected ContentPlaceHolder WizardContentHeader;
		protected ContentPlaceHolder WizardContentStepHeader;
		protected ContentPlaceHolder WizardContentStepDescription;
		protected ContentPlaceHolder WizardContent;
		protected ContentPlaceHolder WizardButtonBarLeft;
		protected ContentPlaceHolder WizardButtonBarRight;
		protected ContentPlaceHolder LocalVariables;

		/// <summary>
		/// The properties below just store and return these fields with no defaulting, validation
		/// or encoding, so each stays null until assigned.
		/// </summary>
		private string _stepTreeHeading;
		private string _contentHeading;
		private string _currentStepHeading;
		private string _currentStepDescription;

		#endregion Local Variables

		#region Public Properties

		public string StepTreeHeading
		{
			set { _stepTreeHeading = value; }
			get { return _stepTreeHeading; }
		}

		public string ContentHeading
		{
			set { _contentHeading = value; }
			get { return _contentHeading; }
		}

		public string CurrentStepHeading
		{
			set { _currentStepHeading = value; }
			get { return _currentStepHeading; }
		}

		public string CurrentStepDescription
		{
			set { _currentStepDescription = value; }
			get { return _currentStepDescription; }
		}

		#endregion
	}
}
