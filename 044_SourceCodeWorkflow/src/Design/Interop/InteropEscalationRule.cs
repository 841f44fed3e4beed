/*
 * Specialises the authoring EscalationRule so that its extender is a CodeExtender and it carries
 * an interop property template. The template is created on demand with the EscalationRule
 * category. When its AssemblyPath or Type is empty, the getter fills both from the first
 * registered escalation-rule template in the configuration. Saving, loading, cloning and disposal
 * handle the template together with the rule, and replacing it raises a change notification.
 */
using System;
using System.ComponentModel;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Configuration;

namespace SourceCode.Workflow.Design.Interop
{
    public class InteropEscalationRule : EscalationRule
    {
        private InteropPropertyTemplate _propertyTemplate;

        #region Constructor

        public InteropEscalationRule()
        {
        }

        #endregion

        #region Properties

        public new CodeExtender Extender
        {
            get
            {
                // A null extender becomes a new CodeExtender in KOServerContext mode; an extender
                // of another type is kept, and the as-cast then returns null.
                if (base.Extender == null)
                    base.Extender = new CodeExtender(CodeExtender.ExtenderContextMode.KOServerContext);

                return base.Extender as CodeExtender;
            }
            set { base.Extender = value; }
        }

        public InteropPropertyTemplate PropertyTemplate
        {
            get
            {
                //lazy creation
                if (_propertyTemplate == null)
                {
                    // Lazy creation sets the field directly with this rule as owner, so no
                    // notification is raised.
                    _propertyTemplate = new InteropPropertyTemplate(this);
                    _propertyTemplate.Category = InteropPropertyTemplateCategory.EscalationRule;
                }

                //this is required if the Wizard Config does not have a template reference
                if (this._propertyTemplate != null)
                    if (String.IsNullOrEmpty(this._propertyTemplate.AssemblyPath) || String.IsNullOrEmpty(this._propertyTemplate.Type))
                    {
                        // If either value is empty, both Type and AssemblyPath are copied from
                        // entry 0 of the registered EscRule templates, replacing any value already
                        // set. A null entry leaves the template as it was.
                        SourceCode.Configuration.RegisteredPropertyTemplate regTemp = SourceCode.Configuration.ConfigurationManager.PropertyTemplates.EscRule[0];
                        if (regTemp != null)
                        {
                            this._propertyTemplate.Type = regTemp.Type;
                            this._propertyTemplate.AssemblyPath = regTemp.AssemblyPath;
                        }
                    }

                return this._propertyTemplate;
            }

            internal set
            {
                // Unlike the escalation action's setter, this one goes through
                // OnNotifyPropertyChanged, so OnLoad and Clone both raise a change notification.
                OnNotifyPropertyChanged<InteropPropertyTemplate>("PropertyTemplate", ref  _propertyTemplate, value);
            }
        }

        #endregion

        #region PersistableObject Overide Methods

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            // A loaded template replaces any lazily created one; if the property is absent, the
            // field is left untouched.
            if (content.HasProperty("PropertyTemplate"))
                PropertyTemplate = (InteropPropertyTemplate)content.GetPropertyAsPersistableObject("PropertyTemplate");
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            if (_propertyTemplate != null)
                content.SetProperty("PropertyTemplate", _propertyTemplate);
        }

        public override T Clone<T>()
        {
            InteropEscalationRule interopEscalationRule = base.Clone<InteropEscalationRule>();

            // Reads the field, so cloning never creates a template on the source; the copy gets
            // its own deep clone.
            if (_propertyTemplate != null)
                interopEscalationRule.PropertyTemplate = _propertyTemplate.Clone<InteropPropertyTemplate>();

            return interopEscalationRule as T;
        }

        protected override void Dispose(bool disposing)
        {
            // Returns early if already disposed. Otherwise the template is disposed and cleared
            // before the base disposal runs.
            if (this.IsDisposed) { return; }

            if (_propertyTemplate != null)
                _propertyTemplate.Dispose();

            _propertyTemplate = null;

            base.Dispose(disposing);
        }

        #endregion
    }
}
