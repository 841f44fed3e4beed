/*
 * Brings an existing form up to date with changed views: for each area item placing one of the
 * given views it refreshes the item's cached view names, merges the view's base state into the
 * form's base state, and removes action mappings the view no longer supports. Update drives the
 * sequence, first collecting area item Guid to view pairs from the form's panels, then running
 * MergeEvents before UpdateEvents for each pair. The area item Guid is the instance Guid that ties
 * form actions to a placed view, and mapping validity is decided by ViewUpdater.IsMappingValid
 * with the base Autogenerator.
 */
using System;
using System.Collections.Generic;

using SourceCode.Forms.Authoring.Eventing;

namespace SourceCode.Forms.Utilities
{
    /// <summary>
    /// Provides the ability to perform simple actions to update a form
    /// </summary>
    public class FormUpdater : GeneratorBase
    {
        /// <summary>
        /// The form is changed in place; it may be null, in which case Update does nothing.
        /// </summary>
        private readonly SourceCode.Forms.Authoring.Form _form;

        /// <summary>
        /// Initializes a new instance of the <see cref="FormUpdater"/> class.
        /// </summary>
        /// <param name="form">The form you would like to update.</param>
        public FormUpdater(SourceCode.Forms.Authoring.Form form)
        {
            this._form = form;
        }

        /// <summary>
        /// Gets the control container for the updater instance.
        /// </summary>
        protected override SourceCode.Forms.Authoring.IControlContainer ControlContainer
        {
            get { return this._form; }
        }

        /// <summary>
        /// Updates the form.
        /// </summary>
        /// <param name="views">The views included with the form.</param>
        internal void Update(List<SourceCode.Forms.Authoring.View> views)
        {
            // A null form, a null list or an empty list leaves the form untouched.
            if (this._form != null && views != null && views.Count > 0)
            {
                IDictionary<Guid, SourceCode.Forms.Authoring.View> viewInstances = this.GetViewInstances(views);

                foreach (KeyValuePair<Guid, SourceCode.Forms.Authoring.View> instance in viewInstances)
                {
                    Guid instanceGuid = instance.Key;
                    SourceCode.Forms.Authoring.View view = instance.Value;

                    //Merge events from the view
                    this.MergeEvents(instanceGuid, view);

                    //Update event action mappings
                    this.UpdateEvents(instanceGuid, view);
                }
            }
        }

        /// <summary>
        /// A view placed in several area items yields one entry per area item, and views not on the
        /// form yield none; listing the same view twice in views makes Dictionary.Add throw on the
        /// repeated area item Guid.
        /// </summary>
        private IDictionary<Guid, SourceCode.Forms.Authoring.View> GetViewInstances(List<SourceCode.Forms.Authoring.View> views)
        {
            IDictionary<Guid, SourceCode.Forms.Authoring.View> viewInstances = new Dictionary<Guid, SourceCode.Forms.Authoring.View>();
            foreach (SourceCode.Forms.Authoring.View view in views)
            {
                foreach (SourceCode.Forms.Authoring.Panel panel in this._form.Panels)
                {
                    foreach (SourceCode.Forms.Authoring.Area area in panel.Areas)
                    {
                        foreach (SourceCode.Forms.Authoring.AreaItem areaItem in area.Items)
                        {
                            if (areaItem.ViewGuid == view.Guid)
                            {
                                // Refreshes the names cached on the area item so they match the
                                // current view.
                                areaItem.ViewName = view.Name;
                                areaItem.ViewDisplayName = view.DisplayName;
                                viewInstances.Add(areaItem.Guid, view);
                            }
                        }
                    }
                }
            }

            return viewInstances;
        }

        /// <summary>
        /// Returns the first state marked IsBase, or null when the container has none.
        /// </summary>
        private State GetBaseState(IStateContainer stateContainer)
        {
            State baseState = null;
            foreach (State state in stateContainer.States)
            {
                if (state.IsBase)
                {
                    baseState = state;
                    break;
                }
            }

            return baseState;
        }

        private void MergeEvents(Guid instanceGuid, SourceCode.Forms.Authoring.View view)
        {
            //Get the base form state.
            State formBaseState = this.GetBaseState(this._form);
            // The area item Guid is passed as the instance, in the same argument position
            // FormGenerator uses when it places a view.
            Helper.Merge(this.GetBaseState(view), formBaseState, instanceGuid, Guid.Empty, true, false);
        }

        private void UpdateEvents(Guid instanceGuid, SourceCode.Forms.Authoring.View view)
        {
            foreach (SourceCode.Forms.Authoring.Eventing.Event evnt in this._form.Events)
            {
                // Only form-level events, those with an empty InstanceGuid, are checked, and only
                // their actions that target this view instance are pruned.
                if (evnt.InstanceGuid == Guid.Empty)
                {
                    foreach (SourceCode.Forms.Authoring.Eventing.Handler handler in evnt.Handlers)
                    {
                        foreach (SourceCode.Forms.Authoring.Eventing.Action action in handler.Actions)
                        {
                            if (action.InstanceGuid == instanceGuid)
                            {
                                // Mappings are copied into a list first, tagged 0 for inputs and 1
                                // for results, so removal happens outside the enumeration of the
                                // action's own collections and goes back to the matching
                                // collection.
                                List<KeyValuePair<Int32, SourceCode.Forms.Authoring.Eventing.Mapping>> mappings = new List<KeyValuePair<Int32, Mapping>>();
                                foreach (SourceCode.Forms.Authoring.Eventing.Mapping inputMap in action.Parameters)
                                {
                                    mappings.Add(new KeyValuePair<Int32, Mapping>(0, inputMap));
                                }
                                foreach (SourceCode.Forms.Authoring.Eventing.Mapping outputMap in action.Results)
                                {
                                    mappings.Add(new KeyValuePair<Int32, Mapping>(1, outputMap));
                                }
                                foreach (KeyValuePair<Int32, SourceCode.Forms.Authoring.Eventing.Mapping> kvp in mappings)
                                {
                                    SourceCode.Forms.Authoring.Eventing.Mapping mapping = kvp.Value;

                                    if (!this.IsMappingValid(view, mapping))
                                    {
                                        switch (kvp.Key)
                                        {
                                            case 0: //Input
                                                action.Parameters.Remove(mapping.Guid);
                                                break;
                                            case 1: //Output
                                                action.Results.Remove(mapping.Guid);
                                                break;
                                            default:
                                                break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private bool IsMappingValid(SourceCode.Forms.Authoring.View view, SourceCode.Forms.Authoring.Eventing.Mapping mapping)
        {
            return ViewUpdater.IsMappingValid(this.Autogenerator, view, mapping);
        }
    }
}
