/*
 * Builds a one-page property wizard for a process's association settings. Initialize works out the
 * owning process from the parent item, looks up that process's existing associations property
 * definition, and hands it to an AssociationsPropertyPage. When the wizard finishes, the states of
 * three checkboxes on that page are copied onto the definition's reporting and workflow
 * SmartObject creation flags and its designer-mapping flag, and then the base finish runs.
 * Initialize must run before OnFinish, because OnFinish reads both the definition and the page
 * that Initialize sets up.
 */
using System;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Workflow.Design.Associations;
using SourceCode.Workflow.WizardFramework;

namespace SourceCode.Workflow.Wizards.Associations
{
	[ConfigurationName("2124FC5B-E0CF-49D9-8331-DF2B47F2A93E")]
	[DisplayName("SourceCode.Workflow.Wizards.Associations.Resources.Resources", "AssociationsPropertyDisplayName", typeof(AssociationsPropertyWizard))]
	[Description("SourceCode.Workflow.Wizards.Associations.Resources.Resources", "AssociationsPropertyDescription", typeof(AssociationsPropertyWizard))]
	public class AssociationsPropertyWizard : PropertyWizard
	{
		AssociationsPropertyDefinition _associationsPropertyDefinition;
		Association _currentAssociation;
		Authoring.Process _process;

		AssociationsPropertyPage _associationsPropertyPage;

		public AssociationsPropertyWizard()
		{
			// The wizard's own Definition is a fresh object, while the definition that the page
			// edits is taken from the process in InitializeDefinition.
			Definition = new Design.Associations.AssociationsPropertyDefinition();
		}

		void InitializeDefinition()
		{
			try
			{
				// If the parent was neither a process nor an activity, _process stays null, no
				// definition is found, and the page receives null for it.
				if (_process != null && _process.WizardDefinition != null)
				{
					foreach (PropertyWizardDefinition propertyWizardDefinition in _process.WizardDefinition.PropertyWizardDefinitions)
					{
						// Only the first associations definition in the list is used, because the
						// break stops at it.
						if (propertyWizardDefinition is Design.Associations.AssociationsPropertyDefinition)
						{
							_associationsPropertyDefinition = propertyWizardDefinition as Design.Associations.AssociationsPropertyDefinition;
							break;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Common.ShowMessage(Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
			}
		}

		void InitializeK2Process(WizardInitializeArgs e)
		{
			if (e.Parent is Authoring.Process)
			{
				_process = e.Parent as Authoring.Process;
			}
			else if (e.Parent is Authoring.Activity)
			{
				_process = (e.Parent as Authoring.Activity).Process;
			}
		}

		#region Overrides

		public override void Initialize(WizardInitializeArgs e)
		{
			base.Initialize(e);
			InitializeK2Process(e);
			InitializeDefinition();

			// Nothing in this class assigns _currentAssociation, so the page receives null for the
			// association.
			_associationsPropertyPage = new AssociationsPropertyPage(_associationsPropertyDefinition, _currentAssociation, _process);
			Pages.Add(_associationsPropertyPage);
		}

		protected override bool OnFinish(IWizardHostService host)
		{
			// IsChecked is a nullable bool and .Value reads it directly, so each checkbox must
			// hold true or false at this point.
			_associationsPropertyDefinition.ReportingSmartObjectsCreation.CreateTask = _associationsPropertyPage.chbCreateReportingSO.IsChecked.Value;
			_associationsPropertyDefinition.WorkflowSmartObjectsCreation.CreateTask = _associationsPropertyPage.chbCreateWorkflowSO.IsChecked.Value;
			_associationsPropertyDefinition.UseSmartObjectServicesDesignerMapping = _associationsPropertyPage.chbEnforceSOIntegrity.IsChecked.Value;

			return base.OnFinish(host);
		}

		protected override void Dispose(bool disposing)
		{
			// References are dropped before the base dispose, so the wizard no longer holds the
			// process, the definition or the page.
			_associationsPropertyDefinition = null;
			_currentAssociation = null;
			_process = null;
			_associationsPropertyPage = null;

			base.Dispose(disposing);
		}

		#endregion Overrides
	}
}
