/*
 * A workflow line that swaps in Interop-specific line rule and exception objects, and lazily
 * creates its own property template and template the first time either is read. The constructor
 * installs the rule and exception, and then resets the modified flag. OnSave writes only the
 * templates that already exist, OnLoad restores whichever ones were stored, and Clone gives the
 * copy its own cloned templates. The extra "Property Templates..." designer verb opens a selection
 * dialog. The chosen template is then applied either to the line's own property template or to its
 * line rule's property template, depending on the category the user picked.
 */
using System;
using System.Linq;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring.Design;
using SourceCode.Workflow.Design.Interop;
using System.Windows.Forms;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.Interop
{
    /// <summary>
    /// Contains the metadata for a Interop line.
    /// </summary>
    public sealed class InteropLine : Authoring.Line
    {
        #region Fields

        private InteropPropertyTemplate _propertyTemplate;
        private InteropTemplate _template;

        #endregion

        /// <summary>
        /// Default construtor
        /// </summary>
        public InteropLine()
        {
            LineRule = new InteropLineRule();
            Exception = new InteropExceptionRule();

            // Called after the rule and exception are assigned, so a freshly constructed line
            // starts out unmodified.
            SetModified(false);
        }

        /// <summary>
        /// The wizard definition for the Interop line.
        /// </summary>
        public InteropWizardDefinition WizardDefinition
        {
            get
            {
                // Covers both a missing definition and one of another type: it is replaced by the
                // default Interop definition plus the default property wizard definition, so this
                // getter writes to the base on first use.
                if (!(base.WizardDefinition is InteropWizardDefinition))
                {
                    WizardDefinition = InteropHelper.GetDefaultWizardDefinition();
                    WizardDefinition.PropertyWizardDefinitions.Add(InteropHelper.GetDefaultPropertyWizardDefinition());
                }

                // The as-cast cannot yield null here, because the branch above guarantees the base
                // holds an InteropWizardDefinition.
                return base.WizardDefinition as InteropWizardDefinition;
            }
            set { base.WizardDefinition = value; }
        }

        /// <summary>
        /// Cleans up any singifnicant resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Repeated Dispose calls return early, so the templates are not disposed twice.
            if (IsDisposed)
                return;

            // The owned templates are disposed only on an explicit dispose, but the references are
            // dropped in both cases.
            if (disposing)
            {
                if (_propertyTemplate != null)
                    _propertyTemplate.Dispose();
                if (_template != null)
                    _template.Dispose();
            }
            _propertyTemplate = null;
            _template = null;

            base.Dispose(disposing);
        }

        /// <summary>
        /// Hides the base property; the getter yields null if the base rule is not an
        /// InteropLineRule.
        /// </summary>
        new public InteropLineRule LineRule
        {
            get { return base.LineRule as InteropLineRule; }
            set { base.LineRule = value; }
        }

        new public InteropExceptionRule Exception
        {
            get { return base.Exception as InteropExceptionRule; }
            set { base.Exception = value; }
        }

        #region Public Methods

        /// <summary>
        /// Contains the metadata specific to the Interop line.
        /// </summary>
        public InteropPropertyTemplate PropertyTemplate
        {
            get
            {
                // Create the object if this instance is null
                if (_propertyTemplate == null)
                {
                    // Goes through the internal setter rather than the field, so creation raises
                    // the same change notification as an assignment; the next line then reads back
                    // the stored instance.
                    PropertyTemplate = new InteropPropertyTemplate(this);
                    PropertyTemplate.Category = InteropPropertyTemplateCategory.LineGeneral;
                }

                return _propertyTemplate;
            }
            // The field is passed by reference, because the getter above returns _propertyTemplate
            // right after assigning through this setter.
            internal set { OnNotifyPropertyChanged<InteropPropertyTemplate>("PropertyTemplate", ref _propertyTemplate, value); }
        }

        public InteropTemplate Template
        {
            get
            {
                if (_template == null)
                {
                    // Lazy creation, as for PropertyTemplate, with the category set to Line.
                    Template = new InteropTemplate(this);
                    Template.Category = InteropTemplateCategory.Line;
                }

                return _template;
            }
            internal set { OnNotifyPropertyChanged<InteropTemplate>("Template", ref _template, value); }
        }

        /// <summary>
        /// Save the data to the document outline.
        /// </summary>
        /// <param name="content">The save context.</param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Reads the fields, not the properties, so that saving does not create and persist
            // default templates that were never used.
            if (_propertyTemplate != null)
                content.SetProperty("PropertyTemplate", _propertyTemplate);
            if (_template != null)
                content.SetProperty("Template", _template);
        }

        /// <summary>
        /// Clones this object.
        /// </summary>
        /// <typeparam name="T">The type of clone.</typeparam>
        /// <returns>The clone.</returns>
        public override T Clone<T>()
        {
            // The base clone is taken first; each template that exists is then replaced by its own
            // clone so the copy does not share it with this line.
            InteropLine clone = base.Clone<InteropLine>();

            // Try to clone the property template.
            if (_propertyTemplate != null)
                clone.PropertyTemplate = _propertyTemplate.Clone<InteropPropertyTemplate>();
            if (_template != null)
                clone.Template = _template.Clone<InteropTemplate>();

            // Yields null if T is not assignable from InteropLine.
            return clone as T;
        }

        /// <summary>
        /// Loads the content from the document outline.
        /// </summary>
        /// <param name="content">The load context.</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            // Absent keys leave the fields null, so the getters create defaults later; a stored
            // object of another type makes the cast throw.
            if (content.HasProperty("PropertyTemplate"))
                PropertyTemplate = (InteropPropertyTemplate)content.GetPropertyAsPersistableObject("PropertyTemplate");

            if (content.HasProperty("Template"))
                Template = (InteropTemplate)content.GetPropertyAsPersistableObject("Template");
        }

        /// <summary>
        /// Gets the design verbs.
        /// </summary>
        public override WorkflowDesignerVerbCollection Verbs
        {
            get
            {
                WorkflowDesignerVerbCollection verbs = base.Verbs;
                // A fresh verb is added to whatever collection base.Verbs returns on each read.
                verbs.Add(new WorkflowDesignerVerb("Property Templates...", ShowPropertyTemplates));
                return verbs;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Shows the property templates selection.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event.</param>
        private void ShowPropertyTemplates(object sender, EventArgs e)
        {
            // Show the template selection
            TemplateSelection templateSelection = new TemplateSelection();
            templateSelection.ConfigurableObject = this;
            // Nothing changes unless the dialog returns OK.
            if (templateSelection.ShowDialog() == DialogResult.OK)
            {
                // Only the two line categories are handled; any other selected category is
                // ignored.
                switch (templateSelection.SelectedPropertyTemplateCategory)
                {
                    case InteropPropertyTemplateCategory.LineGeneral:
                        InteropHelper.ChangePropertyTemplate(templateSelection.SelectedPropertyTemplate, PropertyTemplate);
                        break;
                    case InteropPropertyTemplateCategory.LineRules:
                        // Reading LineRule.PropertyTemplate first fills in a blank type or
                        // assembly path from the first registered line rule template.
                        InteropHelper.ChangePropertyTemplate(templateSelection.SelectedPropertyTemplate, LineRule.PropertyTemplate);
                        break;
                };
            }
        }
        #endregion
    }
}
