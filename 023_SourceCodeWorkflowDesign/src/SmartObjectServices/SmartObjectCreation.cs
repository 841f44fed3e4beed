/*
 * Stores which SmartObjects (process, activity, event) should be generated for a workflow, whether
 * a task is created, and a list of designer items, identified by Guid, that are excluded. Flags
 * are saved only when true and are loaded through their setters; the excluded list is created on
 * first access and saved only when it is non-empty. Before saving, entries whose Guid no longer
 * matches the owning process, any of its activities or any of their events are pruned, which
 * requires the container to be an AssociationsPropertyDefinition. Clone copies the flags and
 * deep-copies the exclusions, and Validate rejects task creation when nothing is set to be
 * created.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Framework = SourceCode.Framework;
using SOAuthoring = SourceCode.SmartObjects.Authoring;

using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.Associations;

using Resource = SourceCode.Workflow.Design.SmartObjectServices.Resources.Resource;

namespace SourceCode.Workflow.Design.SmartObjectServices
{
    public class SmartObjectCreation : Framework.PersistableContainerObject
    {
        private bool _createTask;
		private bool _createProcessSmartObjects;
		private bool _createActivitySmartObjects;
		private bool _createEventSmartObjects;
        /// <summary>
        /// Null until it is first read through ExcludedDesignerItems or assigned. Code that checks
        /// the field instead of the property avoids creating the list as a side effect.
        /// </summary>
        private Framework.PersistableObjectList<SmartObjectCreationExcluded> _excludedDesignerItems;

        #region Public Properties

        public bool CreateTask
        {
            get
            {
                return _createTask;
            }
            set
            {
                OnNotifyPropertyChanged("CreateTask", ref _createTask, value);
            }
        }

		public bool CreateProcessSmartObjects
		{
			get
			{
				return _createProcessSmartObjects;
			}
			set
			{
				OnNotifyPropertyChanged("CreateProcessSmartObjects", ref _createProcessSmartObjects, value);
			}
		}

		public bool CreateActivitySmartObjects
		{
			get
			{
				return _createActivitySmartObjects;
			}
			set
			{
				OnNotifyPropertyChanged("CreateActivitySmartObjects", ref _createActivitySmartObjects, value);
			}
		}

		public bool CreateEventSmartObjects
		{
			get
			{
				return _createEventSmartObjects;
			}
			set
			{
				OnNotifyPropertyChanged("CreateEventSmartObjects", ref _createEventSmartObjects, value);
			}
		}

        public Framework.PersistableObjectList<SmartObjectCreationExcluded> ExcludedDesignerItems
        {
            get
            {
                // This getter never returns null, and a list it creates takes this object as its
                // parent.
                if (_excludedDesignerItems == null)
                    _excludedDesignerItems = new Framework.PersistableObjectList<SmartObjectCreationExcluded>(this);
                return ( _excludedDesignerItems );
            }
            set
            {
                OnNotifyPropertyChanged("ExcludedDesignerItems", ref _excludedDesignerItems, value);
            }
        }

        #endregion Public Properties

        #region Override Methods

        protected override System.Collections.IEnumerable ContainedList
        {
            get { return null; }
        }

        protected override void OnLoad(Framework.ISerializationInfo content)
        {
            base.OnLoad(content);

            if ( content.HasProperty("CreateTask") )
                CreateTask = content.GetPropertyAsBoolean("CreateTask");

			if (content.HasProperty("CreateProcessSmartObjects"))
				CreateProcessSmartObjects = content.GetPropertyAsBoolean("CreateProcessSmartObjects");

			if (content.HasProperty("CreateActivitySmartObjects"))
				CreateActivitySmartObjects = content.GetPropertyAsBoolean("CreateActivitySmartObjects");

			if (content.HasProperty("CreateEventSmartObjects"))
				CreateEventSmartObjects = content.GetPropertyAsBoolean("CreateEventSmartObjects");

            // Reading the property here creates the list if needed, so GetListProperty always has
            // a target to fill.
            if (content.HasProperty("ExcludedDesignerItems"))
                content.GetListProperty("ExcludedDesignerItems", ExcludedDesignerItems);
        }

        protected override void OnSave(Framework.ISerializationInfo content)
        {
            base.OnSave(content);

            // False flags are not written. Because loading skips absent properties, they stay
            // false on a fresh instance.
            if ( _createTask == true )
                content.SetProperty("CreateTask", _createTask);

			if ( _createProcessSmartObjects == true )
				content.SetProperty("CreateProcessSmartObjects", _createProcessSmartObjects);

			if ( _createActivitySmartObjects == true )
				content.SetProperty("CreateActivitySmartObjects", _createActivitySmartObjects);

			if ( _createEventSmartObjects == true )
				content.SetProperty("CreateEventSmartObjects", _createEventSmartObjects);

			// Pruning runs before the list is written, so stale exclusions are not saved. It also
			// changes the in-memory list as a side effect of saving.
			CheckExcludedItemsForDesignerItemsNotExists();

            if (_excludedDesignerItems != null && _excludedDesignerItems.Count > 0)
                content.SetListProperty("ExcludedDesignerItems", _excludedDesignerItems);
        }

        public override T Clone<T>()
        {
            SmartObjectCreation clone = base.Clone<SmartObjectCreation>();

            clone._createTask = this._createTask;
			clone._createProcessSmartObjects = this._createProcessSmartObjects;
			clone._createActivitySmartObjects = this._createActivitySmartObjects;
			clone._createEventSmartObjects = this._createEventSmartObjects;

            // When the source list is null or empty, the clone's list is left as base.Clone
            // produced it. Otherwise the clone's list is cleared and refilled with clones of each
            // entry, so the two objects share no exclusion items.
            if (this._excludedDesignerItems != null && this._excludedDesignerItems.Count > 0)
            {
                clone.ExcludedDesignerItems.Clear();
                foreach (SmartObjectCreationExcluded item in this._excludedDesignerItems)
                {
                    clone._excludedDesignerItems.Add(item.Clone<SmartObjectCreationExcluded>());
                }
            }

            return clone as T;
        }

        protected override Framework.Collections.ValidationErrorCollection Validate()
        {
            Framework.Collections.ValidationErrorCollection validationCollection = base.Validate();

            // Only CreateTask with all three creation flags off is an error (for example
            // CreateTask=true, Process=false, Activity=false, Event=false). Setting any one of
            // those flags clears the error.
            if ( _createTask && !_createProcessSmartObjects && !_createActivitySmartObjects && !_createEventSmartObjects )
            {
				validationCollection.Add( new Framework.ValidationError(
					"Create task enabled but no Process/Activity/Event SmartObject creation enabled. Use the 'Settings' button in the 'SmartObject Associations Properties Wizard' to resolve this."
					, this ) );
            }

            return validationCollection;
        }

        #endregion Override Methods

        #region Helper methods

        /// <summary>
        /// This method will remove the ExcludedDesignerItems that dont have an active designer item.
        /// As excluded design items are only removable through the XML we need to do this 
        /// because of copy/paste actions.
        /// </summary>
        private void CheckExcludedItemsForDesignerItemsNotExists()
        {
            if (_excludedDesignerItems != null && _excludedDesignerItems.Count > 0)
            {
                // Walks backwards so that removing entry i does not shift the entries still to be
                // checked. For example, with [A, B, C] where only B matches, C is removed, B is
                // kept, and then A is removed.
                for (int i = ExcludedDesignerItems.Count - 1; i >= 0; i--)
                {
                    SmartObjectCreationExcluded item = ExcludedDesignerItems[i];
                    bool exists = false;
                    // The as-cast yields null for any other container type, and reading Process on
                    // null then throws NullReferenceException, so a non-empty list needs an
                    // AssociationsPropertyDefinition container.
                    Process process = ( this.Container as AssociationsPropertyDefinition ).Process;

                    //GUID point to Process
                    if (process != null)
                    {
                        // With no process every entry is kept. Otherwise an entry is kept if it
                        // matches the process Guid, any activity Guid, or any event Guid of an
                        // activity.
                        if (item.ExcludedItemGuid == process.Guid)
                        {
                            exists = true;
                        }
                        else
                        {
                            foreach (Activity act in process.Activities)
                            {
                                if (item.ExcludedItemGuid == act.Guid)
                                {
                                    exists = true;
                                    break;
                                }

                                foreach (Event evt in act.Events)
                                {
                                    if (item.ExcludedItemGuid == evt.Guid)
                                    {
                                        exists = true;
                                        break;
                                    }
                                }
                                // Leaves the activity loop once an event has matched, since the
                                // inner break only leaves the event loop.
                                if (exists)
                                    break;
                            }
                        }

                        if (!exists)
                        {
                            ExcludedDesignerItems.Remove(item);
                        }
                    }
                }
            }
        }

        #endregion Helper methods

        #region IDisposable Support

        protected override void Dispose(bool disposing)
        {
            // The list is disposed only on the disposing path, but the reference is cleared either
            // way.
            if (disposing == true && _excludedDesignerItems != null)
            {
                _excludedDesignerItems.Dispose();
            }

            _excludedDesignerItems = null;

            base.Dispose(disposing);
        }

        #endregion
    }
}
