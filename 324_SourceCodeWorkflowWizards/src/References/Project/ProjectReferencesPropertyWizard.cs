/*
 * Property wizard that edits a project's references through a single ProjectReferencesPage.
 * Initialize finds the reference container, project file content and wizard-configurable object
 * above the parent, makes sure the configurable object's wizard definition holds a references
 * property definition, snapshots clones of the current references, and then builds the page from
 * those pieces. Execute records the host in a static field, so WizardHost returns the host of the
 * last wizard executed with a non-null host, shared by all instances.
 */
using System;
using System.Collections.Generic;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Design.OutputPanel;
using SourceCode.Workflow.VisualDesigners;
using SourceCode.Workflow.Design.References;
using SourceCode.Workflow.Wizards.AdvancedSettings;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Design;
using SourceCode.Workflow.Management;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Workflow.Design.SmartObjects;

namespace SourceCode.Workflow.Wizards.References.Project
{
	/// <summary>
	/// Property wizard for managing references in the project.
	/// </summary>
	[Configuration.ConfigurationName("FDA04D27-504A-4D24-A5BC-854E8CF395E0")]
	[DisplayName("SourceCode.Workflow.Wizards.References.Project.Resources.Resources", "ProjectReferencesDisplayName", typeof(ProjectReferencesPropertyWizard))]
	[Description("SourceCode.Workflow.Wizards.References.Project.Resources.Resources", "ProjectReferencesDescription", typeof(ProjectReferencesPropertyWizard))]
	public class ProjectReferencesPropertyWizard : PropertyWizard
	{
		/// <summary>
		/// Holds copies of the references as they were when Initialize ran, refilled on every call
		/// to InitializeCloneList.
		/// </summary>
		private List<SourceCode.ProjectSystem.Reference> _referenceCloneList;
		private IReferenceContainer _referenceContainer;
		private IProjectFileContent _projectFileContent;
		private ProjectReferencesPage _projectReferencesPage;
		private ProjectReferencesPropertyWizardDefinition _referencesPropertyDefinition;
		/// <summary>
		/// Static, so every instance reads the same host; it is replaced on each Execute with a
		/// non-null host and never cleared.
		/// </summary>
		private static IWizardHostService _wizardHost;

		/// <summary>
		/// Constructor.
		/// </summary>
		public ProjectReferencesPropertyWizard() : base()
		{
			// Definition is set here before Initialize; InitializeDefinition fills
			// _referencesPropertyDefinition separately from the configurable object.
			Definition = new ProjectReferencesPropertyWizardDefinition();
			_referenceCloneList = new List<SourceCode.ProjectSystem.Reference>();
		}

		/// <summary>
		/// Gets the wizard host. This is used by nested wizards to retrieve referenced list to display.
		/// </summary>
		internal static IWizardHostService WizardHost
		{
			get { return _wizardHost; }
		}

		/// <summary>
		/// Executes the wizard.
		/// </summary>
		/// <param name="host">Host.</param>
		public override void Execute(IWizardHostService host)
		{
            if (host != null) //*Guard
            {
                // A null host leaves the previous static value in place but is still passed to the
                // base.
                _wizardHost = host;
            }
			base.Execute(host);
		}

		/// <summary>
		/// Initializes a the wizard.
		/// </summary>
		/// <param name="e">Initialize arguments.</param>
		public override void Initialize(WizardInitializeArgs e)
		{
			base.Initialize(e);
			IWizardConfigurable wizardConfigurable = null;
			// The three lookups only happen for a PersistableObject parent; otherwise the fields
			// keep their prior values, and _projectFileContent must already be set for the page
			// construction below.
			if (e.Parent is PersistableObject)
			{
				_referenceContainer = (e.Parent as PersistableObject).FindContainerOfType<IReferenceContainer>();
				_projectFileContent = (e.Parent as PersistableObject).FindContainerOfType<IProjectFileContent>();
				wizardConfigurable = (e.Parent as PersistableObject).FindContainerOfType<IWizardConfigurable>();
			}
			// Must run before the page is built, because the page takes
			// _referencesPropertyDefinition; with no configurable object that field is left as it
			// was, possibly null.
			InitializeDefinition(wizardConfigurable);
			InitializeCloneList();

			_projectReferencesPage = new ProjectReferencesPage(_referencesPropertyDefinition, _referenceContainer, _projectFileContent.Project as IProject);
			Pages.Add(_projectReferencesPage);
		}

		/// <summary>
		/// Initializes the clone list.
		/// </summary>
		private void InitializeCloneList()
		{
            if (_referenceContainer == null) //*Guard
            {
                return;
            }
            
            // Any failure while cloning is swallowed, leaving only the references cloned before
            // it.
            try
            {
                _referenceCloneList.Clear();
                foreach (SourceCode.ProjectSystem.Reference reference in _referenceContainer.References)
                {
                    _referenceCloneList.Add(reference.Clone<SourceCode.ProjectSystem.Reference>());
                }
            }
            catch
            {
            }
        }

		/// <summary>
		/// Initializes the Integration Property definition.
		/// </summary>
		/// <param name="wizardConfigurableObject"></param>
		private void InitializeDefinition(IWizardConfigurable wizardConfigurableObject)
		{
            try
            {
                if (wizardConfigurableObject != null)
                {
                    bool hasReferencesPageDefinition = false;

                    if (wizardConfigurableObject.WizardDefinition == null)
                    {
                        // An object with no wizard definition gets the default one from
                        // configuration plus a new references definition; the configuration key
                        // used matches the ConfigurationName attribute on this class.
                        wizardConfigurableObject.WizardDefinition = new DefaultWizardDefinition(ConfigurationManager.Wizards["Default Process Wizard"]);

                        PropertyWizardElement referenceWizardElement = ConfigurationManager.PropertyWizards["FDA04D27-504A-4D24-A5BC-854E8CF395E0"];
                        _referencesPropertyDefinition = new ProjectReferencesPropertyWizardDefinition(referenceWizardElement);

                        wizardConfigurableObject.WizardDefinition.PropertyWizardDefinitions.Add(_referencesPropertyDefinition);
                    }
                    else
                    {
                        // Every definition is checked, so if several are
                        // ProjectReferencesPropertyWizardDefinition the last one is used.
                        foreach (PropertyWizardDefinition propertyWizardDefinition in wizardConfigurableObject.WizardDefinition.PropertyWizardDefinitions)
                        {
                            if (propertyWizardDefinition is ProjectReferencesPropertyWizardDefinition)
                            {
                                _referencesPropertyDefinition = (propertyWizardDefinition as ProjectReferencesPropertyWizardDefinition);
                                hasReferencesPageDefinition = true;
                            }
                        }

                        // if the object has no page setting yet (new object insertion), then hasReferencesPageDefinition 
                        // should be false and create a new intance
                        if (!hasReferencesPageDefinition)
                        {
                            PropertyWizardElement referenceWizardElement = ConfigurationManager.PropertyWizards["FDA04D27-504A-4D24-A5BC-854E8CF395E0"];
                            _referencesPropertyDefinition = new ProjectReferencesPropertyWizardDefinition(referenceWizardElement);

                            wizardConfigurableObject.WizardDefinition.PropertyWizardDefinitions.Add(_referencesPropertyDefinition);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors go to a detailed message box owned by the base Host's window;
                // ShowDetailedMessage uses the none title for every icon type.
                Common.ShowDetailedMessage(Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message, ex.ToString());
            }
        }
	}
}
