/*
 * Defines the state that forms wizard pages read and write: the wizard data, the form part and
 * server form, the chosen state name, the available states and the host services.
 */
using SourceCode.Workflow.Design.Forms.Interfaces;
using SourceCode.Workflow.Design.Forms.FieldParts;
using SourceCode.Workflow.Plugins.Forms.Environment;
using System.Collections.ObjectModel;
using SourceCode.Forms.Authoring;
using SourceCode.Framework;
using SourceCode.Workflow.Wizards.Forms.ViewModels;

namespace SourceCode.Workflow.Wizards.Forms.Interfaces
{
	internal interface IFormsWizard
	{
		IWizardData WizardData { get; }
		FormsServerField FormsServerField { get; }
		FormPart FormPart { get; set; }
		string StateName { get; set; }
		Form ServerForm { get; set; }
		bool IsLatest { get; set; }
		ObservableCollection<StateModel> States { get; }
		IWizardHostService Host { get; }
		ViewSourceLookup ViewSourceLookup { get; }
		string[] InitialTreePath { get; set; }
		
		/// <summary>
		/// Called by StateControl after the user confirms switching to a different state.
		/// </summary>
		void ClearStateConfiguration();
	}
}
