using System;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.Associations;
using SourceCode.Workflow.Design.References;

namespace SourceCode.Workflow.Plugins.DataBrowser
{
	/// <summary>
	/// Opens the association and reference wizards of a process from the data browser, through the
	/// process's wizard service. A null association or dependency opens the wizard to add one.
	/// </summary>
	public partial class DataPluginHelper
	{
		// The registered association wizard (the workflow wizards' Associations wizard).
		private const string _associationsWizardName = "614898E4-7F97-47C4-8834-C84518F27626";
		// The workflow wizards' SmartObject references wizard, found by its registered type.
		private const string _referencesWizardType = "SourceCode.Workflow.Wizards.References.SmartObject.ReferencesWizard";

		internal static void ShowAssociationsWizard(Process process, IntPtr parentWindow, Association association)
		{
			IWizard wizard = ConfigurationManager.CreateInstance(ConfigurationManager.Wizards[_associationsWizardName]);
			if (association != null)
				((AssociationsWizardDefinition)wizard.Definition).ModifyAssociationName = association.AliasName;
			RunWizard(process, parentWindow, wizard);
		}

		internal static void ShowReferencesWizard(Process process, IntPtr parentWindow, ProcessDependency dependency)
		{
			WizardElement element = null;
			foreach (WizardElement registered in ConfigurationManager.Wizards)
				if (registered.Type == _referencesWizardType)
					element = registered;
			if (element == null)
				throw new InvalidOperationException(_referencesWizardType);

			IWizard wizard = ConfigurationManager.CreateInstance(element);
			if (dependency != null)
				((ReferencesWizardDefinition)wizard.Definition).ModifyReferenceName = dependency.Name;
			WizardInitializeArgs args;
			WizardHostResults result = RunWizard(process, parentWindow, wizard, out args);
			WizardHostClosedDelegate_ShowReferencesWizard(new WizardInitializeArgs[] { args }, result != WizardHostResults.Finish);
		}

		private static WizardHostResults RunWizard(Process process, IntPtr parentWindow, IWizard wizard)
		{
			WizardInitializeArgs args;
			return RunWizard(process, parentWindow, wizard, out args);
		}

		private static WizardHostResults RunWizard(Process process, IntPtr parentWindow, IWizard wizard, out WizardInitializeArgs args)
		{
			args = new WizardInitializeArgs(process, false, 0);
			IWizardService service = process.GetService(typeof(IWizardService)) as IWizardService;
			if (service == null)
				throw new MissingServiceException(typeof(IWizardService));
			return service.RunWizard(parentWindow, (IPropertyWizard)wizard, args, process, false, null);
		}
	}
}
