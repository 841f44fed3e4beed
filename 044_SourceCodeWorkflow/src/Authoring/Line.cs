using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;

using SourceCode.Framework;
using SourceCode.Framework.Collections;
using SourceCode.Workflow.Authoring.Design;

namespace SourceCode.Workflow.Authoring
{
    /// <summary>
    /// This class represents a CALRELIO Line.
    /// </summary>
    [Serializable]
    public abstract class Line : K2Object, ILine
    {
        #region Fields

        private CustomConfigurationSettings _customConfigurationSettings;
        private Activity _finishActivity;
        private Activity _startActivity;
        private WizardDefinition _wizardDefinition;
        private Outcome _outcome;
        #endregion Fields

        #region Constructors

        /// <summary>Constructor</summary>
        protected internal Line()
        {
            // An empty Guid means no layered rule or exception is referenced; OnSave writes the
            // Guid only when it is not empty.
            ExceptionGuid = Guid.Empty;
            LineRuleGuid = Guid.Empty;

            // A new line starts unmodified so that creating it alone does not mark the process
            // dirty.
            SetModified(false);
        }

        #endregion Constructors

        #region Public

        #region AssociatedCode

        #region ExceptionGuid

        private Guid _exceptionGuid;

        /// <summary>
        /// This Guid identifies the exception in the layered executable item store and is what gets
        /// saved when the exception has a container.
        /// </summary>
        private Guid ExceptionGuid
        {
            get { return _exceptionGuid; }
            set { _exceptionGuid = value; }
        }

        #endregion ExceptionGuid

        #region LineRuleGuid

        private Guid _lineRuleGuid;

        private Guid LineRuleGuid
        {
            get { return _lineRuleGuid; }
            set { _lineRuleGuid = value; }
        }

        #endregion LineRuleGuid

        #region Exception

        private ExceptionRule _exception;

        /// <summary>
        /// Gets an ExceptionRule object. Reference properties cannot be cast
        /// to a modifiable State so we can use the Set method. This is why
        /// we have cache the underlying property in call "Exception".
        /// </summary>
        public ExceptionRule Exception
        {
            get
            {
                // The getter resolves through the current execution layer on every read and caches
                // the result; if nothing resolves, the previous cached value is returned instead
                // of null.
                ExceptionRule exceptionRule = (ExceptionRule)ExecutableItem.GetLayeredExecutableItem(this, ExceptionGuid);

                if (exceptionRule != null && _exception != exceptionRule)
                    _exception = exceptionRule;

                return _exception;
            }
            set
            {
                OnNotifyBeginPropertyChanged(nameof(Exception), ref _exception, value, true);
                // Reading Exception here passes the current value as the item being replaced,
                // before the cache is overwritten by the end notification.
                var newGuid = ExecutableItem.SetLayeredExecutableItem(this, value, Exception);
                OnNotifyEndPropertyChanged(nameof(Exception), ref _exception, value, true);

                // The Guid is stored only after the change notifications, so both notifications
                // see the previous Guid.
                ExceptionGuid = newGuid;
            }
        }

        #endregion Exception

        #region LineRule

        private LineRule _lineRule;

        /// <summary>
        /// Gets a LineRule object. Reference properties cannot be cast
        /// to a modifiable State so we can use the Set method. This is why
        /// we have cache the underlying property in call "LineRule".
        /// </summary>
        public LineRule LineRule
        {
            get
            {
                // A layer override makes this return the layer's rule rather than the default one;
                // a null lookup keeps the previous cached rule.
                LineRule lineRule = (LineRule)ExecutableItem.GetLayeredExecutableItem(this, LineRuleGuid);

                if (lineRule != null && _lineRule != lineRule)
                    _lineRule = lineRule;

                return _lineRule;
            }
            set
            {
                OnNotifyBeginPropertyChanged(nameof(LineRule), ref _lineRule, value, true);
                // Reading LineRule here passes the current value as the item being replaced,
                // before the cache is overwritten by the end notification.
                var newGuid = ExecutableItem.SetLayeredExecutableItem(this, value, LineRule);
                OnNotifyEndPropertyChanged(nameof(LineRule), ref _lineRule, value, true);

                LineRuleGuid = newGuid;
            }
        }

        #endregion LineRule

        #endregion

        #region Verbs

        /// <summary>
        /// Gets the design time verbs that should be used when rendering
        /// this object in a UIElement.
        /// </summary>
        /// <value>The verbs.</value>
        public override WorkflowDesignerVerbCollection Verbs
        {
            get
            {
                var verbs = base.Verbs;
                // Verbs are added only inside a designer that offers an IDocumentService;
                // otherwise only the base verbs are returned.
                if (Process != null && Process.GetService(typeof(IDocumentService)) != null)
                {
                    // Reset and override verbs make sense only away from the default layer,
                    // because the default layer is what other layers override.
                    bool isDefaultExecutionLayer = Process.DefaultExecutionLayer == Process.CurrentExecutionLayer;
                    // The view-code verb also needs the "Allow Code Editing" license feature;
                    // reset and override do not.
                    var enableCodeView = K2LicenseProvider.IsFeatureEnabled("Allow Code Editing");
                    // If this line contains a lineRule 
                    if (LineRule != null && LineRule.Extender != null)
                    {
                        // if there are code files then we should add the code viewer.
                        if (LineRule.Extender.CodeFiles.Count > 0 && enableCodeView)
                            verbs.Add(new WorkflowDesignerVerb(Resources.ViewLineRuleCodeDesignerVerb, ShowCode, WorkflowDesignerVerbGroups.ShowCodeGroup));

                        // if we are not using the default layer, then we also need to add the resetter.
                        if (!isDefaultExecutionLayer)
                        {
                            // if the LineRule is in the ExecutableList of the CurrentLayer, then we add the reset verb.
                            if (Process.CurrentExecutionLayer.ExecutableItems.Contains(LineRule))
                                verbs.Add(new WorkflowDesignerVerb(Resources.ResetLineRuleDesignerVerb, ResetLineRule));
                            else // otherwise we add the overrride verb.
                                verbs.Add(new WorkflowDesignerVerb(Resources.OverrideLineRuleDesignerVerb, OverrideLineRule));
                        }
                    }

                    // If this line contains an Exception 
                    if (Exception != null && Exception.Extender != null)
                    {
                        // if there are code files then we should add the code viewer.
                        if (Exception.Extender.CodeFiles.Count > 0 && enableCodeView)
                            verbs.Add(new WorkflowDesignerVerb(Resources.ViewExceptionCodeDesignerVerb, ShowExceptionCode, WorkflowDesignerVerbGroups.ShowCodeGroup));

                        // if we are not using the default layer, then we also need to add the resetter.
                        if (!isDefaultExecutionLayer)
                        {
                            // if the Exception is in the ExecutableList of the CurrentLayer, then we add the reset verb.
                            if (Process.CurrentExecutionLayer.ExecutableItems.Contains(Exception))
                                verbs.Add(new WorkflowDesignerVerb(Resources.ResetExceptionDesignerVerb, ResetException));
                            else // otherwise we add the overrride verb.
                                verbs.Add(new WorkflowDesignerVerb(Resources.OverrideExceptionDesignerVerb, OverrideException));
                        }
                    }
                }
                return verbs;
            }
        }

        /// <summary>
        /// Shows the exception code.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ShowExceptionCode(object sender, EventArgs e)
        {
            // The process is checked before the code window opens, which keeps a detached line
            // from opening it.
            if (Process != null && Exception != null && Exception.Extender != null)
                Exception.Extender.OpenWindow();
        }

        /// <summary>
        /// Shows the code.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ShowCode(object sender, EventArgs e)
        {
            if (LineRule != null && LineRule.Extender != null)
                LineRule.Extender.OpenWindow();
        }

        /// <summary>
        /// Resets the line rule.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ResetLineRule(object sender, EventArgs e)
        {
            // Removing the item from the current layer makes the getters resolve it from the
            // default layer again.
            if (Process != null)
                Process.CurrentExecutionLayer.ExecutableItems.Remove(LineRule);
        }

        /// <summary>
        /// Overrides the line rule.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void OverrideLineRule(object sender, EventArgs e)
        {
            // Adding the current item to the current layer's executable items makes the layer hold
            // its own copy of the rule.
            if (Process != null)
                Process.CurrentExecutionLayer.ExecutableItems.Add(LineRule);
        }

        /// <summary>
        /// Resets the exception.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ResetException(object sender, EventArgs e)
        {
            if (Process != null)
                Process.CurrentExecutionLayer.ExecutableItems.Remove(Exception);
        }

        /// <summary>
        /// Overrides the exception.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void OverrideException(object sender, EventArgs e)
        {
            if (Process != null)
                Process.CurrentExecutionLayer.ExecutableItems.Add(Exception);
        }

        #endregion Verbs

        #region FinishActivity  (get;set;)

        /// <summary>
        /// Gets or sets the finish activity.
        /// </summary>
        /// <value>The finish activity.</value>
        public Activity FinishActivity
        {
            get
            {
                return _finishActivity;
            }
            set
            {
                OnNotifyPropertyChanged(nameof(FinishActivity), ref _finishActivity, value, true);
            }
        }

        #endregion FinishActivity  (get;set;)

        #region StartActivity (get;set;)

        /// <summary>
        /// Gets or sets the start activity.
        /// </summary>
        /// <value>The start activity.</value>
        public Activity StartActivity
        {
            get
            {
                return _startActivity;
            }
            set
            {
                // The outcome is remapped only when the start activity really changes, because
                // outcomes belong to the activity they leave.
                bool isSameActivity = _startActivity != null && _startActivity.Equals(value);

                OnNotifyPropertyChanged(nameof(StartActivity), ref _startActivity, value, true);

                // Setting a null start activity while an outcome is set clears the outcome.
                if (!isSameActivity && Outcome != null)
                {
                    // An outcome of the same name on the new activity is kept; when there is none
                    // the outcome is cleared. For example, moving from A to B keeps "Approve" only
                    // if B also has an outcome called "Approve".
                    if (value != null && value.Outcomes.Contains(Outcome.Name))
                        Outcome = value.Outcomes[Outcome.Name];
                    else
                        Outcome = null;
                }
            }
        }

        #endregion StartActivity (get;set;)

        #region Process (get)

        /// <summary>
        /// Gets the process.
        /// </summary>
        /// <value>The process.</value>
        public Process Process
        {
            // The container is always a Process; the list this line lives in is Process.Lines.
            get { return (Process)Container; }
            internal set { Container = value; }
        }
        #endregion Process

        #region CustomConfigurationSettings (get)

        /// <summary>
        /// A collection containing key/value pairs representing any custom
        /// data for this Line.
        /// </summary>
        public CustomConfigurationSettings CustomConfigurationSettings
        {
            get
            {
                // The settings are created on first access, so OnSave and Clone check the field to
                // avoid creating an empty collection.
                if (_customConfigurationSettings == null)
                {
                    _customConfigurationSettings = new CustomConfigurationSettings(this);
                }

                return _customConfigurationSettings;
            }
        }
        #endregion

        #region ExecutableItems (get)

        /// <summary>
        /// Executables the items.
        /// </summary>
        /// <value>The executable items.</value>
        public ExecutableItem[] ExecutableItems
        {
            get
            {
                // The rule comes before the exception, and either is left out when it is null, so
                // the array holds zero, one or two items.
                List<ExecutableItem> items = new List<ExecutableItem>();

                if (LineRule != null)
                    items.Add(LineRule);

                if (Exception != null)
                    items.Add(Exception);

                return items.ToArray();
            }
        }

        #endregion ExecutableItems (get)

        #region WizardDefinition (get, set)

        /// <summary>
        /// Gets or sets the wizard definition.
        /// </summary>
        /// <value>The wizard definition.</value>
        public WizardDefinition WizardDefinition
        {
            get { return _wizardDefinition; }
            set { OnNotifyPropertyChanged(nameof(WizardDefinition), ref _wizardDefinition, value); }
        }
        #endregion


        #region Outcome (get, set)

        /// <summary>
        /// Gets or sets the outcome.
        /// </summary>
        /// <value>The outcome.</value>
        public Outcome Outcome
        {
            get { return _outcome; }
            set { OnNotifyPropertyChanged(nameof(Outcome), ref _outcome, value, true); }
        }
        #endregion

        #endregion  Public

        #region Overrides

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
                return;

            // Owned children are disposed only on an explicit dispose; the activities and the
            // outcome are only released as references because they belong to the process.
            if (disposing)
            {
                if (_customConfigurationSettings != null)
                    _customConfigurationSettings.Dispose();

                if (_wizardDefinition != null)
                    _wizardDefinition.Dispose();
            }

            _customConfigurationSettings = null;
            _finishActivity = null;
            _startActivity = null;
            _wizardDefinition = null;
            _exception = null;
            _lineRule = null;
            _outcome = null;
            base.Dispose(disposing);
        }
        
        protected sealed override string SerializationName
        {
            // Every subclass is stored under the element name "Line", so saved data does not
            // depend on the concrete type.
            get { return nameof(Line); }
        }

        /// <summary>
        /// Gets the Collection
        /// </summary>
        protected sealed override IEnumerable ContainedList => ((Process != null) ? Process.Lines : null);

        /// <summary>
        /// Loading data while de-serializing
        /// </summary>
        /// <param name="content">De-serializing object</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            // Activities are resolved by name in the process being loaded; they must already be
            // loaded before lines, because an unknown name or a missing process fails here.
            Process currentProcess = content.CurrentContainer as Process;

            if (content.HasProperty(nameof(StartActivity)))
                StartActivity = currentProcess.Activities[content.GetPropertyAsString(nameof(StartActivity))];

            if (content.HasProperty(nameof(FinishActivity)))
                FinishActivity = currentProcess.Activities[content.GetPropertyAsString(nameof(FinishActivity))];

            if (content.HasProperty(nameof(CustomConfigurationSettings)))
                content.GetListOfNonPublicPersitableObject(nameof(CustomConfigurationSettings), CustomConfigurationSettings, PersistableObjectDictionary<K2Field>.GetInstanceHandler);

            if (content.HasProperty(nameof(WizardDefinition)))
                WizardDefinition = (WizardDefinition)content.GetPropertyAsPersistableObject(nameof(WizardDefinition));

            // The outcome lives on the start activity, so here it is only registered and resolved
            // as a reference later.
            if (content.HasProperty(nameof(Outcome)))
                content.RegisterReferenceProperty(nameof(Outcome));

            #region AssociatedCode

            // An inline rule is used when one was saved; otherwise the saved Guid links the line
            // to a rule stored elsewhere in the container stack.
            if (content.HasProperty(nameof(LineRule)))
                LineRule = (LineRule)content.GetPropertyAsPersistableObject(nameof(LineRule));
            else if (content.HasProperty(nameof(LineRuleGuid)))
            {
                LineRuleGuid = content.GetPropertyAsGuid(nameof(LineRuleGuid));
                ExecutableItem.SetExecutableItemParent(this, content.ContainerStack, LineRuleGuid);
            }

            if (content.HasProperty(nameof(Exception)))
                Exception = (ExceptionRule)content.GetPropertyAsPersistableObject(nameof(Exception));
            else if (content.HasProperty(nameof(ExceptionGuid)))
            {
                ExceptionGuid = content.GetPropertyAsGuid(nameof(ExceptionGuid));
                ExecutableItem.SetExecutableItemParent(this, content.ContainerStack, ExceptionGuid);
            }

            #endregion

            // XOML deserialization should not flag the object as being modified
            SetModified(false);
        }

        /// <summary>
        /// Saving data while serializing
        /// </summary>
        /// <param name="content">Serializing object</param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            #region AssociatedCode

            // A rule without a container belongs to this line alone and is saved inline; a rule
            // with a container is saved only as its Guid.
            if (LineRule != null && LineRule.Container == null)
                content.SetProperty(nameof(LineRule), LineRule);
            else if (!LineRuleGuid.Equals(Guid.Empty))
                content.SetProperty(nameof(LineRuleGuid), LineRuleGuid.ToString());

            if (Exception != null && Exception.Container == null)
                content.SetProperty(nameof(Exception), Exception);
            else if (!ExceptionGuid.Equals(Guid.Empty))
                content.SetProperty(nameof(ExceptionGuid), ExceptionGuid.ToString());

            #endregion

            // Activities are saved by name, which is why names must stay unique for OnLoad to find
            // them again.
            if (StartActivity != null)
                content.SetProperty(nameof(StartActivity), StartActivity.Name);

            if (FinishActivity != null)
                content.SetProperty(nameof(FinishActivity), FinishActivity.Name);

            // The field is tested before the property so that saving does not create an empty
            // settings collection.
            if (_customConfigurationSettings != null && CustomConfigurationSettings.Count > 0)
                content.SetListProperty(nameof(CustomConfigurationSettings), CustomConfigurationSettings);

            if (Outcome != null)
                content.SetPropertyAsReference(nameof(Outcome), Outcome);

            if (WizardDefinition != null)
                content.SetProperty(nameof(WizardDefinition), WizardDefinition);

            SetModified(false);
        }

        /// <summary>
        /// Validation
        /// </summary>
        /// <returns></returns>
        protected override ValidationErrorCollection Validate()
        {
            ValidationErrorCollection result = base.Validate();

            // A self-loop is allowed only when it has a rule; one without a rule is reported with
            // the true flag, unlike an unconnected line.
            if (StartActivity == null || FinishActivity == null)
                result.Add(new ValidationError(string.Format(Resources.ValidationErrorLineNeedsToBeConnected, Name), this));

            else if (StartActivity == FinishActivity && LineRule == null)
                result.Add(new ValidationError(Resources.ValidationErrorRecursiveLineWithNoRule, true, this));

            if (LineRule != null)
                result.AddRange(((IValidationContainer)LineRule).Validate());

            if (Exception != null)
                result.AddRange(((IValidationContainer)Exception).Validate());

            // An outcome that is no longer on the start activity is an error, for example after
            // the outcome was removed from the activity.
            if (Outcome != null && StartActivity != null && !StartActivity.Outcomes.Contains(Outcome))
                result.Add(new ValidationError(string.Format(Resources.ValidationErrorLineOutcomeCouldNotBeFound, Name, StartActivity.Name), this));

            return result;
        }

        #endregion Overrides

        #region ICloneable Members
        public override T Clone<T>()
        {
            Line clonedProcess = base.Clone<Line>();
            // Activities outside the cloning scope are not shared; the clone is left unconnected
            // instead of pointing into the source process.
            if (StartActivity != null && IsObjectInScope(StartActivity))
                clonedProcess.StartActivity = EnsureClonedInstance(StartActivity);
            else clonedProcess.StartActivity = null;
            if (FinishActivity != null && IsObjectInScope(FinishActivity))
                clonedProcess.FinishActivity = EnsureClonedInstance(FinishActivity);
            else
                clonedProcess.FinishActivity = null;
            if (LineRule != null)
                clonedProcess.LineRule = EnsureClonedInstance(LineRule);
            if (Exception != null)
                clonedProcess.Exception = EnsureClonedInstance(Exception);
            if (WizardDefinition != null)
                clonedProcess.WizardDefinition = WizardDefinition.Clone<WizardDefinition>();

            if (_customConfigurationSettings != null)
            {
                // Reading the property on the clone may create its settings; it is emptied first
                // so that no entries copied by the base are left over.
                clonedProcess.CustomConfigurationSettings.Clear();
                foreach (PersistableObjectDictionaryEntry entry in CustomConfigurationSettings)
                {
                    clonedProcess.CustomConfigurationSettings.Add(entry.Key, entry.Value.Clone<K2Field>());
                }
            }

            // The outcome is looked up by name on the cloned start activity, so it points to the
            // clone's outcome rather than the source's.
            if (Outcome != null && clonedProcess.StartActivity != null)
                clonedProcess.Outcome = clonedProcess.StartActivity.Outcomes[Outcome.Name];
            else clonedProcess.Outcome = null;


            return clonedProcess as T;
        }

        #endregion
    }
}
