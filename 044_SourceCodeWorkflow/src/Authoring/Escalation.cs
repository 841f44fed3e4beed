namespace SourceCode.Workflow.Authoring
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using SourceCode.Framework;
    using SourceCode.Framework.Collections;

    /// <summary>
    /// Encapsulates a workflow Escalation object.
    /// </summary>
    public abstract class Escalation : K2Object, IEscalation
    {
        private Guid _ruleGuid = default(Guid);
        private Guid _actionGuid = default(Guid);
    
        private EscalationAction _action;
        private EscalationRule _rule;
        private WizardDefinition _wizardDefinition;

        /// <summary>
        /// Initializes a new instance of the Escalation class.
        /// </summary>
        public Escalation()
        {
        }

        /// <summary>
        /// Gets or sets the Guid of the EscalationRule.
        /// </summary>
        private Guid RuleGuid
        {
            get
            {
                return _ruleGuid;
            }

            set
            {
                
                _ruleGuid = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the Guid of the EscalationAction.
        /// </summary>
        private Guid ActionGuid
        {
            get
            {
                return _actionGuid;
            }

            set
            {
                _actionGuid = value;
            }
        }

        /// <summary>
        /// Gets or sets the escalation rule object.
        /// </summary>
        public EscalationRule Rule
        {
            get
            {
                // A rule found under RuleGuid takes precedence and replaces the cached reference.
                // Otherwise the last assigned rule is returned, which may be null.
                var rule = ExecutableItem.GetLayeredExecutableItem(this, RuleGuid) as EscalationRule;
                if (rule != null && _rule != rule)
                {
                    _rule = rule;
                }

                return _rule;
            }

            set
            {
                //no guard clauses because rule can be null
                OnNotifyBeginPropertyChanged("Rule", ref _rule, value, true);
                // RuleGuid is not yet updated here, so Rule still resolves the previous rule,
                // which is passed as the item being replaced. The new Guid is stored only after
                // the end notification.
                Guid guid = ExecutableItem.SetLayeredExecutableItem(this, value, Rule);
                OnNotifyEndPropertyChanged("Rule", ref _rule, value, true);
                RuleGuid = guid;
            }
        }
               
        /// <summary>
        /// Gets or sets the escalation action object.
        /// </summary>
        public EscalationAction Action
        {
            get
            {
               // An action found under ActionGuid takes precedence. Otherwise the last assigned
               // action, possibly null, is returned.
               var action = ExecutableItem.GetLayeredExecutableItem(this, ActionGuid) as EscalationAction;
               if (action != null && _action != action)
               {
                    _action = action;
               }

                return _action;
            }

            set
            {
                //no guard clauses because action can be null
                OnNotifyBeginPropertyChanged("Action", ref _action, value, true);
                // Same order as for Rule: Action here still resolves through the old ActionGuid.
                Guid actionGuid = ExecutableItem.SetLayeredExecutableItem(this, value, Action);
                OnNotifyEndPropertyChanged("Action", ref _action, value, true);
                ActionGuid = actionGuid;
            }
        }

        /// <summary>
        /// Gets or sets the definition for a custom configuration wizard.
        /// </summary>
        public WizardDefinition WizardDefinition
        {
            get
            {
                return _wizardDefinition;
            }

            set
            {
                OnNotifyPropertyChanged<WizardDefinition>("WizardDefinition", ref _wizardDefinition, value);
            }
        }

        #region IEscalation Members

        /// <summary>
        /// Gets the owner of this escalation.
        /// </summary>
        public IK2Object Parent
        {
            get
            {
                return (IK2Object)Container;
            }

            internal set
            {
                // The value must be a PersistableContainerObject, or the cast throws
                // InvalidCastException.
                Container = (PersistableContainerObject)value;
            }
        }

        /// <summary>
        /// Gets the project.
        /// </summary>
        public IProject Project
        {
            get
            {
                // The project comes from an Event, Activity or Process parent. Any other parent,
                // or none, gives null.
                IK2Object parent = (IK2Object)Container;
                if (parent is Event)
                {
                    return (parent as Event).Project;
                }
                else if (parent is Activity)
                {
                    return (parent as Activity).Project;
                }
                else if (parent is Process)
                {
                    return (parent as Process).Project;
                }

                return null;
            }
        }

        #endregion

        /// <summary>
        /// Gets ExecutableItems in an escalation. Used for finding a subset of managed configurables.
        /// </summary>
        public ExecutableItem[] ExecutableItems
        {
            get
            {
                var items = new List<ExecutableItem>();
                // Action comes before Rule in the result. Each getter repeats its layered lookup
                // for the Add.
                if (Action != null)
                {
                    items.Add(Action);
                }

                if (Rule != null)
                {
                    items.Add(Rule); 
                }
                
                return items.ToArray();
            }
        }

        #region K2Object Members

        /// <summary>
        /// Retrieves the enumerable containing this container's sub items.
        /// </summary>
        protected override IEnumerable ContainedList
        {
            get
            {
                if (Parent is Process)
                {
                    return ((Process)Parent).Escalations;
                }
                else if (Parent is Activity)
                {
                    return ((Activity)Parent).Escalations;
                }
                else if (Parent is Event)
                {
                    return ((Event)Parent).Escalations;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Determines whether the object is fully defined and otherwise valid.
        /// </summary>
        protected override ValidationErrorCollection Validate()
        {
            var errors = base.Validate();

            // A missing rule is reported with the error message. A missing action below is
            // reported with the warning message and the extra true argument.
            if (Rule == null)
            {
                errors.Add(new ValidationError(Resources.ValidationErrorEscalationHasNoRule, this));
            }
            else
            {
                errors.AddRange(((IValidationContainer)Rule).Validate());
            }

            if (Action == null)
            {
                errors.Add(new ValidationError(Resources.ValidationWarningEscalationHasNoAction, true, this));
            }
            else
            {
                errors.AddRange(((IValidationContainer)Action).Validate());
            }

            return errors;
        }

        /// <summary>
        /// 	Serializes the object.
        /// </summary>
        /// <param name="content">The serialization info object.</param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            
            // Action serialization
            if (Action != null && Action.Container == null)
            {
                content.SetProperty("Action", Action);
            }
            else
            {
                content.SetProperty("ActionGuid", ActionGuid.ToString());
            }

            // Rule serialization
            if (Rule != null && Rule.Container == null)
            {
                content.SetProperty("Rule", Rule);
            }
            else
            {                
                content.SetProperty("RuleGuid", RuleGuid.ToString());
            }

            if (_wizardDefinition != null)
            {
                content.SetProperty("WizardDefinition", _wizardDefinition);
            }

            SetModified(false);
        }

        /// <summary>
        /// Creates an exact replica of this object.
        /// </summary>
        /// <typeparam name="T">The type of the new clone.</typeparam>
        /// <returns>The new object that is a copy of this instance cast to the given type.</returns>
        public override T Clone<T>()
        {
            var escalation = base.Clone<Escalation>();

            // Action
            if (Action != null)
            {
                // Assigning through the setter updates the clone's ActionGuid from
                // SetLayeredExecutableItem.
                escalation.Action = EnsureClonedInstance(Action);
            }

            // Rule
            if (Rule != null)
            {
                escalation.Rule = EnsureClonedInstance(Rule);
            }

            if (_wizardDefinition != null)
            {
                // The wizard definition is cloned, not shared, because Dispose disposes it.
                // Disposing one escalation must not dispose the other's.
                escalation.WizardDefinition = WizardDefinition.Clone<WizardDefinition>();
            }

            return escalation as T;
        }

        /// <summary>
        /// Deserializes the object.
        /// </summary>
        /// <param name="content">The serialization info object.</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("WizardDefinition")) WizardDefinition = (WizardDefinition)content.GetPropertyAsPersistableObject("WizardDefinition");

            // Action
            if (content.HasProperty("Action"))
            {
                // The inline form wins when both are present. Assigning through the setter also
                // sets ActionGuid.
                Action = (EscalationAction)content.GetPropertyAsPersistableObject("Action");
            }
            else if (content.HasProperty("ActionGuid"))
            {
                // The Guid is stored first because SetExecutableItemParent is given it to resolve
                // the item against the containers being loaded.
                ActionGuid = content.GetPropertyAsGuid("ActionGuid");
                ExecutableItem.SetExecutableItemParent(this, content.ContainerStack, ActionGuid);
            }

            // Rule
            if (content.HasProperty("Rule"))
            {
                Rule = (EscalationRule)content.GetPropertyAsPersistableObject("Rule");
            }
            else if (content.HasProperty("RuleGuid"))
            {
                RuleGuid = content.GetPropertyAsGuid("RuleGuid");
                ExecutableItem.SetExecutableItemParent(this, content.ContainerStack, RuleGuid);
            }

            SetModified(false);
        }

        #endregion

        #region Disposable

        /// <summary>
        /// Releases all resources used by the K2Object.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }

            // Only the wizard definition is disposed. The action and rule references are dropped
            // without being disposed.
            if (disposing)
            {
                if (_wizardDefinition != null)
                {
                    _wizardDefinition.Dispose();
                }
            }

            _action = null;
            _rule = null;
            _wizardDefinition = null;

            base.Dispose(disposing);
        }

        #endregion
    }
}
