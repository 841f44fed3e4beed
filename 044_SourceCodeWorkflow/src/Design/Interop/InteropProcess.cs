/*
 * Process-level metadata that carries a general property template, a template, and separate
 * property templates for data fields, XML fields and working hours, along with lists of imports
 * and destination queues. The constructor creates the general property template and the template
 * right away. The other templates and both lists are created lazily when their getters are first
 * read. OnSave persists only members that exist or are non-empty. OnLoad restores them and then
 * makes sure the references property wizard is part of the wizard definition. Clone gives the copy
 * its own cloned templates and list items. Validate flags destination queues with no data. The
 * "Run Template" verb runs the wizard and reports licence failures through the wizard service.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Framework.Collections;
using SourceCode.Workflow.Authoring.Design;

namespace SourceCode.Workflow.Design.Interop
{
    /// <summary>
    /// Contains the metadata for a process.
    /// </summary>
    sealed public class InteropProcess : Authoring.Process
    {
        #region Fields

        /// <summary>
        /// Each template field is written only through its property setter, which raises a change
        /// notification for the named property.
        /// </summary>
        private InteropPropertyTemplate _propertyTemplate;
        private InteropTemplate _template;
        private InteropPropertyTemplate _workingHoursPropertyTemplate;
        private InteropPropertyTemplate _xmlFieldsPropertyTemplate;
        private InteropPropertyTemplate _dataFieldsPropertyTemplate;
        /// <summary>
        /// The imports and destination queues are created on first access and saved only when they
        /// contain items.
        /// </summary>
        private PersistableObjectList<InteropImport> _imports;
        private InteropDestinationQueueCollection _destinationQueues;

        #endregion

        /// <summary>
        /// Default constructor.
        /// </summary>
        public InteropProcess()
        {
            // These two are created eagerly, so their getters, unlike the ones below, do not
            // create anything; they can still return null if null is assigned or loaded.
            PropertyTemplate = new InteropPropertyTemplate(this);
            Template = new InteropTemplate(this);
        }

        /// <summary>
        /// The wizard definition for the Interop process.
        /// </summary>
        public InteropWizardDefinition WizardDefinition
        {
            get
            {
                // The default definition is built as in InteropLine, plus a destination-queue
                // property wizard when the configuration has an entry under that resource name; if
                // the lookup returns null, that wizard is skipped.
                if (!(base.WizardDefinition is InteropWizardDefinition))
                {
                    WizardDefinition = InteropHelper.GetDefaultWizardDefinition();
                    WizardDefinition.PropertyWizardDefinitions.Add(
                        InteropHelper.GetDefaultPropertyWizardDefinition());

                    PropertyWizardElement valuesListElement = ConfigurationManager.PropertyWizards[Resources.InteropDestQueuePropertyWizardDefinitionConfigurationName];
                    if (valuesListElement != null)
                        WizardDefinition.PropertyWizardDefinitions.Add(new InteropPropertyWizardDefinition(valuesListElement));
                }

                return base.WizardDefinition as InteropWizardDefinition;
            }
            set { base.WizardDefinition = value; }
        }

        /// <summary>
        /// The template.
        /// </summary>
        public InteropTemplate Template
        {
            get 
            {
                // Reading this property also rewrites the category: anything other than Activity
                // becomes Process. For example, a template loaded with category Line reports
                // Process on first read, while Activity is kept.
                if (_template != null && (_template.Category != InteropTemplateCategory.Activity))
                    _template.Category = InteropTemplateCategory.Process;

                return _template; 
            }
            set { OnNotifyPropertyChanged<InteropTemplate>("Template", ref _template, value); }
        }

        /// <summary>
        /// The property template.
        /// </summary>
        public InteropPropertyTemplate PropertyTemplate
        {
            get
            {
                // Same rule for the property template: every category except ActivityGeneral is
                // forced to ProcessGeneral whenever the getter runs.
                if (_propertyTemplate != null && (_propertyTemplate.Category != InteropPropertyTemplateCategory.ActivityGeneral))
                    _propertyTemplate.Category = InteropPropertyTemplateCategory.ProcessGeneral;

                return _propertyTemplate;
            }
            set { OnNotifyPropertyChanged<InteropPropertyTemplate>("PropertyTemplate", ref _propertyTemplate, value); }
        }

        /// <summary>
        /// Contains the metadata for the exception rule for the process.
        /// </summary>
        new public InteropExceptionRule Exception
        {
            get
            {
                // Unlike InteropLine, which sets its exception in the constructor, the process
                // creates its exception rule on first read; the cast yields null if a non-Interop
                // rule was assigned.
                if (base.Exception == null)
                    base.Exception = new InteropExceptionRule();

                return base.Exception as InteropExceptionRule;
            }
            set { base.Exception = value; }
        }

        /// <summary>
        /// The template that contains the schema for the data fields.
        /// </summary>
        public InteropPropertyTemplate DataFieldsPropertyTemplate
        {
            get
            {
                // Created through the setter so that creation raises a change notification, then
                // tagged with the DataFields category; the other two lazily created templates
                // follow the same pattern.
                if (_dataFieldsPropertyTemplate == null)
                {
                    DataFieldsPropertyTemplate = new InteropPropertyTemplate(this);
                    DataFieldsPropertyTemplate.Category = InteropPropertyTemplateCategory.DataFields;
                }

                return _dataFieldsPropertyTemplate;
            }
            set { OnNotifyPropertyChanged<InteropPropertyTemplate>("DataFieldsPropertyTemplate", ref _dataFieldsPropertyTemplate, value); }
        }

        /// <summary>
        /// The template that contains the schema for the XML fields.
        /// </summary>
        public InteropPropertyTemplate XmlFieldsPropertyTemplate
        {
            get
            {
                if (_xmlFieldsPropertyTemplate == null)
                {
                    XmlFieldsPropertyTemplate = new InteropPropertyTemplate(this);
                    XmlFieldsPropertyTemplate.Category = InteropPropertyTemplateCategory.XmlFields;
                }

                return _xmlFieldsPropertyTemplate;
            }
            set { OnNotifyPropertyChanged<InteropPropertyTemplate>("XmlFieldsPropertyTemplate", ref _xmlFieldsPropertyTemplate, value); }
        }

        /// <summary>
        /// Contains the metadata for the working hours.
        /// </summary>
        public InteropPropertyTemplate WorkingHoursPropertyTemplate
        {
            get
            {
                if (_workingHoursPropertyTemplate == null)
                {
                    WorkingHoursPropertyTemplate = new InteropPropertyTemplate(this);
                    WorkingHoursPropertyTemplate.Category = InteropPropertyTemplateCategory.WorkingHours;
                }

                return _workingHoursPropertyTemplate;
            }
            set { OnNotifyPropertyChanged<InteropPropertyTemplate>("WorkingHoursPropertyTemplate", ref _workingHoursPropertyTemplate, value); }
        }

        /// <summary>
        /// Contains a list of imports.
        /// </summary>
        public PersistableObjectList<InteropImport> Imports
        {
            get
            {
                // The list is constructed with this process passed in, the same way the other
                // templates here are created.
                if (_imports == null)
                    _imports = new PersistableObjectList<InteropImport>(this);
                return _imports;
            }
        }

        /// <summary>
        /// The collection of destination queues.
        /// </summary>
        public InteropDestinationQueueCollection DestinationQueues
        {
            get 
            {
                if (_destinationQueues == null)
                    _destinationQueues = new InteropDestinationQueueCollection(this);

                return _destinationQueues; 
            }
        }

        #region Base Class Overrides

        /// <summary>
        /// Compiles the fields that are to be saved.
        /// </summary>
        /// <param name="content">The serialization info to save to.</param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Reads the fields, not the getters, so saving never creates default templates or
            // lists.
            if (_propertyTemplate != null)
                content.SetProperty("PropertyTemplate", _propertyTemplate);
            if (_template != null)
                content.SetProperty("Template", _template);

            if (_dataFieldsPropertyTemplate != null)
                content.SetProperty("DataFieldsPropertyTemplate", _dataFieldsPropertyTemplate);
            if (_xmlFieldsPropertyTemplate != null)
                content.SetProperty("XmlFieldsPropertyTemplate", _xmlFieldsPropertyTemplate);
            if (_workingHoursPropertyTemplate != null)
                content.SetProperty("WorkingHoursPropertyTemplate", _workingHoursPropertyTemplate);

            // Empty lists are not written; on load, the getters still give an empty list, so the
            // result is the same.
            if (_imports != null && _imports.Count > 0)
                content.SetListProperty("Imports", Imports);
            if (_destinationQueues != null && _destinationQueues.Count > 0)
                content.SetListProperty("DestinationQueues",DestinationQueues);
        }

        /// <summary>
        /// Loads the content.
        /// </summary>
        /// <param name="content">The serialization info to load from.</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("PropertyTemplate"))
                PropertyTemplate = (InteropPropertyTemplate)content.GetPropertyAsPersistableObject("PropertyTemplate");

            if (content.HasProperty("Template"))
                Template = (InteropTemplate)content.GetPropertyAsPersistableObject("Template");

            if (content.HasProperty("DataFieldsPropertyTemplate"))
                DataFieldsPropertyTemplate = (InteropPropertyTemplate)content.GetPropertyAsPersistableObject("DataFieldsPropertyTemplate");
            if (content.HasProperty("XmlFieldsPropertyTemplate"))
                XmlFieldsPropertyTemplate = (InteropPropertyTemplate)content.GetPropertyAsPersistableObject("XmlFieldsPropertyTemplate");
            if (content.HasProperty("WorkingHoursPropertyTemplate"))
                WorkingHoursPropertyTemplate = (InteropPropertyTemplate)content.GetPropertyAsPersistableObject("WorkingHoursPropertyTemplate");
            // GetListProperty fills the list returned by the getter, which creates the list first
            // if needed.
            if (content.HasProperty("Imports"))
                content.GetListProperty("Imports", Imports);
            if (content.HasProperty("DestinationQueues"))
                content.GetListProperty("DestinationQueues", DestinationQueues);

            // Runs after everything is loaded, because a loaded wizard definition may not yet
            // include the references wizard; the WizardDefinition getter also installs a default
            // definition if none was loaded.
            AddReferencesPropertyWizard();
        }

        /// <summary>
        /// Gets the design verbs.
        /// </summary>
        public override WorkflowDesignerVerbCollection Verbs
        {
            get
            {
                WorkflowDesignerVerbCollection verbs = base.Verbs;
                verbs.Add(new WorkflowDesignerVerb("Run Template", Menu_RunTemplate));
                return verbs;
            }
        }

        /// <summary>
        /// Clones this object.
        /// </summary>
        /// <typeparam name="T">The type of clone.</typeparam>
        /// <returns>The clone.</returns>
        public override T Clone<T>()
        {
            // The base clone comes first, and then each existing template is replaced by its own
            // clone.
            InteropProcess clone = base.Clone<InteropProcess>();

            // Try to clone the property template.
            if (_propertyTemplate != null)
                clone.PropertyTemplate = _propertyTemplate.Clone<InteropPropertyTemplate>();
            if (_template != null)
                clone.Template = _template.Clone<InteropTemplate>();

            if (_dataFieldsPropertyTemplate != null)
                clone.DataFieldsPropertyTemplate = _dataFieldsPropertyTemplate.Clone<InteropPropertyTemplate>();
            if (_xmlFieldsPropertyTemplate != null)
                clone.XmlFieldsPropertyTemplate = _xmlFieldsPropertyTemplate.Clone<InteropPropertyTemplate>();
            if (_workingHoursPropertyTemplate != null)
                clone.WorkingHoursPropertyTemplate = _workingHoursPropertyTemplate.Clone<InteropPropertyTemplate>();

            // The copy's list is cleared before item clones are added, so whatever the base clone
            // put there is replaced; if the source list is empty or was never created, the copy's
            // list is left as the base clone produced it.
            if (_imports != null && _imports.Count > 0)
            {
                clone.Imports.Clear();
                foreach (InteropImport import in Imports)
                {
                    clone.Imports.Add(import.Clone<InteropImport>());
                }
            }

            if (_destinationQueues != null && _destinationQueues.Count > 0)
            {
                clone.DestinationQueues.Clear();
                foreach (InteropDestinationQueue queue in DestinationQueues)
                {
                    clone.DestinationQueues.Add(queue.Clone<InteropDestinationQueue>());
                }
            }

            return clone as T;
        }

        /// <summary>
        /// Validates this instance.
        /// </summary>
        /// <returns>The list of validation errors.</returns>
        protected override SourceCode.Framework.Collections.ValidationErrorCollection Validate()
        {
            ValidationErrorCollection errors = base.Validate();

            // Reading DestinationQueues creates an empty collection if none exists, and then the
            // loop adds nothing.
            if (DestinationQueues.Count > 0)
            {
                foreach (InteropDestinationQueue queue in DestinationQueues)
                {

                    // Each queue with null or empty Data adds one error formatted with the queue's
                    // name. For example, two unconfigured queues give two errors.
                    if (string.IsNullOrEmpty(queue.Data))
                        errors.Add(new ValidationError(string.Format(Resources.ValidationErrorInteropDestQueueNotConfigured, queue.Name), false, this));
                }
            }

            return errors;
        }
        #endregion

        #region Private Methods
        private void AddReferencesPropertyWizard()
        {
            bool hasIt = false;
            // Looks for a definition whose registered item name matches the configuration key used
            // below, and stops at the first match.
            foreach (PropertyWizardDefinition propertyWizardDefinition in WizardDefinition.PropertyWizardDefinitions)
            {
                if (propertyWizardDefinition.RegisteredItem != null && propertyWizardDefinition.RegisteredItem.Name == "FDA04D27-504A-4D24-A5BC-854E8CF395E0")
                {
                    hasIt = true;
                    break;
                }
            }
            if (!hasIt)
            {
                // Only when no matching definition is present is the wizard looked up in
                // configuration. A null lookup result leaves the definition unchanged, so the next
                // load tries again.
                PropertyWizardElement propertyWizardElement = ConfigurationManager.PropertyWizards["FDA04D27-504A-4D24-A5BC-854E8CF395E0"];
                if (propertyWizardElement != null)
                {
                    IPropertyWizard wizard = ConfigurationManager.CreateInstance(propertyWizardElement) as IPropertyWizard;
                    // The created wizard's own Definition is added, not a definition built from
                    // the configuration element.
                    WizardDefinition.PropertyWizardDefinitions.Add(wizard.Definition);
                }
            }
        }

        /// <summary>
        /// Handles the run template menu.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event.</param>
        private void Menu_RunTemplate(object sender, EventArgs e)
        {
       
            try
            {
                // The WizardDefinition getter ensures a definition exists before an instance is
                // created from it.
                IPropertyWizard wiz = (IPropertyWizard)WizardDefinition.CreateInstance();
                WizardInitializeArgs args = new WizardInitializeArgs(this, false, 0);
                wiz.Initialize(args);
                wiz.Execute(null);
            }
            catch (K2LicenseException ex)
            {
                // Only licence exceptions are caught: their message is shown in a Stop box with a
                // single OK button when a wizard service is available, and rethrown otherwise. Any
                // other exception propagates unchanged.
                IWizardService svc = GetService(typeof(IWizardService)) as IWizardService;
                if (svc != null)
                {
                    svc.ShowMessage(IntPtr.Zero, Resources.MessageBoxTitle, ex.Message,
                        "", ModalWindowIconTypes.Stop, new ModalWindowButtonTypes[] { ModalWindowButtonTypes.Ok });
                }
                else
                    throw;
            }
        }
        #endregion
    }
}
