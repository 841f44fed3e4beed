/*
 * Builds the tree items of an object browser that expose workflow runtime context values
 * (view-flow URL, worklist item, activity instance, activity destination and its user, event
 * instance, line instance) as drag sources. Root items cannot be dragged, allow querying, and add
 * their children in OnLoadItems. The activity destination root also nests a destination-user root.
 * Each leaf stores a WorkflowContextProperties member name as a string. On drag, the leaf parses
 * that name back to the enum, builds a field part with the matching value type, and serializes it
 * with CloneToStream in the persistable-object clipboard format. The worklist root subscribes to
 * the plugin's ContextChanged event so it is shown only for notification messages, and it
 * unsubscribes in Dispose.
 */
namespace SourceCode.Workflow.Plugins.WorkflowContextBrowser
{
	using System;
	using Authoring = SourceCode.Workflow.Authoring;
	using Design = SourceCode.Workflow.Design;
	using EnvironmentSettings = SourceCode.EnvironmentSettings.Client;
	using Framework = SourceCode.Framework;
	using ObjectBrowser = SourceCode.Workflow.Plugins.ObjectBrowser;
	using Plugins = SourceCode.Workflow.Plugins;
	using Plugins_Properties = SourceCode.Workflow.Plugins.Properties;

	/// <summary>
	/// Leaf item whose drag builds a K2Field holding one view-flow URL part. That part pairs the
	/// current environment's default workspace URL field with the workflow-context process id.
	/// </summary>
	public class ViewFlowItem : ObjectBrowser.ObjectBrowserItem
	{
		#region Fields

		/// <summary>
		/// Supplies the environment settings manager that is read on each drag. The constructor
		/// rejects null, so the field is never null afterwards.
		/// </summary>
		private Design.EnvironmentLibraryService service;

		#endregion

		#region Constructors

		public ViewFlowItem(ObjectBrowser.ObjectBrowserPlugin plugin, Design.EnvironmentLibraryService service) : base(plugin)
		{
			// The image and drag flags are set before the null check, so a null service still goes
			// through the base constructor and the image lookup before the exception is thrown.
			Image = ObjectBrowserPlugin.Images["WorkflowProcessItem"];
			AllowDrag = true;
			AllowQuery = false;

			if (service == null)
				throw new ArgumentNullException("service");

			this.service = service;
			Text = Plugins_Properties.Resources.ViewFlowUrlText;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Drop targets use this format name to recognise the stream returned by DragData as a
		/// serialized persistable object.
		/// </summary>
		public override string DragDataFormat => Framework.Design.ClipBoardFormats.CF_PersistableObjectFormat;

		public override object DragData
		{
			get
			{
				Authoring.K2Field field = new Authoring.K2Field();

				// GetEnvironmentWorkspaceUrlField returns null when no environment is current, and
				// that null is passed into the artifact-library part unchanged.
				Design.ArtifactLibraryFieldPart part1 = new Design.ArtifactLibraryFieldPart(GetEnvironmentWorkspaceUrlField());
				// The process id is a runtime context value, so only the property to resolve is
				// recorded here, not an actual id.
				Design.WorkflowContextFieldPart part2 = new Design.WorkflowContextFieldPart(Design.WorkflowContextProperty.ProcessId);

				Design.ViewFlowUrlFieldPart part = new Design.ViewFlowUrlFieldPart();
				part.WorkspaceURL = part1;
				part.ProcInstID = part2;

				field.Parts.Add(part); //add the viewflow url part

				// Every read of DragData builds a new field and serializes it again, so nothing is
				// cached between drags.
				return field.CloneToStream();
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Returns the current environment's default field of type WorkspaceUrlField, or null when
		/// there is no current environment.
		/// </summary>
		internal EnvironmentSettings.EnvironmentField GetEnvironmentWorkspaceUrlField()
		{
			EnvironmentSettings.EnvironmentField field = null;

			if (service != null && service.EnvironmentSettingsManager.CurrentEnvironment != null)
			{
				field = service.EnvironmentSettingsManager.CurrentEnvironment.GetDefaultField(typeof(Design.EnvironmentSettings.WorkspaceUrlField));
			}
			return field;
		}

		#endregion
	}

	#region Worklist Instance Object Browser

	/// <summary>
	///     WorklistItemInstance root item that represents WorklistItem instance for recipient
	/// </summary>
	internal class WorklistItemRootItem : ObjectBrowser.ObjectBrowserItem
	{
		#region Fields

		/// <summary>
		/// Remembers the plugin whose ContextChanged event this item subscribed to, so Dispose can
		/// detach the same handler. While subscribed, the plugin's event keeps this item reachable.
		/// </summary>
		private Plugins.ObjectBrowser.ObjectBrowserPlugin orginalPlugin;

		#endregion Fields

		#region Constructors

		/// <summary>
		///     ctor.
		/// </summary>
		/// <param name="plugin"></param>
		public WorklistItemRootItem(ObjectBrowser.ObjectBrowserPlugin plugin)
			: base(plugin)
		{
			// Root item for worklist-item instance values. Its children are EventItem leaves, so
			// they share the event image and EventItem's drag behaviour.
			Text = Plugins_Properties.Resources.WorklistItemInstanceName;
			Image = ObjectBrowserPlugin.Images["WorklistItemInstanceRootItem"];
			AllowDrag = false;
			AllowQuery = true;
			// Sets the initial visibility from the plugin's current context before any
			// ContextChanged event can fire.
			ToggleVisibility();

			//Hooking ourselve to the workflowDesigner
			if (orginalPlugin != null)
				orginalPlugin.ContextChanged -= plugin_ContextChanged;

			orginalPlugin = plugin;

			// Subscribes after the field is assigned, so Dispose can always find the plugin it
			// must detach from.
			orginalPlugin.ContextChanged += plugin_ContextChanged;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Ignores the event arguments and re-checks the plugin's context on every change.
		/// </summary>
		private void plugin_ContextChanged(object sender, ObjectBrowser.ContextChangedEventArgs e)
		{
			ToggleVisibility();
		}

		/// <summary>
		/// Shows the item only when the context is an Authoring.NotificationMessage or a derived
		/// type. For example, a SucceedingRule or LineRule context hides it.
		/// </summary>
		private void ToggleVisibility()
		{
			if (ObjectBrowserPlugin.Context is Authoring.NotificationMessage)
				IsVisible = true;
			else
				IsVisible = false;
		}

		/// <summary>
		/// Adds eight EventItem children. The first four are worklist action properties, which
		/// EventItem.DragData wraps in a bulleted-list decorator. Unlike the other roots here, this
		/// one calls base.OnLoadItems after adding its children rather than before.
		/// </summary>
		protected override void OnLoadItems()
		{
			Items.Add(new EventItem(ObjectBrowserPlugin, Plugins_Properties.Resources.WorklistConfiguredActions, WorkflowContextProperties.WorklistConfiguredActions));
			Items.Add(new EventItem(ObjectBrowserPlugin, Plugins_Properties.Resources.WorklistConfiguredActionsWithDescriptions, WorkflowContextProperties.WorklistConfiguredActionsWithDescriptions));
			Items.Add(new EventItem(ObjectBrowserPlugin, Plugins_Properties.Resources.WorklistStandardActions, WorkflowContextProperties.WorklistStandardActions));
			Items.Add(new EventItem(ObjectBrowserPlugin, Plugins_Properties.Resources.WorklistStandardActionsWithDescriptions, WorkflowContextProperties.WorklistStandardActionsWithDescriptions));
			Items.Add(new EventItem(ObjectBrowserPlugin, Plugins_Properties.Resources.WFItemContextData, WorkflowContextProperties.WorkFlowItemContextData));
			Items.Add(new EventItem(ObjectBrowserPlugin, Plugins_Properties.Resources.WFItemContextPlatform, WorkflowContextProperties.WorkFlowItemContextPlatform));
			Items.Add(new EventItem(ObjectBrowserPlugin, Plugins_Properties.Resources.WorklistItemSerialNumber, WorkflowContextProperties.WorklistItemSerialNumber));
			Items.Add(new EventItem(ObjectBrowserPlugin, Plugins_Properties.Resources.ActivityInstanceDestUserName, WorkflowContextProperties.ActivityInstanceDestUserDisplayName));

			base.OnLoadItems();
		}

		/// <summary>
		/// The handler is removed only when disposing is true, but the plugin reference is cleared
		/// on both paths. A second call therefore skips the unsubscribe.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && orginalPlugin != null)
			{
				orginalPlugin.ContextChanged -= plugin_ContextChanged;
			}
			orginalPlugin = null;
			base.Dispose(disposing);
		}

		#endregion Methods
	}

	#endregion

	#region Activity Instance Destination Object Browser

	/// <summary>
	///     ActivityDestItem that represents ActivityInstanceDestination Properties item for recipient
	/// </summary>
	internal class ActivityDestItem : ObjectBrowser.ObjectBrowserItem
	{
		#region Fields

		/// <summary>
		/// Holds the WorkflowContextProperties member name. DragData parses it back with
		/// Enum.Parse, which throws when the name is not a member, so a drag fails if WfProperty
		/// has been set to such a name.
		/// </summary>
		private string wfProperty;
		/// <summary>
		/// Holds the enum value the item was built with. DragData reads the string in wfProperty
		/// instead.
		/// </summary>
		private WorkflowContextProperties wfProps;

		#endregion

		#region Properties

		/// <summary>
		/// Public access to the stored property name. Changing it changes what later drags produce
		/// without changing Text.
		/// </summary>
		public string WfProperty
		{
			get { return wfProperty; }
			set { wfProperty = value; }
		}

		#endregion

		#region Constructors

		/// <summary>
		///     ctor.
		/// </summary>
		/// <param name="plugin"></param>
		public ActivityDestItem(ObjectBrowser.ObjectBrowserPlugin plugin, string propertyName, WorkflowContextProperties wfProps)
			: base(plugin)
		{
			Text = propertyName;
			// Stores the enum's name via ToString. For a named member such as
			// ActivityInstanceDestId this round-trips through Enum.Parse.
			wfProperty = wfProps.ToString();
			this.wfProps = wfProps;
			InitializeItem();
		}

		#endregion

		#region Methods

		private void InitializeItem()
		{
			// Leaf for one activity-destination property. It can be dragged but not queried.
			Image = ObjectBrowserPlugin.Images["WorkflowActivityDestItem"];
			AllowDrag = true;
			AllowQuery = false;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Same persistable-object clipboard format as the other leaves, so any drop target that
		/// accepts one leaf accepts them all.
		/// </summary>
		public override string DragDataFormat => Framework.Design.ClipBoardFormats.CF_PersistableObjectFormat;

		public override object DragData
		{
			get
			{
				Design.WorkflowContextFieldPart part = new Design.WorkflowContextFieldPart();
				part.WfProps = wfProperty;
				part.DisplayText = Text;
				// The value type comes from
				// WorkflowContextBrowserPlugin.GetWorkflowContextValueType, looked up by the
				// parsed enum member, so drop targets get a typed part.
				part.ValueType = WorkflowContextBrowserPlugin.GetWorkflowContextValueType((WorkflowContextProperties)Enum.Parse(typeof(WorkflowContextProperties), wfProperty));

				// only decisions and line rules get a list
				if (ObjectBrowserPlugin.Context is Authoring.SucceedingRule || ObjectBrowserPlugin.Context is Authoring.LineRule)
					part.IsList = true;
				else
					part.IsList = false;

				// IsList depends on the plugin context at the moment of the drag, not at
				// construction. The same item can yield a list part in a rule context and a
				// single-value part elsewhere.
				return part.CloneToStream();
			}
		}

		#endregion
	}

	/// <summary>
	///     ActivityDestRootItem that represents ActivityInstanceDestination root item for recipient
	/// </summary>
	internal class ActivityDestRootItem : ObjectBrowser.ObjectBrowserItem
	{
		#region Constructors

		/// <summary>
		///     ctor.
		/// </summary>
		/// <param name="plugin"></param>
		public ActivityDestRootItem(ObjectBrowser.ObjectBrowserPlugin plugin)
			: base(plugin)
		{
			// Root for activity-destination values. It cannot be dragged and allows querying, so
			// it acts as an expandable node.
			Text = Plugins_Properties.Resources.WorkflowActivityDestName;
			InitializeItem();
		}

		#endregion

		#region Methods

		private void InitializeItem()
		{
			try
			{
				Image = ObjectBrowserPlugin.Images["WorkflowActivityDestRootItem"];
				AllowDrag = false;
				AllowQuery = true;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// The base load runs first, then six children are added in display order. The third child
		/// is a nested root for the destination user, giving the path destination, user, field.
		/// </summary>
		protected override void OnLoadItems()
		{
			base.OnLoadItems();

			Items.Add(new ActivityDestItem(ObjectBrowserPlugin, Plugins_Properties.Resources.WFActivityDestID, WorkflowContextProperties.ActivityInstanceDestId));
			Items.Add(new ActivityDestItem(ObjectBrowserPlugin, Plugins_Properties.Resources.WFActivityDestStatus, WorkflowContextProperties.ActivityInstanceDestStatus));
			// This nested root fills its own children only when its OnLoadItems runs.
			Items.Add(new ActivityDestUserRootItem(ObjectBrowserPlugin));
			Items.Add(new ActivityDestItem(ObjectBrowserPlugin, Plugins_Properties.Resources.WFActivityDestStartDate, WorkflowContextProperties.ActivityInstanceDestStartDate));
			Items.Add(new ActivityDestItem(ObjectBrowserPlugin, Plugins_Properties.Resources.WFActivityDestFinishDate, WorkflowContextProperties.ActivityInstanceDestFinishDate));
			Items.Add(new ActivityDestItem(ObjectBrowserPlugin, Plugins_Properties.Resources.WFActivityDestInstanceData, WorkflowContextProperties.ActivityInstanceDestInstanceData));
		}

		#endregion
	}

	/// <summary>
	///     ActivityDestUserItem that represents ActivityInstanceDestinationUser Properties item for recipient
	/// </summary>
	internal class ActivityDestUserItem : ObjectBrowser.ObjectBrowserItem
	{
		#region Fields

		/// <summary>
		/// Same role as in ActivityDestItem: the name string drives DragData. Here wfProps also
		/// picks the image in InitializeItem.
		/// </summary>
		private string wfProperty;
		private WorkflowContextProperties wfProps;

		#endregion

		#region Properties

		public string WfProperty
		{
			get { return wfProperty; }
			set { wfProperty = value; }
		}

		#endregion

		#region Constructors

		/// <summary>
		///     ctor.
		/// </summary>
		/// <param name="plugin">plugin</param>
		public ActivityDestUserItem(ObjectBrowser.ObjectBrowserPlugin plugin, string propertyName, WorkflowContextProperties wfProps)
			: base(plugin)
		{
			Text = propertyName;
			// Goes through the WfProperty setter rather than the field. The setter only assigns,
			// so the effect is the same.
			WfProperty = wfProps.ToString();
			this.wfProps = wfProps;
			InitializeItem();
		}

		#endregion

		#region Methods

		/// <summary>
		/// Picks the image by property. Email gets the email image; user name and display name get
		/// the name image; description, label, FQN and manager fall back to the process image.
		/// </summary>
		private void InitializeItem()
		{
			if (wfProps == WorkflowContextProperties.ActivityInstanceDestUserEmail)
				Image = ObjectBrowserPlugin.Images["WorkflowItemEmail"];
			else if (wfProps == WorkflowContextProperties.ActivityInstanceDestUserName || wfProps == WorkflowContextProperties.ActivityInstanceDestUserDisplayName)
				Image = ObjectBrowserPlugin.Images["WorkflowItemName"];
			else
				Image = ObjectBrowserPlugin.Images["WorkflowProcessItem"];

			AllowDrag = true;
			AllowQuery = false;
		}

		#endregion

		#region Properties

		public override string DragDataFormat => Framework.Design.ClipBoardFormats.CF_PersistableObjectFormat;

		/// <summary>
		/// Unlike ActivityDestItem, this drag never sets IsList, so the part keeps whatever default
		/// WorkflowContextFieldPart has.
		/// </summary>
		public override object DragData
		{
			get
			{
				Design.WorkflowContextFieldPart part = new Design.WorkflowContextFieldPart
				{
					WfProps = wfProperty,
					DisplayText = Text
				};

				part.ValueType = WorkflowContextBrowserPlugin.GetWorkflowContextValueType((WorkflowContextProperties)Enum.Parse(typeof(WorkflowContextProperties), wfProperty));

				return part.CloneToStream();
			}
		}

		#endregion
	}

	/// <summary>
	/// Leaf for one activity-instance property. It stores only the name string, not the enum value.
	/// </summary>
	internal class ActivityItem : ObjectBrowser.ObjectBrowserItem
	{
		#region Fields

		private string wfProperty;

		#endregion

		#region Properties

		public string WfProperty
		{
			get { return wfProperty; }
			set { wfProperty = value; }
		}

		#endregion

		#region Constructors

		/// <summary>
		///     ctor.
		/// </summary>
		/// <param name="plugin"></param>
		public ActivityItem(ObjectBrowser.ObjectBrowserPlugin plugin, string propertyName, WorkflowContextProperties wfProps)
			: base(plugin)
		{
			Text = propertyName;
			WfProperty = wfProps.ToString();
			InitializeItem();
		}

		#endregion

		#region Methods

		private void InitializeItem()
		{
			try
			{
				// The image is looked up in the plugin's shared image list by key.
				Image = ObjectBrowserPlugin.Images["WorkflowActivityItem"];
				AllowDrag = true;
				AllowQuery = false;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		#endregion

		#region Properties

		public override string DragDataFormat => Framework.Design.ClipBoardFormats.CF_PersistableObjectFormat;

		/// <summary>
		/// Builds a typed context part from the name and the display text, then serializes it. No
		/// context-dependent flags are set.
		/// </summary>
		public override object DragData
		{
			get
			{
				Design.WorkflowContextFieldPart part = new Design.WorkflowContextFieldPart
				{
					WfProps = wfProperty,
					DisplayText = Text
				};
				part.ValueType = WorkflowContextBrowserPlugin.GetWorkflowContextValueType((WorkflowContextProperties)Enum.Parse(typeof(WorkflowContextProperties), wfProperty));

				return part.CloneToStream();
			}
		}

		#endregion
	}

	/// <summary>
	///     ActivityRootItem that represents ActivityInstance root item for recipient
	/// </summary>
	public class ActivityRootItem : ObjectBrowser.ObjectBrowserItem
	{
		#region Constructors

		/// <summary>
		///     ctor.
		/// </summary>
		/// <param name="plugin"></param>
		public ActivityRootItem(ObjectBrowser.ObjectBrowserPlugin plugin)
			: base(plugin)
		{
			// Root for activity-instance values. It is the only public class here apart from
			// ViewFlowItem.
			Text = Plugins_Properties.Resources.WorkflowActivityName;
			InitializeItems();
		}

		#endregion

		#region Methods

		private void InitializeItems()
		{
			try
			{
				Image = ObjectBrowserPlugin.Images["WorkflowActivityRootItem"];
				AllowDrag = false;
				AllowQuery = true;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// The base load runs first, then nine ActivityItem leaves are added in display order: id,
		/// name, display name, description, priority, slots, start date, finish date, status.
		/// </summary>
		protected override void OnLoadItems()
		{
			base.OnLoadItems();

			Items.Add(new ActivityItem(ObjectBrowserPlugin, Plugins_Properties.Resources.WFActivityID, WorkflowContextProperties.ActivityInstanceId));
			Items.Add(new ActivityItem(ObjectBrowserPlugin, Plugins_Properties.Resources.WFActivityName, WorkflowContextProperties.ActivityInstanceName));
			Items.Add(new ActivityItem(ObjectBrowserPlugin, Plugins_Properties.Resources.WFActivityDisplayName, WorkflowContextProperties.ActivityInstanceDisplayName));
			Items.Add(new ActivityItem(ObjectBrowserPlugin, Plugins_Properties.Resources.WFActivityDesc, WorkflowContextProperties.ActivityInstanceDescription));
			Items.Add(new ActivityItem(ObjectBrowserPlugin, Plugins_Properties.Resources.WFActivityPriority, WorkflowContextProperties.ActivityInstancePriority));
			Items.Add(new ActivityItem(ObjectBrowserPlugin, Plugins_Properties.Resources.WFActivitySlots, WorkflowContextProperties.ActivityInstanceSlots));
			Items.Add(new ActivityItem(ObjectBrowserPlugin, Plugins_Properties.Resources.WFActivityStartDate, WorkflowContextProperties.ActivityInstanceStartDate));
			Items.Add(new ActivityItem(ObjectBrowserPlugin, Plugins_Properties.Resources.WFActivityFinishDate, WorkflowContextProperties.ActivityInstanceFinishDate));
			Items.Add(new ActivityItem(ObjectBrowserPlugin, Plugins_Properties.Resources.WFActivityStatus, WorkflowContextProperties.ActivityInstanceStatus));
		}

		#endregion
	}

	/// <summary>
	///     ActivityDestUserRootItem that represents ActivityInstanceDestinationUserRootItem item for recipient
	/// </summary>
	internal class ActivityDestUserRootItem : ObjectBrowser.ObjectBrowserItem
	{
		#region Constructors

		/// <summary>
		///     ctor.
		/// </summary>
		/// <param name="plugin"></param>
		public ActivityDestUserRootItem(ObjectBrowser.ObjectBrowserPlugin plugin)
			: base(plugin)
		{
			// Root for the destination user's properties. It is created as a child of
			// ActivityDestRootItem.
			Text = Plugins_Properties.Resources.WorkflowActivityDestUserName;
			InitializeItem();
		}

		#endregion

		#region Methods

		private void InitializeItem()
		{
			try
			{
				Image = ObjectBrowserPlugin.Images["WorkflowActivityDestUserRootItem"];
				AllowDrag = false;
				AllowQuery = true;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Adds seven user leaves. Their images vary by property as chosen in
		/// ActivityDestUserItem.InitializeItem.
		/// </summary>
		protected override void OnLoadItems()
		{
			base.OnLoadItems();

			Items.Add(new ActivityDestUserItem(ObjectBrowserPlugin, Plugins_Properties.Resources.WFActivityDestUserName, WorkflowContextProperties.ActivityInstanceDestUserName));
			Items.Add(new ActivityDestUserItem(ObjectBrowserPlugin, Plugins_Properties.Resources.WFActivityDestUserDisplayName, WorkflowContextProperties.ActivityInstanceDestUserDisplayName));
			Items.Add(new ActivityDestUserItem(ObjectBrowserPlugin, Plugins_Properties.Resources.WFActivityDestUserEmail, WorkflowContextProperties.ActivityInstanceDestUserEmail));
			Items.Add(new ActivityDestUserItem(ObjectBrowserPlugin, Plugins_Properties.Resources.WFActivityDestUserDescription, WorkflowContextProperties.ActivityInstanceDestUserDescription));
			Items.Add(new ActivityDestUserItem(ObjectBrowserPlugin, Plugins_Properties.Resources.WFActivityDestUserLabel, WorkflowContextProperties.ActivityInstanceDestUserLabel));
			Items.Add(new ActivityDestUserItem(ObjectBrowserPlugin, Plugins_Properties.Resources.WFActivityDestUserFQN, WorkflowContextProperties.ActivityInstanceDestUserFQN));
			Items.Add(new ActivityDestUserItem(ObjectBrowserPlugin, Plugins_Properties.Resources.WFActivityDestUserManager, WorkflowContextProperties.ActivityInstanceDestUserManager));
		}

		#endregion
	}

	#endregion

	#region Event Instance Object Browser

	/// <summary>
	///     EventItem that represents Event Instance properties item.
	/// </summary>
	internal class EventItem : ObjectBrowser.ObjectBrowserItem
	{
		#region Fields

		/// <summary>
		/// Holds the WorkflowContextProperties member name. It is parsed on each drag both for the
		/// value type and for the worklist-action test.
		/// </summary>
		private string wfProperty;

		#endregion

		#region Properties

		public string WfProperty
		{
			get { return wfProperty; }
			set { wfProperty = value; }
		}

		#endregion

		#region Constructors

		/// <summary>
		///     ctor.
		/// </summary>
		/// <param name="plugin"></param>
		public EventItem(ObjectBrowser.ObjectBrowserPlugin plugin, string propertyName, WorkflowContextProperties wfProps)
			: base(plugin)
		{
			// EventItem is also used by the worklist root, so its label and property can come from
			// either root.
			Text = propertyName;
			WfProperty = wfProps.ToString();
			InitializeItem();
		}

		#endregion

		#region Methods

		private void InitializeItem()
		{
			Image = ObjectBrowserPlugin.Images["WorkflowEventItem"];
			AllowDrag = true;
			AllowQuery = false;
		}

		#endregion

		#region Properties

		public override string DragDataFormat => Framework.Design.ClipBoardFormats.CF_PersistableObjectFormat;

		/// <summary>
		/// Returns a plain context part for most properties. The four worklist action properties
		/// instead return the part wrapped in a decorator.
		/// </summary>
		public override object DragData
		{
			get
			{
				Design.WorkflowContextFieldPart part = new Design.WorkflowContextFieldPart();
				part.WfProps = wfProperty;
				part.DisplayText = Text;
				part.ValueType = WorkflowContextBrowserPlugin.GetWorkflowContextValueType((WorkflowContextProperties)Enum.Parse(typeof(WorkflowContextProperties), wfProperty));
				// An unknown name would already have thrown at the value-type lookup just above,
				// so this parse only sees valid names.
				WorkflowContextProperties wfProperties = (WorkflowContextProperties)Enum.Parse(typeof(WorkflowContextProperties), wfProperty);

				//is Worklist Actions? yes, implement special way to drag.(decorator part)
				if (wfProperties == WorkflowContextProperties.WorklistConfiguredActions || wfProperties == WorkflowContextProperties.WorklistConfiguredActionsWithDescriptions ||
					wfProperties == WorkflowContextProperties.WorklistStandardActions || wfProperties == WorkflowContextProperties.WorklistStandardActionsWithDescriptions)
				{
					// The decorator wraps the already-typed part, so the inner part keeps its
					// value type and display text.
					Design.DecoratorPart decoratorpart = new Design.DecoratorPart(part);
					decoratorpart.DecoratorPartOption = Design.DecoratorPartOptions.BulletedList;
					decoratorpart.DecoratorPartFormatOption = Design.DecoratorPartFormatOptions.PlainText;
					// Each list entry is prefixed with this bullet string and rendered as plain
					// text, not as rich or HTML output.
					decoratorpart.DecoratorBullet = "• ";
					return decoratorpart.CloneToStream();
				}
				//is not worklist actions, give normal drop
				return part.CloneToStream();
			}
		}

		#endregion
	}

	/// <summary>
	///     EventRootItem that represents Event Instance root item.
	/// </summary>
	internal class EventRootItem : ObjectBrowser.ObjectBrowserItem
	{
		#region Constructors

		/// <summary>
		///     ctor.
		/// </summary>
		/// <param name="plugin"></param>
		public EventRootItem(ObjectBrowser.ObjectBrowserPlugin plugin)
			: base(plugin)
		{
			// Root for event-instance values. It cannot be dragged and allows querying.
			Text = Plugins_Properties.Resources.WorkflowEventName;
			InitializeItem();
		}

		#endregion

		#region Methods

		private void InitializeItem()
		{
			Image = ObjectBrowserPlugin.Images["WorkflowEventRootItem"];
			AllowDrag = false;
			AllowQuery = true;
		}

		/// <summary>
		/// The base load runs first, then seven EventItem leaves are added: id, name, description,
		/// expected duration, priority, start date, finish date. None of them is a worklist action,
		/// so all of them drag as plain parts.
		/// </summary>
		protected override void OnLoadItems()
		{
			base.OnLoadItems();

			Items.Add(new EventItem(ObjectBrowserPlugin, Plugins_Properties.Resources.WFEventID, WorkflowContextProperties.EventInstanceId));
			Items.Add(new EventItem(ObjectBrowserPlugin, Plugins_Properties.Resources.WFEventName, WorkflowContextProperties.EventInstanceName));
			Items.Add(new EventItem(ObjectBrowserPlugin, Plugins_Properties.Resources.WFEventDesc, WorkflowContextProperties.EventInstanceDescription));
			Items.Add(new EventItem(ObjectBrowserPlugin, Plugins_Properties.Resources.WFEventExpectedDuration, WorkflowContextProperties.EventInstanceExpectedDuration));
			Items.Add(new EventItem(ObjectBrowserPlugin, Plugins_Properties.Resources.WFEventPriority, WorkflowContextProperties.EventInstancePriority));
			Items.Add(new EventItem(ObjectBrowserPlugin, Plugins_Properties.Resources.WFEventStartDate, WorkflowContextProperties.EventInstanceStartDate));
			Items.Add(new EventItem(ObjectBrowserPlugin, Plugins_Properties.Resources.WFEventFinishDate, WorkflowContextProperties.EventInstanceFinishDate));
		}

		#endregion
	}

	#endregion

	#region Line Instance Object Browser

	/// <summary>
	///     LineItem that represents Line Instance properties item.
	/// </summary>
	internal class LineItem : ObjectBrowser.ObjectBrowserItem
	{
		#region Fields

		/// <summary>
		/// Holds the WorkflowContextProperties member name, which DragData parses back to look up
		/// the value type.
		/// </summary>
		private string wfProperty;

		#endregion Fields

		#region Properties

		public string WfProperty
		{
			get { return wfProperty; }
			set { wfProperty = value; }
		}

		#endregion Properties

		#region Constructors

		/// <summary>
		///     ctor.
		/// </summary>
		/// <param name="plugin"></param>
		public LineItem(ObjectBrowser.ObjectBrowserPlugin plugin, string propertyName, WorkflowContextProperties wfProps)
			: base(plugin)
		{
			// The label comes from the caller's resource string. It is also sent as the part's
			// DisplayText on drag.
			Text = propertyName;
			WfProperty = wfProps.ToString();
			InitializeItem();
		}

		#endregion Constructors

		#region Methods

		private void InitializeItem()
		{
			Image = ObjectBrowserPlugin.Images["WorkflowLineItem"];
			AllowDrag = true;
			AllowQuery = false;
		}

		#endregion

		#region Properties

		public override string DragDataFormat => Framework.Design.ClipBoardFormats.CF_PersistableObjectFormat;

		/// <summary>
		/// Same typed part as ActivityItem, serialized afresh on each drag.
		/// </summary>
		public override object DragData
		{
			get
			{
				Design.WorkflowContextFieldPart part = new Design.WorkflowContextFieldPart();
				part.WfProps = wfProperty;
				part.DisplayText = Text;
				part.ValueType = WorkflowContextBrowserPlugin.GetWorkflowContextValueType((WorkflowContextProperties)Enum.Parse(typeof(WorkflowContextProperties), wfProperty));

				return part.CloneToStream();
			}
		}

		#endregion
	}

	/// <summary>
	///     LineRootItem that represents Line Instance root item.
	/// </summary>
	internal class LineRootItem : ObjectBrowser.ObjectBrowserItem
	{
		#region Constructors

		/// <summary>
		///     ctor.
		/// </summary>
		/// <param name="plugin"></param>
		public LineRootItem(ObjectBrowser.ObjectBrowserPlugin plugin)
			: base(plugin)
		{
			// Root for line-instance values, a node that expands but cannot be dragged.
			Text = Plugins_Properties.Resources.WorkflowLineName;
			InitializeItem();
		}

		#endregion

		#region Methods

		private void InitializeItem()
		{
			Image = ObjectBrowserPlugin.Images["WorkflowLineRootItem"];
			AllowDrag = false;
			AllowQuery = true;
		}

		/// <summary>
		/// The base load runs first, then three LineItem leaves are added: id, name and
		/// description.
		/// </summary>
		protected override void OnLoadItems()
		{
			base.OnLoadItems();

			Items.Add(new LineItem(ObjectBrowserPlugin, Plugins_Properties.Resources.WFLineID, WorkflowContextProperties.LineInstanceId));
			Items.Add(new LineItem(ObjectBrowserPlugin, Plugins_Properties.Resources.WFLineName, WorkflowContextProperties.LineInstanceName));
			Items.Add(new LineItem(ObjectBrowserPlugin, Plugins_Properties.Resources.WFLineDescription, WorkflowContextProperties.LineInstanceDescription));
		}

		#endregion
	}

	#endregion
}
