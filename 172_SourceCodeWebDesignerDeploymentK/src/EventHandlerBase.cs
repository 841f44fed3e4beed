/*
 * Converts an authoring workflow Event into the web designer's model Event during load. Load
 * relies on the base handler to create the model object and copies the display name, name and
 * description. It then lets LoadEventUI copy the component id, icon and template from the mapped
 * ShapeViewItem, and takes the internal id from MappedViewItem. SetActivityEventDescription works
 * in the opposite direction, writing a description back onto the authoring event from the model
 * event or its parent activity.
 */
using System;

using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;

using static SourceCode.WebDesigner.Deployment.K2Process.Extensions;

using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using Event = SourceCode.Workflow.Authoring.Event;

namespace SourceCode.WebDesigner.Deployment.K2Process
{
    public abstract class EventHandlerBase : HandlerBase
    {
        #region Constructors

        public EventHandlerBase(ComponentController controller)
            : base(controller)
        {
        }

        public EventHandlerBase(ComponentController controller, ShapesView shapesView, ProcessView processView)
            : base(controller, shapesView, processView)
        {
        }

        protected EventHandlerBase()
        {
        }
        #endregion

        #region IOpenHandler Members
        /// <summary>
        /// Returns default(T) when the base load gives null. Otherwise it returns that object,
        /// filled in only when the input is an authoring Event and the result is a model Event.
        /// </summary>
        public override T Load<T>(PersistableObject persistableObject)
        {
            T obj = base.Load<T>(persistableObject);
            if (obj != null)
            {
                Event authoringViewEvent = persistableObject as Event;

                if (authoringViewEvent != null)
                {
                    WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Event modelEvent = obj as WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Event;
                    if (modelEvent != null)
                    {
                        modelEvent.title = authoringViewEvent.DisplayName;
                        modelEvent.systemName = authoringViewEvent.Name;
                        modelEvent.description = authoringViewEvent.Description;

                        this.LoadEventUI(authoringViewEvent, modelEvent);

                        // The internal id is set only when a view item is mapped; otherwise the
                        // model event keeps its existing internalId.
                        if (this.MappedViewItem != null)
                        {
                            modelEvent.internalId = this.MappedViewItem.InternalId;
                        }
                    }
                }

                return obj;
            }

            return default(T);
        }
        #endregion

        /// <summary>
        /// When the model event's parent is a model Activity with exactly one child and the event
        /// has no description, the activity's description is written to the authoring event. With
        /// one child and a non-empty event description, nothing changes. With more children, the
        /// event's own description is copied, even an empty one. A parent that is not a model
        /// Activity leaves the authoring event untouched.
        /// </summary>
        internal void SetActivityEventDescription(Event authEvent, WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Event modelEventObj)
        {
            if (authEvent == null)
            {
                throw new ArgumentNullException("authEvent");
            }
            if (modelEventObj == null)
            {
                throw new ArgumentNullException("modelEventObj");
            }

            WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activity modelActivity = modelEventObj.parent as WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activity;

            if (modelActivity != null)
            {
                if (modelActivity.children.Count == 1)
                {
                    //if there is only one event for this activity
                    if (string.IsNullOrEmpty(modelEventObj.description))
                    {
                        authEvent.Description = modelActivity.description;
                    }
                }
                else
                {
                    authEvent.Description = modelEventObj.description;
                }
            }
        }

        /// <summary>
        /// Derived handlers may override this. The base copies only component id, icon and
        /// template, and does nothing when no ShapeViewItem is mapped; both arguments must be
        /// non-null.
        /// </summary>
        internal virtual void LoadEventUI(Event eventObj, WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Event modelEvent)
        {
            if (eventObj == null)
            {
                throw new ArgumentNullException("eventObj");
            }
            if (modelEvent == null)
            {
                throw new ArgumentNullException("modelEvent");
            }

            ShapeViewItem mappedViewItem = this.GetMappedViewItem<ShapeViewItem>();
            if (mappedViewItem != null)
            {
                modelEvent.ui.componentId = mappedViewItem.ShapeArtifactUIData.ComponentId;
                modelEvent.ui.icon = mappedViewItem.ShapeArtifactUIData.Icon;
                modelEvent.ui.template = mappedViewItem.ShapeArtifactUIData.Template;
            }
        }
    }
}
