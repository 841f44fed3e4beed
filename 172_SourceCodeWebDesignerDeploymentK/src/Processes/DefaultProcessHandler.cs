/*
 * Converts a process between the designer's model object (K2Process) and the authoring
 * DefaultProcess, in both directions. Deploy builds a DefaultProcess from the model, and Load and
 * its Load* helpers rebuild the model from a DefaultProcess. Both directions share the ShapesView
 * property, controller session variables named by ViewsCollection and
 * ActivityIdLookupSessionVarName, and the static ExternalReferenceDefinitions list. During Deploy,
 * merge activities are built only after every other node has been registered, because their
 * construction is deferred to the session EventManager's Completed event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.EventPlatform;
using SourceCode.Workflow.Design.Shapes.Rules;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredRules;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activities.MergeActivity;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.EventPlatform;

namespace SourceCode.WebDesigner.Deployment.K2Process.Processes
{
	using K2Process = SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.K2Process;

	public class DefaultProcessHandler : HandlerBase
	{
		#region Variables

		/// <summary>
		/// Static, so it is shared by every handler, and every constructor replaces it with an
		/// empty list through Initialize. LoadExternalReferenceDefinitions copies whatever this
		/// list holds into the model.
		/// </summary>
		public static List<ExternalReferenceDefinition> ExternalReferenceDefinitions = null;
		public static string ViewsCollection = "ViewsCollection";
		/// <summary>
		/// Deploy uses this session variable as a Dictionary&lt;int, authoring Activity&gt; keyed
		/// by the model node's internalId. LoadActivities uses it as a Dictionary&lt;Guid, model
		/// Activity&gt; keyed by the authoring activity's Guid.
		/// </summary>
		public static string ActivityIdLookupSessionVarName = "ActivityIdLookups";

		#endregion

		#region Constructors

		/// <summary>
		/// Each constructor resets the shared ExternalReferenceDefinitions list, so creating any
		/// handler discards definitions gathered by another one.
		/// </summary>
		public DefaultProcessHandler()
		{
			Initialize();
		}

		public DefaultProcessHandler(ComponentController controller)
			: base(controller)
		{
			Initialize();
		}

		public DefaultProcessHandler(ComponentController controller, ShapesView view, ProcessView processView)
			: base(controller, view, processView)
		{
			Initialize();
		}

		#endregion

		/// <summary>
		/// T must be assignable from the DefaultProcess the private overload returns, or the cast
		/// throws InvalidCastException.
		/// </summary>
		public override T Deploy<T>(object modelObject)
		{
			return (T)Deploy(Controller, modelObject as K2Process);
		}

		private void Initialize()
		{
			ExternalReferenceDefinitions = new List<ExternalReferenceDefinition>();
		}

		/// <summary>
		/// Adds a fresh ShapesView, reads it back by ShapesView.ViewName, makes it this handler's
		/// ShapesView, and registers it in the session views dictionary. Dictionary.Add throws if a
		/// view with the same name is already registered in that session.
		/// </summary>
		private void SetHandlerWorkflowViews(DefaultProcess process)
		{
			process.Views.Add(new ShapesView());
			var view = process.Views[ShapesView.ViewName] as ShapesView;
			ShapesView = view;
			Controller.SessionVariable<Dictionary<string, WorkflowView>>(ViewsCollection).Add(view.Name, view);
		}

		private object Deploy(ComponentController controller, K2Process modelProcess)
		{
			new EventManager();
			// This is the session EventManager whose Completed event later collects the deferred
			// merge-activity builds.
			controller.SessionVariable<EventManager>("EventManager");

			// Creat Process
			DefaultProcess process = new DefaultProcess();

			// Ensure there is at least a handler ShapesView #128411
			SetHandlerWorkflowViews(process);

			// Configuration
			if (modelProcess.configuration != null)
			{
				// Priority
				process.Priority = (int)modelProcess.configuration.processPriority;

				// Decisions
				if (modelProcess.configuration.startRule != null && modelProcess.configuration.decisionOptionTypeStartRule == DecisionOptionTypeStartRule.conditionalStart)
				{
					// A conditional start rule is built only when a start rule exists and the
					// option is conditionalStart. Its condition is a K2Field holding a single
					// ConditionalFieldPart converted from the model rule.
					var startRule = new SourceCode.Workflow.Design.Shapes.Rules.ConditionalProcessStartRule();
					var conditionField = new SourceCode.Workflow.Authoring.K2Field();
					conditionField.Parts.Add(CreateAuthoringModel<ConditionalFieldPart>(modelProcess.configuration.startRule));
					startRule.Condition = conditionField;
					process.StartRule = startRule;
				}
			}

			// DataFields
			if (modelProcess.configuration.dataFields != null && modelProcess.configuration.dataFields.Count() > 0)
			{
				// Each data field is added to the process and, when a view exists, gets a
				// "DataField" view item tied to the model's internalId.
				foreach (var modelDataField in modelProcess.configuration.dataFields)
				{
					SourceCode.Workflow.Authoring.DataField authoringDataField = CreateAuthoringModel<SourceCode.Workflow.Authoring.DataField>(modelDataField);
					process.DataFields.Add(authoringDataField);

					// Add to View
					if (ShapesView != null)
						Extensions.AddShapeViewItem(ShapesView, "DataField", authoringDataField, modelDataField.internalId);
				}
			}

			// EventConfiguration
			if (modelProcess.configuration.eventPlatformConfiguration != null)
			{
				if (ShapesView != null)
				{
					// The event-platform configuration is stored on the view item of the process
					// itself, keyed by the process's internalId. It is not stored on any activity.
					var shapeViewItem = Extensions.AddShapeViewItem(ShapesView, "ShapeEventPlatformConfiguration", process, modelProcess.internalId);
					if (shapeViewItem != null)
					{
						var shapeEventPlatformConfiguration = CreateAuthoringModel<ShapeEventPlatformConfiguration>(modelProcess.configuration.eventPlatformConfiguration);
						shapeViewItem.ShapeEventPlatformConfiguration = shapeEventPlatformConfiguration;
					}
				}
			}

			// Nodes
			foreach (var modelNode in modelProcess.nodes)
			{
				// The start node is not built as a new activity. The process's existing
				// StartActivity is mapped to the node's internalId, and its view item takes the
				// node's ui. The continue statement keeps it out of BuildActivity.
				if (modelNode.isStartActivity == true)
				{
					controller.SessionVariable<Dictionary<int, SourceCode.Workflow.Authoring.Activity>>(ActivityIdLookupSessionVarName).Add(modelNode.internalId, process.StartActivity);
					if (ShapesView != null)
						Extensions.AddUpdateShapeViewItem(ShapesView, "StartActivity", process.StartActivity, modelNode.internalId, modelNode.ui);
					continue;
				}

				// Merge activities wait for RaiseOnCompleted, so every other activity is already
				// in the ActivityIdLookups dictionary when they are built. Each foreach iteration
				// has its own modelNode variable, so each handler builds its own node.
				if (modelNode is MergeActivity)
				{
					Controller.SessionVariable<EventManager>("EventManager").Completed += (e) => { BuildActivity(ref controller, ref process, modelNode); };
				}
				else
				{
					BuildActivity(ref controller, ref process, modelNode);
				}
			}

			// Raise merge rule events
			controller.SessionVariable<EventManager>("EventManager").RaiseOnCompleted();

			// Lines
			if (modelProcess.links != null && modelProcess.links.Count() > 0)
			{
				// LineComparer decides which links count as duplicates, and only the first of each
				// group becomes an authoring Line.
				foreach (var modelLine in modelProcess.links.Distinct(new LineComparer()))
				{
					var process_Line = CreateAuthoringModel<SourceCode.Workflow.Authoring.Line>(modelLine);
					process.Lines.Add(process_Line);

					Extensions.AddUpdateShapeViewItem(ShapesView, "Line", process_Line, modelLine.internalId, modelLine.ui);

					// The line's view item records the outcome reference as a quick-reference
					// string. TitleIsEmpty is set when the model title is null or whitespace.
					var shapeViewItem = ShapesView.ItemData.GetViewItem<ShapeViewItem>(process_Line);
					if (shapeViewItem != null)
					{
						shapeViewItem.ShapeOutcomeReferenceData.QuickReferenceCollection.Add(new ShapeItemString("associatedOutcomeReference", modelLine.configuration.associatedOutcomeReference));
						shapeViewItem.TitleIsEmpty = string.IsNullOrWhiteSpace(modelLine.title);
					}
				}
			}

			// ItemReferences
			if (modelProcess.configuration.itemReferences != null && modelProcess.configuration.itemReferences.Count() > 0)
			{
				// All item references are packed into one XmlField. LoadItemReferences later reads
				// it back under ItemReferenceHandler.ItemReferenceKey.
				var xmlField = new ItemReferenceHandler(Controller, ShapesView, null).Deploy<XmlField>(modelProcess.configuration.itemReferences);
				if (xmlField != null)
				{
					process.XmlFields.Add(xmlField);
				}
			}

			// ExternalLookupDefinitions
			if (modelProcess.externalReferenceDefinitions != null && modelProcess.externalReferenceDefinitions.Count > 0)
			{
				foreach (var modelExternalReferenceDefinition in modelProcess.externalReferenceDefinitions)
				{
					// One external reference definition can yield several ProcessDependency
					// entries, and all of them are added.
					foreach (var modelDependency in CreateAuthoringModel<List<ProcessDependency>>(modelExternalReferenceDefinition))
					{
						process.Dependencies.Add(modelDependency);
					}
				}
			}

			// Map properties
			process.Name = modelProcess.title;
			// Load maps Name back to both title and systemName, so a systemName that differs from
			// the title does not survive a round trip.
			process.Description = modelProcess.description;

			// Exception Rule for Server Logging on error occur
			if (modelProcess.configuration.exceptionSettings.logException)
			{
				// The rule is only created when logException is true; otherwise process.Exception
				// is left as the new DefaultProcess has it. Load reports logging as active only
				// when both IsErrorLog and IsServerLog are set.
				var exceptionRule = new BasicExceptionRule();
				exceptionRule.IsErrorLog = true;
				exceptionRule.IsServerLog = true;
				process.Exception = exceptionRule;
			}

			return process;
		}

		/// <summary>
		/// Registers the built activity under the node's internalId before adding it to the
		/// process, so a repeated internalId makes Dictionary.Add throw.
		/// </summary>
		private void BuildActivity(ref ComponentController controller, ref DefaultProcess process, SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activity act)
		{
			Workflow.Authoring.Activity process_Activity = CreateAuthoringModel<Workflow.Authoring.Activity>(act);
			controller.SessionVariable<Dictionary<int, SourceCode.Workflow.Authoring.Activity>>(ActivityIdLookupSessionVarName).Add(act.internalId, process_Activity);
			process.Activities.Add(process_Activity);

			if (ShapesView != null)
			{
				var viewItem = Extensions.AddUpdateShapeViewItem(ShapesView, "Activity", process_Activity, act.internalId, act.ui);
				SetActivityNote(viewItem, act);
			}
		}

		/// <summary>
		/// Empty or null notes leave the view item untouched. A ShapeActivityItem is created only
		/// when a note has to be stored, and LoadActivityNote reads the same Note back.
		/// </summary>
		internal void SetActivityNote(ShapeViewItem viewItem, SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activity modelActivity)
		{
			if (!string.IsNullOrEmpty(modelActivity.notes))
			{
				if (viewItem.ShapeActivityItem == null)
					viewItem.ShapeActivityItem = new ShapeActivityItem();

				viewItem.ShapeActivityItem.Note = modelActivity.notes;
			}
		}

		public override T Load<T>(SourceCode.Framework.PersistableObject persistableObject)
		{
			return (T)Load(persistableObject);
		}

		/// <summary>
		/// Abstract method designed to load CALRELIO data into model object.
		/// </summary>
		/// <param name="persistableObject">CALRELIO Engine Model Object</param>
		/// <returns>CTS Model object</returns>
		protected override object Load(SourceCode.Framework.PersistableObject persistableObject)
		{
			// Null input throws. Any object that is not a DefaultProcess makes Load return null.
			if (persistableObject == null)
			{
				throw new ArgumentNullException(nameof(persistableObject));
			}

			DefaultProcess process = persistableObject as SourceCode.Workflow.Design.DefaultProcess;

			// LoadConfiguration must run first because it replaces modelProcess.configuration with
			// a new object. Data fields, item references, event configuration and exception
			// settings are all written into that object afterwards, so anything written before it
			// would be lost.
			if (persistableObject is SourceCode.Workflow.Design.DefaultProcess)
			{
				// Create CTS Process object
				var modelProcess = Controller.CreateModel<K2Process>();
				modelProcess.title = process.Name;
				modelProcess.description = process.Description;
				modelProcess.systemName = process.Name;

				// Map Configuration
				LoadConfiguration(modelProcess, process);

				// Map External Reference Definitions
				LoadExternalReferenceDefinitions(modelProcess, process);

				// Map ItemReferences
				LoadItemReferences(modelProcess, process);

				// Map UI
				LoadUI(modelProcess);

				// Map DataFields
				LoadDataFields(process.DataFields, modelProcess);

				// Map Nodes
				LoadActivities(process.Activities, modelProcess, process);

				// Map Lines
				LoadLines(process.Lines, modelProcess);

				// Map ShapeEventPlatformConfiguration
				LoadShapeEventPlatformConfiguration(modelProcess, process);

				// Map Exception Rule
				bool active = false;
				// Both exception rule types count as active only when error logging and server
				// logging are both on. Any other type, or a null Exception, leaves active false.
				if (process.Exception is SourceCode.Workflow.Design.Exceptions.ExceptionDefault)
				{
					var exceptionRule = process.Exception as SourceCode.Workflow.Design.Exceptions.ExceptionDefault;
					active = exceptionRule != null && exceptionRule.IsErrorLog && exceptionRule.IsServerLog;
				}
				else if (process.Exception is BasicExceptionRule)
				{
					var basicExceptionRule = process.Exception as BasicExceptionRule;
					active = basicExceptionRule != null && basicExceptionRule.IsErrorLog && basicExceptionRule.IsServerLog;
				}

				modelProcess.configuration.exceptionSettings.logException = active;

				// Return Process object
				return modelProcess;
			}

			return null;
		}

		/// <summary>
		/// Builds a new configuration holding a single process definition with componentId 20000,
		/// then assigns it to the model. Any configuration the model already had is replaced.
		/// </summary>
		internal void LoadConfiguration(K2Process modelProcess, Workflow.Authoring.Process process)
		{
			if (modelProcess == null)
			{
				throw new ArgumentNullException(nameof(modelProcess));
			}

			if (process == null)
			{
				throw new ArgumentNullException(nameof(process));
			}

			// Create Configuration for this Process
			var configuration = Controller.CreateModel<K2ProcessConfiguration>();
			var processDefinition = Controller.CreateModel<K2ProcessDefinition>();
			processDefinition.componentId = 20000;
			configuration.processDefinitions.Add(processDefinition);

			// Priority
			configuration.processPriority = (ProcessPriorityTypes)process.Priority;

			// Decision
			if (process.StartRule != null)
			{
				// Without a start rule, decisionOptionTypeStartRule keeps whatever default the new
				// configuration has.
				configuration.startRule = CreateModelObject<ConfiguredStartRule>(process.StartRule, ShapesView, ProcessView);
				configuration.decisionOptionTypeStartRule = DecisionOptionTypeStartRule.conditionalStart;
			}

			// Asign to configuration
			modelProcess.configuration = configuration;
		}

		internal void LoadUI(K2Process modelProcess)
		{
			if (modelProcess == null)
			{
				throw new ArgumentNullException(nameof(modelProcess));
			}

			modelProcess.ui.componentId = 50004;
		}

		/// <summary>
		/// When a ShapesView exists and there is at least one line, each line is converted
		/// directly. For example, three lines give three links and isVd becomes false. Otherwise
		/// the lines are rebuilt per activity through PortDataHandler.
		/// </summary>
		internal void LoadLines(LineCollection lineCollection, K2Process modelProcess)
		{
			if (lineCollection == null)
			{
				throw new ArgumentNullException(nameof(lineCollection));
			}

			if (modelProcess == null)
			{
				throw new ArgumentNullException(nameof(modelProcess));
			}

			// Check so we are using Visual Designer
			bool isVd = true;

			// With a ShapesView but an empty collection, isVd stays true and the port path runs
			// over no lines.
			if (ShapesView != null)
			{
				foreach (var line in lineCollection)
				{
					var modelLine = CreateModelObject<SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Line>(line as PersistableObject, ShapesView, ProcessView);
					modelProcess.links.Add(modelLine);
					isVd = false;
				}
			}

			if (isVd)
			{
				var mergeProcessing = new PortDataHandler(Controller, ShapesView, ProcessView);
				// For each activity's group of lines, links are appended in a fixed port order:
				// right, bottom, left, then top.
				foreach (var lineActivityGroup in mergeProcessing.GetLinesPerActivity(lineCollection))
				{
					modelProcess.links.AddRange(mergeProcessing.SetRightPortData(Controller, lineActivityGroup));
					modelProcess.links.AddRange(mergeProcessing.SetBottomPortData(Controller, lineActivityGroup));
					modelProcess.links.AddRange(mergeProcessing.SetLeftPortData(Controller, lineActivityGroup));
					modelProcess.links.AddRange(mergeProcessing.SetTopPortData(Controller, lineActivityGroup));
				}
			}
		}

		internal void LoadActivities(ActivityCollection activityCollection, K2Process modelProcess, DefaultProcess process)
		{
			if (activityCollection == null)
			{
				throw new ArgumentNullException(nameof(activityCollection));
			}

			if (modelProcess == null)
			{
				throw new ArgumentNullException(nameof(modelProcess));
			}

			if (process == null)
			{
				throw new ArgumentNullException(nameof(process));
			}

			var orderedActivityCollection = activityCollection.Cast<SourceCode.Workflow.Authoring.Activity>().ToList();
			// The reordering applies only with no ShapesView and a "ProcessView" but no shapes
			// view in the process. In that case activities are converted from highest layout Y to
			// lowest, for example Y values 100, 300, 200 are processed as 300, 200, 100.
			if (ShapesView == null && process.Views.Contains("ProcessView") && !process.Views.Contains(ShapesView.ViewName))
			{
				orderedActivityCollection = new List<SourceCode.Workflow.Authoring.Activity>();
				foreach (SourceCode.Workflow.Authoring.Activity activity in activityCollection)
				{
					orderedActivityCollection.Add(activity);
				}
				if (process.Views["ProcessView"] is ProcessView view)
				{
					orderedActivityCollection = orderedActivityCollection.OrderByDescending(act => view.ActivityLayoutData(act).Location.Y).ToList();
				}
			}

			// The Y ordering only affects the order in which model activities are created and
			// registered. Nodes are finally added sorted by internalId ascending.
			var activities = new List<SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activity>();
			foreach (SourceCode.Workflow.Authoring.Activity activity in orderedActivityCollection)
			{
				var modelActivity = CreateModelObject<SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activity>(activity, ShapesView, ProcessView);
				var origViewItem = GetMappedShapedViewItem(activity) as ShapeViewItem;
				LoadActivityNote(origViewItem, modelActivity);

				if (modelActivity != null)
				{
					activities.Add(modelActivity);
					// Keyed by the authoring activity's Guid, so a Guid already in the session
					// dictionary makes Add throw.
					Controller.SessionVariable<Dictionary<Guid, SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activity>>(ActivityIdLookupSessionVarName).Add(activity.Guid, modelActivity);
				}
			}
			activities.OrderBy(x => x.internalId).ToList().ForEach(x => modelProcess.nodes.Add(x));
		}

		/// <summary>
		/// The note is copied only when the mapped view item and its ShapeActivityItem both exist.
		/// Otherwise the model's notes are left unchanged.
		/// </summary>
		private void LoadActivityNote(ShapeViewItem shapeActivityItem, SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activity modelActivity)
		{
			if (shapeActivityItem?.ShapeActivityItem != null)
			{
				modelActivity.notes = shapeActivityItem.ShapeActivityItem.Note;
			}
		}

		/// <summary>
		/// Data fields whose conversion returns null are skipped. The rest go into the
		/// configuration that LoadConfiguration created.
		/// </summary>
		internal void LoadDataFields(DataFieldCollection dataFieldCollection, K2Process modelProcess)
		{
			if (dataFieldCollection == null)
			{
				throw new ArgumentNullException(nameof(dataFieldCollection));
			}

			if (modelProcess == null)
			{
				throw new ArgumentNullException(nameof(modelProcess));
			}

			foreach (SourceCode.Workflow.Authoring.DataField dataField in dataFieldCollection)
			{
				var modelDataField = CreateModelObject<SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.DataField>(dataField, ShapesView, ProcessView);
				if (modelDataField != null)
				{
					modelProcess.configuration.dataFields.Add(modelDataField);
				}
			}
		}

		/// <summary>
		/// The event-platform configuration is read from the process's own mapped view item. If the
		/// process has none, the model's configuration is left unchanged.
		/// </summary>
		internal void LoadShapeEventPlatformConfiguration(K2Process modelProcess, Workflow.Authoring.Process process)
		{
			if (modelProcess == null)
			{
				throw new ArgumentNullException(nameof(modelProcess));
			}

			if (process == null)
			{
				throw new ArgumentNullException(nameof(process));
			}

			var origViewItem = GetMappedShapedViewItem(process) as ShapeViewItem;
			if (origViewItem != null)
			{
				var eventConfiguration = CreateModelObject<EventPlatformConfiguration>(origViewItem.ShapeEventPlatformConfiguration, ShapesView, ProcessView);
				modelProcess.configuration.eventPlatformConfiguration = eventConfiguration;
			}
		}

		/// <summary>
		/// Each dependency is passed through CreateModelObject with a null process view. The
		/// model's definitions are then taken from the static ExternalReferenceDefinitions list,
		/// sorted by internalId ascending.
		/// </summary>
		internal void LoadExternalReferenceDefinitions(K2Process modelProcess, DefaultProcess process)
		{
			if (modelProcess == null)
			{
				throw new ArgumentNullException(nameof(modelProcess));
			}

			if (process == null)
			{
				throw new ArgumentNullException(nameof(process));
			}

			foreach (var dependency in process.Dependencies)
			{
				CreateModelObject<ExternalReferenceDefinition>(dependency, ShapesView, null);
			}

			foreach (var externalReferenceDefinition in ExternalReferenceDefinitions.OrderBy(c => c.internalId))
			{
				modelProcess.externalReferenceDefinitions.Add(externalReferenceDefinition);
			}
		}

		/// <summary>
		/// Item references are read back only when a ShapesView exists and the process holds a
		/// non-blank XmlField under ItemReferenceHandler.ItemReferenceKey. That is the same field
		/// Deploy writes.
		/// </summary>
		internal void LoadItemReferences(K2Process modelProcess, DefaultProcess process)
		{
			if (modelProcess == null)
			{
				throw new ArgumentNullException(nameof(modelProcess));
			}

			if (process == null)
			{
				throw new ArgumentNullException(nameof(process));
			}

			if (ShapesView != null)
			{
				// Get ItemReference from XmlField
				if (process.XmlFields.Contains(ItemReferenceHandler.ItemReferenceKey))
				{
					var xmlField = process.XmlFields[ItemReferenceHandler.ItemReferenceKey];
					if (xmlField != null && !string.IsNullOrWhiteSpace(xmlField.Value))
					{
						var itemReferences = new ItemReferenceHandler(Controller, ShapesView, null).Load<List<ItemReference>>(xmlField);
						modelProcess.configuration.itemReferences.AddRange(itemReferences);
					}
				}
			}
		}
	}
}
