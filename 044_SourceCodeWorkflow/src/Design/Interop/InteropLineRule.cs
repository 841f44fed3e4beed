using System;
using System.Linq;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.Interop
{
    /// <summary>
    /// Metadata container for the Interop line rule.
    /// </summary>
    public class InteropLineRule : LineRule
    {
        #region Fields

        private InteropPropertyTemplate _propertyTemplate;

        #endregion

        #region Public Methods

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public InteropLineRule()
        {
            // Marking the object unmodified after attaching the extender keeps a freshly built
            // rule from counting as a user change.
            Extender = new CodeExtender(CodeExtender.ExtenderContextMode.KOServerContext);
            SetModified(false);
        }

        #endregion

        /// <summary>
        /// The property template of the line rule.
        /// </summary>
        public InteropPropertyTemplate PropertyTemplate
        {
            get
            {
                if (_propertyTemplate == null)
                {
                    _propertyTemplate = new InteropPropertyTemplate(this);
                    _propertyTemplate.Category = InteropPropertyTemplateCategory.LineRules;
                }

                // The template fields are filled from the first registered line rule template
                // whenever the assembly path or type is empty, so a loaded template missing these
                // is also filled in on read.
                if (_propertyTemplate != null)
                {
                    // Fall back to the first registered line rule template.
                    if (string.IsNullOrEmpty(_propertyTemplate.AssemblyPath) || string.IsNullOrEmpty(_propertyTemplate.Type))
                    {
                        // Indexing element zero assumes at least one line rule template is
                        // registered.
                        RegisteredPropertyTemplate registeredTemplate = ConfigurationManager.PropertyTemplates.LineRule[0];
                        if (registeredTemplate != null)
                        {
                            _propertyTemplate.Type = registeredTemplate.Type;
                            _propertyTemplate.AssemblyPath = registeredTemplate.AssemblyPath;
                        }
                    }
                }

                return _propertyTemplate;
            }
            internal set { _propertyTemplate = value; }
        }

        /// <summary>
        /// Used to set the code extender.
        /// </summary>
        new public CodeExtender Extender
        {
            get { return base.Extender as CodeExtender; }
            set { base.Extender = value; }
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
        }

        /// <summary>
        /// Compiles the fields that are to be saved.
        /// </summary>
        /// <param name="content">The serialization info to save to.</param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // The field is used rather than the property so that saving does not create and store
            // a default template.
            if (_propertyTemplate != null)
                content.SetProperty("PropertyTemplate", _propertyTemplate);
        }

        /// <summary>
        /// Clones this object.
        /// </summary>
        /// <typeparam name="T">The type of clone.</typeparam>
        /// <returns>The clone.</returns>
        public override T Clone<T>()
        {
            InteropLineRule clone = base.Clone<InteropLineRule>();

            // Try to clone the property template.
            if (_propertyTemplate != null)
                clone.PropertyTemplate = _propertyTemplate.Clone<InteropPropertyTemplate>();

            return clone as T;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Cleans up any singifnicant resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Returning early makes repeated Dispose calls harmless.
            if (IsDisposed)
                return;

            if (_propertyTemplate != null)
                _propertyTemplate.Dispose();
            _propertyTemplate = null;

            base.Dispose(disposing);
        }

        #endregion
    }
}
