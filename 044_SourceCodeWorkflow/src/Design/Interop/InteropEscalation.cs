/*
 * Extends the authoring Escalation with interop parts: a wizard definition, an action, a rule, a
 * template and a property template. Each typed accessor creates a default on the first read when
 * its value is missing. Saving and cloning read the backing fields directly, so templates that
 * were never read are left out instead of being created as defaults. Loaded and cloned templates
 * are assigned through the notifying setters.
 */
using System;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Configuration;


namespace SourceCode.Workflow.Design.Interop
{
    public class InteropEscalation : Escalation
    {
        private InteropTemplate _template;
        private InteropPropertyTemplate _propertyTemplate;

        #region Constructor

        public InteropEscalation() { }

        #endregion

        #region Properties

        public new InteropWizardDefinition WizardDefinition
        {
            // Any base definition that is not an InteropWizardDefinition, null included, is
            // replaced by a default definition holding one default property wizard definition. The
            // replacement is stored in the base through this property's setter, so later reads
            // return that same instance.
            get
            {
                //use a private method to contain the default creation logic
                if (!(base.WizardDefinition is InteropWizardDefinition))
                {
                    InteropWizardDefinition tempWizardDef = InteropHelper.GetDefaultWizardDefinition();
                    tempWizardDef.PropertyWizardDefinitions.Add(InteropHelper.GetDefaultPropertyWizardDefinition());

                    this.WizardDefinition = tempWizardDef;
                }

                return base.WizardDefinition as InteropWizardDefinition;
            }

            set { base.WizardDefinition = value; }
        }
        public new InteropEscalationAction Action
        {
            get
            {
                // Only a null base action is replaced; an existing action of another type is kept,
                // and the as-cast then returns null.
                if (base.Action == null)
                    base.Action = new InteropEscalationAction();

                return base.Action as InteropEscalationAction;
            }

            set { base.Action = value; }
        }

        public new InteropEscalationRule Rule
        {
            get
            {
                // Same rule as Action: only a null base rule is replaced with a new
                // InteropEscalationRule.
                if (base.Rule == null)
                    base.Rule = new InteropEscalationRule();

                return base.Rule as InteropEscalationRule;
            }

            set { base.Rule = value; }
        }

        public InteropTemplate Template
        {
            get
            {
                //lazy creation
                if (_template == null)
                {
                    // Lazy creation writes the field directly, so no change notification is
                    // raised. The new template has this escalation as its owner and the Escalation
                    // category.
                    _template = new InteropTemplate(this);
                    _template.Category = InteropTemplateCategory.Escalation;
                }

                return this._template;
            }

            set { OnNotifyPropertyChanged<InteropTemplate>("Template", ref  _template, value); }
        }

        public InteropPropertyTemplate PropertyTemplate
        {
            get
            {
                //lazy creation
                if (_propertyTemplate == null)
                {
                    // Created the same way as Template: owned by this escalation, given the
                    // Escalation category, with no notification.
                    _propertyTemplate = new InteropPropertyTemplate(this);
                    _propertyTemplate.Category = InteropPropertyTemplateCategory.Escalation;
                }

                return this._propertyTemplate;
            }

            set { OnNotifyPropertyChanged<InteropPropertyTemplate>("PropertyTemplate", ref  _propertyTemplate, value); }
        }

        #endregion

        #region PersistableObject Overide Methods

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            // A template loaded here replaces any lazily created one; when the property is absent,
            // the field keeps whatever it held.
            if (content.HasProperty("Template"))
                Template = (InteropTemplate)content.GetPropertyAsPersistableObject("Template");

            if (content.HasProperty("PropertyTemplate"))
                PropertyTemplate = (InteropPropertyTemplate)content.GetPropertyAsPersistableObject("PropertyTemplate");
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Checking the fields rather than the properties keeps saving from creating default
            // templates that were never used.
            if (_propertyTemplate != null)
                content.SetProperty("PropertyTemplate", _propertyTemplate);

            if (_template != null)
                content.SetProperty("Template", _template);
        }

        public override T Clone<T>()
        {
            // Only templates that exist on this escalation are deep-cloned; a missing one is
            // created by the copy's own getter when it is first read.
            InteropEscalation interopEscalation = base.Clone<InteropEscalation>();

            if (_propertyTemplate != null)
                interopEscalation.PropertyTemplate = _propertyTemplate.Clone<InteropPropertyTemplate>();
            if (_template != null)
                interopEscalation.Template = _template.Clone<InteropTemplate>();

            return interopEscalation as T;
        }

        #endregion
    }
}
