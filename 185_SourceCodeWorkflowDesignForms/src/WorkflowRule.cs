/*
 * Persists a reference to a form rule for a workflow. Three GUIDs identify the rule definition,
 * its instance and its subform, and the rule also holds an action, a view action and a list of
 * eventing item overrides, each created on first read. OnSave writes only non-empty values after
 * the base content, OnLoad reads them back in the same order, and Clone deep-copies the nested
 * objects.
 */
using System;
using System.Collections.Generic;
using SourceCode.Framework;

namespace SourceCode.Workflow.Design.Forms
{
    public class WorkflowRule : PersistableContainerObject
    {
        #region for private variables

        /// <summary>
        /// Guid.Empty means unset; such values are not saved and load as Guid.Empty.
        /// </summary>
        private Guid _ruleID;
        private Guid _instanceID;
        private Guid _subformID;

        private WorkflowAction _action;
        private ViewAction _viewAction;
        #endregion

        #region Properties
        
        public Guid RuleID
        {
            get { return _ruleID; }
            set { OnNotifyPropertyChanged("RuleID", ref _ruleID, value); }
        }

        public Guid InstanceID
        {
            get { return _instanceID; }
            set { OnNotifyPropertyChanged("InstanceID", ref _instanceID, value); }
        }

        public Guid SubformID
        {
            get { return _subformID; }
            set { OnNotifyPropertyChanged("SubformID", ref _subformID, value); }
        }

        public string UID
        {
            get
            {
                // Joins the rule, instance and subform GUIDs with underscores in that order. With
                // all three unset it is three copies of 00000000-0000-0000-0000-000000000000
                // joined by underscores.
                return string.Format("{0}_{1}_{2}", RuleID, InstanceID, SubformID);
            }
        }

        public WorkflowAction Action
        {
            // Created on first read, so callers can set action members without a null check; any
            // read also causes the action to be saved.
            get { if (_action == null) OnNotifyPropertyChanged("Action", ref _action, new WorkflowAction()); return _action; }
            set { OnNotifyPropertyChanged("Action", ref _action, value); }
        }

        public ViewAction ViewAction
        {
            get { if (_viewAction == null) OnNotifyPropertyChanged("ViewAction", ref _viewAction, new ViewAction()); return _viewAction; }
            set { OnNotifyPropertyChanged("ViewAction", ref _viewAction, value); }
        }

        private PersistableObjectList<EventingItem> _eventingItemOverrides;

        public PersistableObjectList<EventingItem> EventingItemOverrides
        {
            get
            {
                // The new list is created with this rule as its owner.
                if (_eventingItemOverrides == null)
                    OnNotifyPropertyChanged("EventingItemOverrides", ref _eventingItemOverrides, new PersistableObjectList<EventingItem>(this));
                return _eventingItemOverrides;
            }
            set { OnNotifyPropertyChanged("EventingItemOverrides", ref _eventingItemOverrides, value); }
        }

        #endregion

        #region PersistableContainerObject Implementation

        protected override System.Collections.IEnumerable ContainedList
        {
            get { return null; }
        }

        protected override void OnSave(SourceCode.Framework.ISerializationInfo content)
        {
            // Unlike ProcessPropertyWizardDefinition, base content is written first here.
            base.OnSave(content);

            if (_ruleID != Guid.Empty)
                content.SetProperty("RuleID", RuleID);

            if (_instanceID != Guid.Empty)
                content.SetProperty("InstanceID", InstanceID);

            if (_subformID != Guid.Empty)
                content.SetProperty("SubformID", SubformID);

            if (_action != null)
                content.SetProperty("Action", _action);

            if (_viewAction != null)
                content.SetProperty("ViewAction", _viewAction);

            // An empty list is not written, so it loads as absent and is created empty on first
            // read.
            if (_eventingItemOverrides != null && _eventingItemOverrides.Count > 0)
                content.SetListProperty("EventingItemOverrides", EventingItemOverrides);
        }

        protected override void OnLoad(SourceCode.Framework.ISerializationInfo content)
        {
            base.OnLoad(content);
            if (content.HasProperty("RuleID"))
                this.RuleID = content.GetPropertyAsGuid("RuleID");

            if (content.HasProperty("InstanceID"))
                this.InstanceID = content.GetPropertyAsGuid("InstanceID");

            if (content.HasProperty("SubformID"))
                this.SubformID = content.GetPropertyAsGuid("SubformID");

            if (content.HasProperty("Action"))
                this.Action = (WorkflowAction)content.GetPropertyAsPersistableObject("Action");

            if (content.HasProperty("ViewAction"))
                this.ViewAction = (ViewAction)content.GetPropertyAsPersistableObject("ViewAction");

            if (content.HasProperty("EventingItemOverrides"))
                content.GetListProperty("EventingItemOverrides", this.EventingItemOverrides);
        }

        public override T Clone<T>()
        {
            WorkflowRule clone = base.Clone<WorkflowRule>();
            clone.RuleID = _ruleID;
            clone.InstanceID = _instanceID;
            clone.SubformID = _subformID;
            if (_action != null)
                clone.Action = _action.Clone<WorkflowAction>();
            if (_viewAction != null)
                clone.ViewAction = _viewAction.Clone<ViewAction>(); ;
            // Each override is cloned into the clone's own list, which its getter creates on first
            // use.
            if (_eventingItemOverrides != null && _eventingItemOverrides.Count > 0)
            {
                foreach (EventingItem ovr in EventingItemOverrides)
                {
                    clone.EventingItemOverrides.Add(ovr.Clone<EventingItem>());
                }
            }
            return clone as T;
        }

        #endregion
    }
}
