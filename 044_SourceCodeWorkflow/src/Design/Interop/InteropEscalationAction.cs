/*
 * Specialises the authoring EscalationAction so that its extender is a CodeExtender and it carries
 * an interop property template. The template is created on demand with the EscalationAction
 * category. Whenever its AssemblyPath or Type is empty, the getter fills both from the first
 * registered escalation-action template in the configuration. The template is saved, loaded,
 * deep-cloned and disposed together with the action.
 */
using System;
using System.ComponentModel;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Configuration;

namespace SourceCode.Workflow.Design.Interop
{
    public class InteropEscalationAction : EscalationAction
    {
        private InteropPropertyTemplate _propertyTemplate;

        #region Constructor

        public InteropEscalationAction()
        {
        }

        #endregion

        #region Properties

        public new CodeExtender Extender
        {
            get
            {
                // A null extender is replaced by a CodeExtender in KOServerContext mode; an
                // extender of another type is kept, and the as-cast then returns null.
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
                    _propertyTemplate = new InteropPropertyTemplate(this);
                    _propertyTemplate.Category = InteropPropertyTemplateCategory.EscalationAction;
                }

                //this is required if the Wizard Config does not have a template reference
                if (this._propertyTemplate != null)
                    if (String.IsNullOrEmpty(this._propertyTemplate.AssemblyPath) || String.IsNullOrEmpty(this._propertyTemplate.Type))
                    {
                        // If either AssemblyPath or Type is empty, both are overwritten from entry
                        // 0 of the registered EscAction templates, even when one of them was
                        // already set. A null entry leaves the template unchanged.
                        SourceCode.Configuration.RegisteredPropertyTemplate regTemp = SourceCode.Configuration.ConfigurationManager.PropertyTemplates.EscAction[0];
                        if (regTemp != null)
                        {
                            this._propertyTemplate.Type = regTemp.Type;
                            this._propertyTemplate.AssemblyPath = regTemp.AssemblyPath;
                        }
                    }

                return this._propertyTemplate;
            }

            // Writes the field directly, so unlike the rule's setter it raises no change
            // notification. Being internal, it can be used only within this assembly, as OnLoad
            // and Clone do here.
            internal set { this._propertyTemplate = value; }
        }

        #endregion

        #region PersistableObject Overide Methods

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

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
            InteropEscalationAction interopEscalationAction = base.Clone<InteropEscalationAction>();

            // The source's field is checked, so cloning does not create a template on the source.
            // The copy's getter fills in type and path on its first read if they are empty.
            if (_propertyTemplate != null)
                interopEscalationAction.PropertyTemplate = _propertyTemplate.Clone<InteropPropertyTemplate>();

            return interopEscalationAction as T;
        }

        protected override void Dispose(bool disposing)
        {
            // Returns early on a second Dispose. The template is disposed and released before the
            // base class disposes the rest.
            if (this.IsDisposed) { return; }

            if (_propertyTemplate != null)
                _propertyTemplate.Dispose();

            _propertyTemplate = null;

            base.Dispose(disposing);
        }

        #endregion
    }
}
