/*
 * Converts an authoring-side workflow Activity into the web designer's model Activity as part of
 * loading. Load lets the base handler create the model object, copies the names and an exception
 * logging flag, and then runs helpers in a fixed sequence: outcomes, UI layout and ports, deadline
 * configuration, child events, and finally reminder deadlines attached to the client event that
 * LoadEvents added. The mapped shape view item from GetMappedViewItem supplies layout, ports, the
 * internal id and placeholder title state. When no item is mapped, the activity is treated as a
 * new step and gets default placement. Escalations feed both the activity deadline and the client
 * event's reminder deadlines.
 */
using System;
using System.Drawing;

using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Escalations.Action;
using SourceCode.Workflow.Design.Exceptions;
using SourceCode.Workflow.Design.Shapes;
using SourceCode.Workflow.Design.Shapes.Rules;
using static SourceCode.WebDesigner.Deployment.K2Process.Extensions;

using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using Activity = SourceCode.Workflow.Authoring.Activity;
using Event = SourceCode.Workflow.Authoring.Event;
using Outcome = SourceCode.Workflow.Authoring.Outcome;
using Escalation = SourceCode.Workflow.Authoring.Escalation;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process;

namespace SourceCode.WebDesigner.Deployment.K2Process
{
    /// <summary>
    /// Abstract base for handlers whose persistable object is an authoring Activity. Derived
    /// handlers inherit Load and the helper steps that fill the model Activity.
    /// </summary>
    public abstract class ActivityHandlerBase : HandlerBase
    {
        #region Constructors

        public ActivityHandlerBase(ComponentController controller)
            : base(controller)
        {
        }

        /// <summary>
        /// Both views go to the base. The helpers later read them back as ShapesView and
        /// ProcessView when they create child outcome, event and deadline model objects.
        /// </summary>
        public ActivityHandlerBase(ComponentController controller, ShapesView shapesView, ProcessView processView)
            : base(controller, shapesView, processView)
        {
        }

        protected ActivityHandlerBase()
        {
        }
        #endregion

        #region IOpenHandler Members
        /// <summary>
        /// Returns default(T) when the base load yields null. Otherwise it returns that same
        /// object, filled in only when the input is an authoring Activity and the result is a model
        /// Activity; any other pairing is returned exactly as the base produced it.
        /// </summary>
        public override T Load<T>(PersistableObject persistableObject)
        {
            T obj = base.Load<T>(persistableObject);
            if (obj != null)
            {
                Activity authoringViewActivity = persistableObject as Activity;

                if (authoringViewActivity != null)
                {
                    // The model type has the same simple name as the aliased authoring Activity,
                    // so it is written out in full here and in every helper.
                    WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activity modelActivity = obj as WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activity;
                    if (modelActivity != null)
                    {
                        // The title is taken from DisplayName at this point, but a placeholder
                        // shape with an empty title clears it again further down, so this value is
                        // not final.
                        modelActivity.title = authoringViewActivity.DisplayName;
                        modelActivity.systemName = authoringViewActivity.Name;
                        modelActivity.description = authoringViewActivity.Description;

                        // flag is true only when the exception rule, of either handled type, has
                        // both error logging and server logging on. Any other rule type, a null
                        // Exception, or only one of the two logs enabled leaves it false.
                        bool flag = false;
                        if (authoringViewActivity.Exception is ExceptionDefault)
                        {
                            ExceptionDefault exceptionDefault = authoringViewActivity.Exception as ExceptionDefault;

                            if (exceptionDefault != null && exceptionDefault.IsErrorLog && exceptionDefault.IsServerLog)
                            {
                                flag = true;
                            }
                        }
                        else if (authoringViewActivity.Exception is BasicExceptionRule)
                        {
                            BasicExceptionRule exceptionRule = authoringViewActivity.Exception as BasicExceptionRule;
                            if (exceptionRule != null && exceptionRule.IsErrorLog && exceptionRule.IsServerLog)
                            {
                                flag = true;
                            }
                        }

                        modelActivity.configuration.exceptionSettings.logException = flag;

                        // The helpers run in order on the same modelActivity. The last one
                        // searches modelActivity.children for a client event, and LoadEvents is
                        // the step here that adds events to children, so it has to run after
                        // LoadEvents.
                        this.LoadOutcomes(authoringViewActivity, modelActivity);

                        this.LoadUI(authoringViewActivity, modelActivity);
                        this.LoadConfiguration(authoringViewActivity, modelActivity);
                        this.LoadEvents(authoringViewActivity, modelActivity);
                        this.LoadActivityEscalationToClientEvent(authoringViewActivity, modelActivity);
                    }

                    // The mapped view item is read even when obj is not a model Activity; in that
                    // case modelActivity is null and this block is skipped.
                    ShapeViewItem shapeViewItem = this.GetMappedViewItem<ShapeViewItem>();
                    if (shapeViewItem != null && modelActivity != null)
                    {
                        // The internal id comes from the shape, not from the authoring activity,
                        // so an activity without a mapped ShapeViewItem keeps whatever internalId
                        // the model object already had.
                        modelActivity.internalId = shapeViewItem.InternalId;

                        if (shapeViewItem.ShapeActivityItem is ShapePlaceholderActivityItem)
                        {
                            ShapePlaceholderActivityItem shapePlaceholderActivityItem = shapeViewItem.ShapeActivityItem as ShapePlaceholderActivityItem;
                            // On a placeholder shape, an empty title sets customTitle to false and
                            // blanks the title copied from DisplayName above. A non-empty title
                            // sets customTitle to true and keeps DisplayName.
                            modelActivity.customTitle = !shapePlaceholderActivityItem.HasEmptyTitle;
                            if (shapePlaceholderActivityItem.HasEmptyTitle)
                            {
                                modelActivity.title = string.Empty;
                            }
                        }
                    }
                }

                return obj;
            }

            return default(T);
        }
        #endregion
        /// <summary>
        /// Adds a reminder deadline to a client event for every escalation whose action is a
        /// redirect or an email action, each checked in both namespaces where the type exists. Only
        /// the first child whose configuration is a ClientEventConfiguration receives them. With no
        /// such child, nothing is added and escalations are ignored here. Expire actions are not
        /// matched here; LoadDeadLine handles those.
        /// </summary>
        internal void LoadActivityEscalationToClientEvent(Activity activity, WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activity modelActivity)
        {
            WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Client.ClientEventConfiguration clientEventConfiguration = null;
            for (int i = 0; i < modelActivity.children.Count; i++)
            {
                if (modelActivity.children[i].configuration is WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Client.ClientEventConfiguration)
                {
                    clientEventConfiguration = modelActivity.children[i].configuration as WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Client.ClientEventConfiguration;
                    break;
                }
            }

            if (clientEventConfiguration != null)
            {
                foreach (Escalation authoringEscalation in activity.Escalations)
                {
                    if (authoringEscalation.Action is SourceCode.Workflow.Design.Escalations.Action.RedirectEscalationAction
                                 || authoringEscalation.Action is SourceCode.Workflow.Design.Shapes.RedirectEscalationAction
                                 || authoringEscalation.Action is SourceCode.Workflow.Design.Shapes.EmailEscalationAction
                                 || authoringEscalation.Action is SourceCode.Workflow.Design.Escalations.Action.EmailEscalationAction)
                    {
                        // Deadlines are appended, not replaced, so an activity with two email
                        // escalations and one redirect escalation adds three reminder deadlines.
                        // No process view is passed for these.
                        clientEventConfiguration.reminder.deadlines.Add(
                            this.CreateModelObject<Deadline>(authoringEscalation, this.ShapesView, null));
                    }
                }
            }
        }
        /// <summary>
        /// Fills the model UI block from the mapped shape. Without a mapped ShapeViewItem it
        /// applies new-step defaults instead. Both arguments must be non-null.
        /// </summary>
        internal void LoadUI(Activity activity, WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activity modelActivity)
        {
            if (activity == null)
            {
                throw new ArgumentNullException("activity");
            }
            if (modelActivity == null)
            {
                throw new ArgumentNullException("modelActivity");
            }

            // isNewStep stays true only when no ShapeViewItem is mapped, so the two branches below
            // never both run.
            bool isNewStep = true;
            ShapeViewItem mappedViewItem = this.GetMappedViewItem<ShapeViewItem>();
            if (mappedViewItem != null)
            {
                isNewStep = false;

                modelActivity.ui.componentId = mappedViewItem.ShapeArtifactUIData.ComponentId;
                modelActivity.ui.color = mappedViewItem.ShapeArtifactUIData.Color;
                modelActivity.ui.icon = mappedViewItem.ShapeArtifactUIData.Icon;
                // Label position and shape position are stored as separate x/y pairs taken from
                // the two Point-like values on the shape UI data.
                modelActivity.ui.labelX = mappedViewItem.ShapeArtifactUIData.LabelLocation.X;
                modelActivity.ui.labelY = mappedViewItem.ShapeArtifactUIData.LabelLocation.Y;
                modelActivity.ui.template = mappedViewItem.ShapeArtifactUIData.Template;
                modelActivity.ui.showLabel = mappedViewItem.ShapeArtifactUIData.ShowLabel;
                modelActivity.ui.x = mappedViewItem.ShapeArtifactUIData.Location.X;
                modelActivity.ui.y = mappedViewItem.ShapeArtifactUIData.Location.Y;

                // Ports for all four sides are appended to the model's existing port lists rather
                // than replacing them, in the shape's order.
                this.LoadUIPortsData(mappedViewItem.ShapeArtifactUIData.TopPortsData, modelActivity.ui.topPorts);
                this.LoadUIPortsData(mappedViewItem.ShapeArtifactUIData.BottomPortsData, modelActivity.ui.bottomPorts);
                this.LoadUIPortsData(mappedViewItem.ShapeArtifactUIData.LeftPortsData, modelActivity.ui.leftPorts);
                this.LoadUIPortsData(mappedViewItem.ShapeArtifactUIData.RightPortsData, modelActivity.ui.rightPorts);
            }

            if (isNewStep)
            {
                // A new step gets the fixed component id 40009. A start activity is pinned to the
                // StartStep template at (38, 38), while any other activity is positioned by
                // SetLocation from the authoring activity. Colour, icon, label and ports are left
                // untouched on this path.
                modelActivity.ui.componentId = 40009;

                if (modelActivity.isStartActivity)
                {
                    modelActivity.ui.template = "StartStep";
                    modelActivity.ui.x = 38;
                    modelActivity.ui.y = 38;
                }
                else
                {
                    this.SetLocation(modelActivity.ui, activity);
                }
            }
        }
        /// <summary>
        /// Builds a model Outcome for each authoring outcome through CreateModelObject and appends
        /// it to configuration.outcomes in source order. A null result is skipped, so the model
        /// list can be shorter than activity.Outcomes.
        /// </summary>
        internal void LoadOutcomes(Activity activity, WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activity modelActivity)
        {
            foreach (Outcome designOutcome in activity.Outcomes)
            {
                WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Outcome modelOutcome =
                this.CreateModelObject<WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Outcome>(designOutcome, this.ShapesView, this.ProcessView);

                if (modelOutcome != null)
                {
                    modelActivity.configuration.outcomes.Add(modelOutcome);
                }
            }
        }

        /// <summary>
        /// Creates a fresh ArtefactNodePort for each authoring port, fills it through
        /// LoadUIPortData and appends it. An empty source collection adds nothing.
        /// </summary>
        internal void LoadUIPortsData(ShapePortDataCollection authoringViewPortsCollection, VariantListCollection<ArtefactNodePort> modelPortCollection)
        {
            foreach (ShapePort authoringViewPortData in authoringViewPortsCollection)
            {
                ArtefactNodePort modelArtefactNodePort = new ArtefactNodePort();
                this.LoadUIPortData(authoringViewPortData, modelArtefactNodePort);
                modelPortCollection.Add(modelArtefactNodePort);
            }
        }

        /// <summary>
        /// Copies id, label, label placement and alignment flags, then the optional outcome
        /// reference and both link reference lists as plain string values.
        /// </summary>
        internal void LoadUIPortData(ShapePort portData, ArtefactNodePort modelArtefactNodePort)
        {
            modelArtefactNodePort.portId = portData.PortId;

            modelArtefactNodePort.label = portData.Label;
            modelArtefactNodePort.showLabel = portData.ShowLabel;

            ShapeItemString outcomeRefence;
            // The outcome reference is optional. If the quick reference collection has no
            // "outcomeReference" key, the port keeps the outcomeReference it was constructed with.
            if (portData.QuickReferenceCollection.TryGetValue("outcomeReference", out outcomeRefence))
            {
                modelArtefactNodePort.outcomeReference = outcomeRefence.Value;
            }

            modelArtefactNodePort.labelX = portData.LabelLocation.X;
            modelArtefactNodePort.labelY = portData.LabelLocation.Y;
            modelArtefactNodePort.hideLabel = portData.HideLabel;
            modelArtefactNodePort.labelRightAligned = portData.LabelRightAligned;

            // Incoming and outgoing link references are appended in order, keeping only each
            // item's Value.
            foreach (ShapeItemString incomingLinkReference in portData.IncomingLinkReferences)
            {
                modelArtefactNodePort.incomingLinkReferences.Add(incomingLinkReference.Value);
            }

            foreach (ShapeItemString outgoingLinkReference in portData.OutgoingLinkReferences)
            {
                modelArtefactNodePort.outgoingLinkReferences.Add(outgoingLinkReference.Value);
            }
        }

        /// <summary>
        /// Configuration loading consists of the deadline step alone; outcomes are loaded
        /// separately by LoadOutcomes.
        /// </summary>
        internal void LoadConfiguration(Activity activity, WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activity modelActivity)
        {
            this.LoadDeadLine(activity, modelActivity);
        }

        /// <summary>
        /// Turns each authoring event into a model event and adds it to the activity's children in
        /// source order. It skips events whose creation returns null and events whose authoring
        /// wizard is a DefaultServerWizardDefinition. Both arguments must be non-null.
        /// </summary>
        internal void LoadEvents(Activity activity, WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activity modelActivity)
        {
            if (activity == null)
            {
                throw new ArgumentNullException("activity");
            }

            if (modelActivity == null)
            {
                throw new ArgumentNullException("modelActivity");
            }

            foreach (Event designEvent in activity.Events)
            {
                WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Event modelEvent = CreateModelObject<WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Event>(designEvent, this.ShapesView, this.ProcessView);

                if (modelEvent != null)
                {
                    // This check looks at the authoring event, and it runs after CreateModelObject
                    // has already built the model event, which is then simply not added.
                    if (designEvent.WizardDefinition is DefaultServerWizardDefinition)
                    {
                        //we really dont want to worry about these.
                        continue;
                    }
                    else
                    {
                        // Reads modelEvent.wizardDefinition.componentId, so any model event
                        // reaching this point is expected to carry a wizard definition. Events
                        // with component id 50005 are still added to children.
                        if (modelEvent.wizardDefinition.componentId == 50005)
                        {
                            //set wizard definition to null instead of this crazy everything empty object.
                            modelEvent.wizardDefinition = null;
                        }
                    }
                    modelActivity.children.Add(modelEvent);
                }
            }
        }

        /// <summary>
        /// Marks the existing deadline with noDeadline = true, then replaces the whole deadline
        /// object for each expire-activity escalation, checked in both namespaces. With several
        /// such escalations the last one in the collection wins. With none, the marked existing
        /// deadline stays.
        /// </summary>
        internal void LoadDeadLine(Activity activity, WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activity modelActivity)
        {
            if (activity == null)
            {
                throw new ArgumentNullException("activity");
            }

            if (modelActivity == null)
            {
                throw new ArgumentNullException("activity");
            }

            modelActivity.configuration.deadline.noDeadline = true;
            foreach (Escalation escalation in activity.Escalations)
            {
                if (escalation.Action is SourceCode.Workflow.Design.Escalations.Action.ExpireActivityEscalationAction)
                {
                    modelActivity.configuration.deadline = this.CreateModelObject<Deadline>(
                        escalation, this.ShapesView, null);
                }
                else if (escalation.Action is SourceCode.Workflow.Design.Shapes.ExpireActivityEscalationAction)
                {
                    modelActivity.configuration.deadline = this.CreateModelObject<Deadline>(
                        escalation, this.ShapesView, null);
                }
            }
        }
    }
}
