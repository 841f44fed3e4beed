/*
 * Runs a four-page wizard that creates a new association on a process or edits an existing one.
 * InitializeForNewExecution works out the process from the parent item and finds its associations
 * property definition. It then picks or builds the association being edited and adds the welcome,
 * detail, bindings and summary pages, which share that association and process. Execute stores the
 * host in a static field that WizardHost exposes. On finish, once the base finish and page
 * validation pass, the association is appended to the property definition's list only when no
 * ModifyAssociationName was given.
 */
using System;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Workflow.Design.Associations;
using SourceCode.Workflow.WizardFramework;

namespace SourceCode.Workflow.Wizards.Associations
{
	[ConfigurationName("614898E4-7F97-47C4-8834-C84518F27626")]
	[DisplayName("SourceCode.Workflow.Wizards.Associations.Resources.Resources", "AssociationsDisplayName", typeof(AssociationsWizard))]
	[Description("SourceCode.Workflow.Wizards.Associations.Resources.Resources", "AssociationsDescription", typeof(AssociationsWizard))]
	public class AssociationsWizard : WizardFramework.Wizard
	{
		AssociationsWelcome _welcomepage;
        AssociationsSummaryPage _summaryPage;
		AssociationsDetailPage _detailsPage;
        AssociationsBindingsPage _bindingsPage;
		
        Authoring.Process _process;
		/// <summary>
		/// Because the field is static, the host is shared by every instance of this wizard, and it
		/// keeps the value from the last Execute call that passed a non-null host.
		/// </summary>
		static IWizardHostService _wizardHost;

        AssociationsWizardDefinition _associationsWizardDefinition;
		AssociationsPropertyDefinition _associationsPropertyDefinition;
        Association _currentAssociation;

        public AssociationsWizard()
		{
			Definition = new AssociationsWizardDefinition();		
		}

        /// <summary>
        /// Null until InitializeDefinition finds an associations definition among the process's
        /// property wizard definitions.
        /// </summary>
        internal AssociationsPropertyDefinition AssociationsPropertyDefinition { get { return _associationsPropertyDefinition; } }
        internal Authoring.Process WizardProcess { get { return _process; } }
        internal static IWizardHostService WizardHost { get { return _wizardHost; } }
		
        #region Overloaded methods

		public override void InitializeForNewExecution(WizardInitializeArgs e)
		{
			base.InitializeForNewExecution(e);
			MainInitialization(e, Status);
		}

        public override void Execute(IWizardHostService host)
        {
            // A null host leaves the previously stored host in place.
            if (host != null)
                _wizardHost = host;

            base.Execute(host);
        }
		
        protected override bool OnFinish(IWizardHostService host)
		{
            try
            {
                // The base finish runs first, and if it refuses, nothing is validated or added.
                bool finish = base.OnFinish(host);
                if (!finish)
                    return false;

                bool isValid = Common.HasValidPages(Host);
                if (!isValid)
                    throw new Exception(SourceCode.Workflow.Wizards.Associations.Resources.Resources.errorWizardPagesContainErrors);

                // An empty ModifyAssociationName means the wizard was creating an association, so
                // it is added now; when editing, the association found by name is left where it
                // is.
                if (string.IsNullOrEmpty(_associationsWizardDefinition.ModifyAssociationName))
                    AssociationsPropertyDefinition.Associations.Add(_currentAssociation);

                return finish;
            }
            catch (Exception ex)
            {
                // A failed page validation and any other exception are both shown to the user as
                // an error message, and the method returns false.
                Common.ShowMessage(host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
            }
            
            return false;
		}

		protected override bool OnNavigateToPage(WizardPage destinationPage, Direction direction)
		{
            return base.OnNavigateToPage(destinationPage, direction);
		}

		#endregion Overloaded methods
        
        #region Wizard Initialization

		void MainInitialization(WizardInitializeArgs e, WizardStatus status)
		{
			// The order matters: the definition lookup needs _process, the current association
			// needs the definition, and the pages need both.
			InitializeK2Process(e);
			InitializeDefinition();
			InitializeCurrentAssociation();

			AddPages();
		}

        void InitializeCurrentAssociation()
        {
            try
            {
                // For example, a ModifyAssociationName of "Orders" looks up that association by
                // name, while an empty name or a failed lookup leads to a new Association tied to
                // the property definition.
                string assocName = _associationsWizardDefinition.ModifyAssociationName;
                if (string.IsNullOrEmpty(assocName))
                    _currentAssociation = null;
                else
                    _currentAssociation = AssociationsPropertyDefinition.FindAssociation(assocName);

                // Create a new association                
                if (_currentAssociation == null)
                    _currentAssociation = new Association(AssociationsPropertyDefinition);

                // Create any new Datafields
                foreach (Authoring.DataField dataField in _process.DataFields)
                {
                    // One property is added for each process data field that is not yet mapped, so
                    // fields added since the association was saved get entries and existing
                    // entries are kept.
                    if (_currentAssociation.FindAssociationProperty(dataField) == null)
                        _currentAssociation.AssociationProperties.Add(new AssociationProperty(_currentAssociation, dataField));
                }

                // Update the Propertiy Display Name
                if(_currentAssociation.BindingObject != null)
                {
                    // The binding object is refreshed against the process before its property list
                    // is read for display names.
                    _currentAssociation.BindingObject.Refresh(_process);

                    foreach (AssociationProperty associationProperty in _currentAssociation.AssociationProperties)
                    {
                        // Only properties that already have a display name are updated, each
                        // matched by binding property name against the refreshed object's
                        // properties, and the first match wins.
                        if (!string.IsNullOrEmpty(associationProperty.BindingPropertyDisplayName))
                        {
                            foreach (Design.Property property in _currentAssociation.BindingObject.Properties.Properties.Values)
                            {
                                if (property.Name.Equals(associationProperty.BindingProperty))
                                {
                                    associationProperty.BindingPropertyDisplayName = property.DisplayName;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// A parent that is neither a process nor an activity leaves _process unchanged.
        /// </summary>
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

		void InitializeDefinition()
		{
            try
            {
                // The wizard's own Definition, set in the constructor, supplies
                // ModifyAssociationName.
                _associationsWizardDefinition = Definition as AssociationsWizardDefinition;

                if (_process != null && _process.WizardDefinition != null)
                {
                    foreach (PropertyWizardDefinition propertyWizardDefinition in _process.WizardDefinition.PropertyWizardDefinitions)
                    {
                        if (propertyWizardDefinition is AssociationsPropertyDefinition)
                        {
                            _associationsPropertyDefinition = propertyWizardDefinition as AssociationsPropertyDefinition;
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

		void AddPages()
		{
			_welcomepage = new AssociationsWelcome();
            // The detail and bindings pages receive the same association instance that OnFinish
            // later adds, so changes made on either page are carried to it.
            _detailsPage = new AssociationsDetailPage(AssociationsPropertyDefinition, _currentAssociation, _process);
            _bindingsPage = new AssociationsBindingsPage(_currentAssociation, _process);
			_summaryPage = new AssociationsSummaryPage();

			Pages.Add(_welcomepage);
			Pages.Add(_detailsPage);
            Pages.Add(_bindingsPage);
			Pages.Add(_summaryPage);
        }

		#endregion Wizard initialization
	}
}
