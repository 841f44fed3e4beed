/*
 * Converts process lines between the designer model and the server authoring model. Deploy builds
 * a DefaultLine whose title and name come from the model line. Its end activities are found by
 * model internal id in a controller session dictionary. Deploy then attaches a conditional outcome
 * rule and, where one matches, the start activity's outcome. Load rebuilds a model line from a
 * DefaultLine only when a view item is mapped to it, taking its endpoints from a session
 * dictionary keyed by activity Guid and its UI and outcome reference from the shape view item.
 */
using System;
using System.Collections.Generic;

using SourceCode.WebDesigner.Deployment.K2Process.Activities.Outcomes;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;

namespace SourceCode.WebDesigner.Deployment.K2Process.Lines.Default
{
    /// <summary>
    /// Handles the logic for converting model line objects to and from server line objects.
    /// </summary>
    public class LineHandler : HandlerBase
    {
        /// <summary>
        /// The <see cref="ComponentController"/>
        /// </summary>
        private ComponentController _controller;

        /// <remarks>
        /// There <b>must</b> be a parameterless constructor for late binding.
        /// </remarks>
        public LineHandler()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LineHandler"/> class.
        /// </summary>
        /// <param name="controller">A <see cref="ComponentController" /> instance.</param>
        public LineHandler(ComponentController controller)
            : base(controller)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LineHandler"/> class.
        /// </summary>
        /// <param name="controller">A <see cref="ComponentController"/> instance.</param>
        /// <param name="view">A <see cref="ShapesView"/> instance.</param>
        /// <param name="processView">A <see cref="ProcessView"/> instance.</param>
        public LineHandler(ComponentController controller, ShapesView view, ProcessView processView) : base(controller, view, processView)
        {
        }

        /// <summary>
        /// Deploys the specified model process as a server line object.
        /// </summary>
        /// <typeparam name="T">The server type.</typeparam>
        /// <param name="modelObject">The model process.</param>
        /// <returns>An instance of the specified type.</returns>
        public override T Deploy<T>(object modelObject)
        {
            if (modelObject == null)
            {
                throw new ArgumentNullException(nameof(modelObject));
            }

            return (T)this.Deploy(this.Controller, modelObject as Framework.ObjectModel.Workflow.Process.K2Process.Line);
        }

        /// <summary>
        /// Deploys the specified model process as a server line object.
        /// </summary>
        /// <param name="controller">The controller.</param>
        /// <param name="modelLine">The modelLine.</param>
        /// <returns>The server line object.</returns>
        public object Deploy(ComponentController controller, Framework.ObjectModel.Workflow.Process.K2Process.Line modelLine)
        {
            // Stored so that SetLineRules resolves the outcome reference through the controller of
            // this call; SetLineRules must therefore run after this assignment.
            _controller = controller;
            var line = new DefaultLine();

            // Empty or whitespace-only titles are stored as null rather than as blank text; for
            // example, a title of "  " gives a line with no display name.
            line.DisplayName = string.IsNullOrWhiteSpace(modelLine.title) ? null : modelLine.title;
            line.Name = modelLine.systemName;

            Activity activity;
            // The session dictionary maps model internal ids to server activities; if an id is
            // absent the line's start is left unset, so activities must be in this lookup before
            // lines are deployed.
            if (controller.SessionVariable<Dictionary<int, Activity>>(Processes.DefaultProcessHandler.ActivityIdLookupSessionVarName)
                .TryGetValue(modelLine.fromInternalId, out activity))
            {
                line.StartActivity = activity;
            }

            Activity activity2;
            // Same lookup for the finishing end; a missing id leaves FinishActivity unset without
            // raising an error.
            if (controller.SessionVariable<Dictionary<int, Activity>>(Processes.DefaultProcessHandler.ActivityIdLookupSessionVarName)
                .TryGetValue(modelLine.toInternalId, out activity2))
            {
                line.FinishActivity = activity2;
            }

            this.SetLineRules(controller, line, modelLine.configuration.associatedOutcomeReference);

            return line;
        }

        private void SetLineRules(ComponentController controller, Line line, string associatedOutcomeReference)
        {
            // The rule is attached before the early return, so every deployed line carries a
            // ConditionalOutcomeLineRule whether or not it references an outcome.
            var conditionalOutcomeLineRule = new ConditionalOutcomeLineRule();
            line.LineRule = conditionalOutcomeLineRule;

            if (string.IsNullOrWhiteSpace(associatedOutcomeReference))
            {
                return;
            }

            // The reference is resolved through the controller stored by Deploy, while the title
            // lookup below uses the controller argument.
            var outcomeModel = Helper.ResolveReference<Framework.ObjectModel.Workflow.Process.K2Process.Outcome>(this._controller, associatedOutcomeReference);
            if (outcomeModel != null && line.StartActivity != null)
            {
                var outcomeTitle = OutcomeHandler.GetOutcomeTitle(controller, outcomeModel);

                // Outcomes are matched by title. For example, if the referenced outcome's title
                // resolves to "Approve" and the start activity has an outcome named "Approve",
                // that outcome is bound. If the reference does not resolve, the line has no start
                // activity, or no title matches, Line.Outcome is left untouched.
                if (line.StartActivity.Outcomes.Contains(outcomeTitle))
                {
                    line.Outcome = line.StartActivity.Outcomes[outcomeTitle];
                }
            }
        }

        /// <summary>
        /// Imports the specified handler.
        /// </summary>
        /// <param name="persistableObject">The persistable object.</param>
        /// <returns>The model line, or null.</returns>
        /// <exception cref="System.ArgumentNullException">persistableObject</exception>
        protected override object Load(SourceCode.Framework.PersistableObject persistableObject)
        {
            if (persistableObject == null)
            {
                throw new ArgumentNullException(nameof(persistableObject));
            }

            var defaultProcess = persistableObject as DefaultLine;
            // Only a DefaultLine with a mapped view item produces a model line; any other object,
            // or a line without a view item, yields null.
            if (defaultProcess != null && this.MappedViewItem != null)
            {
                var modelLine = new Framework.ObjectModel.Workflow.Process.K2Process.Line
                {
                    title =  defaultProcess.DisplayName
                };
                // The view item's TitleIsEmpty flag overrides the server display name and clears
                // the model title.
                if (this.MappedViewItem.TitleIsEmpty)
                {
                    modelLine.title = null;
                }
                modelLine.systemName = defaultProcess.Name;
                modelLine.internalId = this.MappedViewItem.InternalId;

                this.LoadLocation(modelLine, defaultProcess);
                this.LoadUI(modelLine, defaultProcess);
                this.LoadConfiguration(modelLine, defaultProcess);

                return modelLine;
            }

            return null;
        }

        internal void LoadLocation(Framework.ObjectModel.Workflow.Process.K2Process.Line modelLine, Line line)
        {
            if (modelLine == null)
            {
                throw new ArgumentNullException(nameof(modelLine));
            }

            if (line == null)
            {
                throw new ArgumentNullException("defaultLine");
            }

            if (line.StartActivity != null)
            {
                // On load, the session value under the same name is read as a Guid-keyed
                // dictionary of model activities. The Dictionary indexer throws
                // KeyNotFoundException if the start activity's Guid has no entry, so activities
                // must be loaded into it first.
                var activityModel = this.Controller.SessionVariable<Dictionary<Guid, Framework.ObjectModel.Workflow.Process.K2Process.Activity>>(Processes.DefaultProcessHandler.ActivityIdLookupSessionVarName)[line.StartActivity.Guid];
                modelLine.fromInternalId = activityModel.internalId;
            }

            // The finishing end follows the same rule; a line with no start or finish activity
            // keeps the model's existing internal id for that end.
            if (line.FinishActivity != null)
            {
                var activityModel = this.Controller.SessionVariable<Dictionary<Guid, Framework.ObjectModel.Workflow.Process.K2Process.Activity>>(Processes.DefaultProcessHandler.ActivityIdLookupSessionVarName)[line.FinishActivity.Guid];
                modelLine.toInternalId = activityModel.internalId;
            }
        }

        internal void LoadConfiguration(Framework.ObjectModel.Workflow.Process.K2Process.Line modelLine, Line line)
        {
            // The outcome reference is read from the shape view item's quick references under the
            // key "associatedOutcomeReference", which is the value Deploy later passes to
            // SetLineRules. Without such data or key, the configuration's reference is left as it
            // was.
            if (this.MappedViewItem != null && this.MappedViewItem is ShapeViewItem shapeViewItem && shapeViewItem.ShapeOutcomeReferenceData != null)
            {
                ShapeItemString associatedOutcomeReference;
                if (shapeViewItem.ShapeOutcomeReferenceData.QuickReferenceCollection.TryGetValue("associatedOutcomeReference", out associatedOutcomeReference))
                {
                    modelLine.configuration.associatedOutcomeReference = associatedOutcomeReference.Value;
                }
            }
        }

        internal void LoadUI(Framework.ObjectModel.Workflow.Process.K2Process.Line modelLine, Line line)
        {
            if (modelLine == null)
            {
                throw new ArgumentNullException(nameof(modelLine));
            }

            if (line == null)
            {
                throw new ArgumentNullException("defaultLine");
            }

            // Only a ShapeViewItem carries the artifact UI data; for any other view item, or none,
            // the model line's ui is left unchanged.
            if (this.MappedViewItem != null && this.MappedViewItem is ShapeViewItem shapeViewItem)
            {
                modelLine.ui.componentId = shapeViewItem.ShapeArtifactUIData.ComponentId;
                modelLine.ui.color = shapeViewItem.ShapeArtifactUIData.Color;
                modelLine.ui.labelX = shapeViewItem.ShapeArtifactUIData.LabelLocation.X;
                modelLine.ui.labelY = shapeViewItem.ShapeArtifactUIData.LabelLocation.Y;
                modelLine.ui.template = shapeViewItem.ShapeArtifactUIData.Template;

                modelLine.ui.showLabel = shapeViewItem.ShapeArtifactUIData.ShowLabel;
                modelLine.ui.fromPortId = shapeViewItem.ShapeArtifactUIData.FromPortId;
                modelLine.ui.toPortId = shapeViewItem.ShapeArtifactUIData.ToPortId;
                modelLine.ui.path = shapeViewItem.ShapeArtifactUIData.Path;
                modelLine.ui.customPath = shapeViewItem.ShapeArtifactUIData.CustomPath;
                modelLine.ui.labelOffsetX = shapeViewItem.ShapeArtifactUIData.LabelOffset.X;
                modelLine.ui.labelOffsetY = shapeViewItem.ShapeArtifactUIData.LabelOffset.Y;
                modelLine.ui.customLabelOffset = shapeViewItem.ShapeArtifactUIData.CustomLabelOffset;
            }
        }
    }
}
