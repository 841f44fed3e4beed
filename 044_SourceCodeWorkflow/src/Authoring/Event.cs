/*
 * Defines an abstract workflow event. It holds simple run settings, child collections that are
 * created on first use, and three layered executable items: the event item, the exception rule and
 * the succeeding rule. Each layered item is looked up on every read through ExecutableItem, using
 * a stored Guid, so the current execution layer can supply a different instance. Each setter
 * passes the value to the layer and keeps the Guid it returns. OnLoad and OnSave persist a layered
 * item either as a full object or only as its Guid. Verbs builds designer commands to view code
 * and to override or reset items in a non-default layer, and the private handlers run those
 * commands.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;

using SourceCode.Framework;
using SourceCode.Framework.Collections;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring.Design;
using SourceCode.Workflow.Images;

namespace SourceCode.Workflow.Authoring
{

	/// <summary>
	/// Native workflow event.
	/// </summary>
	[K2Image(typeof(DefaultWizardImage))]
	public abstract class Event : K2Object, IEvent
	{
		#region Fields

		/// <summary>
		/// Created on the first read of Image through CreateImage, and disposed in Dispose.
		/// </summary>
		K2Image _image;
		/// <summary>
		/// Last instance known for each layered item. The getters return it unchanged whenever the
		/// layer lookup gives null, and replace it when the lookup gives a different instance.
		/// </summary>
		ExceptionRule _exception;
		EventItem _eventItem;
		EventSucceedingRule _succeedingRule;
		int _expectedDuration;
		/// <summary>
		/// OnSave leaves Priority out when it equals 1, and OnLoad keeps this default when the
		/// property is absent. Changing the default therefore changes what older saved events load
		/// with.
		/// </summary>
		int _priority = 1;
		bool _transaction;
		bool _ignoreAuthentication;
		EventTypes _type;
		EventActionCollection _actions;
		EscalationCollection _escalations;
		CustomConfigurationSettings _customConfigurationSettings;
		/// <summary>
		/// Guid.Empty means no layer key has been recorded for the item. OnSave writes the matching
		/// Guid property only when the value is not empty.
		/// </summary>
		Guid _exceptionGuid = Guid.Empty;
		Guid _eventItemGuid = Guid.Empty;
		Guid _succeedingRuleGuid = Guid.Empty;
		WizardDefinition _wizardDefinition;

		#endregion

		#region Constructor

		protected internal Event()
			: base()
		{ }

		#endregion

		#region Events & Actions

		/// <summary>
		/// Get a list of all custom configuration settings for this event.
		/// </summary>
		public CustomConfigurationSettings CustomConfigurationSettings
		{
			// Created on first read with this event as owner, so the property never returns null.
			// OnSave, Clone and Dispose test the field instead, so they don't create an empty
			// collection.
			get
			{
				if (_customConfigurationSettings == null)
					_customConfigurationSettings = new CustomConfigurationSettings(this);
				return _customConfigurationSettings;
			}
		}

		/// <summary>
		/// Get a list of all escalations for an event.
		/// </summary>
		public EscalationCollection Escalations
		{
			get
			{
				if (_escalations == null)
					_escalations = new EscalationCollection(this);
				return _escalations;
			}

		}

		/// <summary>
		/// Get a list of all available actions for an event.
		/// </summary>
		public EventActionCollection Actions
		{
			get
			{
				if (_actions == null)
					_actions = new EventActionCollection(this);
				return _actions;
			}
		}

		/// <summary>
		/// Gets the parent activity of the event
		/// </summary>
		public Activity Activity
		{
			// Gives null when the container is missing or is not an Activity. Project,
			// ContainedList, Verbs and the verb handlers all stop at that null.
			get { return Container as Activity; }
			internal set { Container = value; }
		}

		#endregion

		/// <summary>
		/// Indicates wheter to ignore authentication or not.
		/// </summary>
		public bool IgnoreAuthentication
		{
			get { return _ignoreAuthentication; }
			set { OnNotifyPropertyChanged("IgnoreAuthentication", ref _ignoreAuthentication, value); }
		}

		/// <summary>
		/// These private Guid keys are set without change notification. OnLoad also writes them
		/// directly when only a Guid was saved.
		/// </summary>
		Guid ExceptionGuid
		{
			get { return _exceptionGuid; }
			set { _exceptionGuid = value; }
		}

		Guid EventItemGuid
		{
			get { return _eventItemGuid; }
			set { _eventItemGuid = value; }
		}

		Guid SucceedingRuleGuid
		{
			get { return _succeedingRuleGuid; }
			set { _succeedingRuleGuid = value; }
		}

		/// <summary>
		/// Gets or sets the current event item
		/// </summary>
		public EventItem EventItem
		{
			get
			{
				// Resolves the item through the layering support using the stored Guid. The cast
				// assumes the layer holds an EventItem under that key.
				EventItem item = (EventItem)ExecutableItem.GetLayeredExecutableItem(this, EventItemGuid);
				if (item != null && _eventItem != item)
					_eventItem = item;
				return _eventItem;
			}
			// Order matters here. The change starts, then SetLayeredExecutableItem receives the
			// new value and the current value read through the getter, then the change completes.
			set
			{
				// fire property change
				OnNotifyBeginPropertyChanged("EventItem", ref _eventItem, value, true);

				// this call ensures that if there is a parent, the item is set active in the execution layer
				Guid eventItemGuid = ExecutableItem.SetLayeredExecutableItem(this, value, EventItem);

				// fire property change complete
				OnNotifyEndPropertyChanged("EventItem", ref _eventItem, value, true);

				// The new Guid is stored last. While SetLayeredExecutableItem runs, the getter in
				// the third argument still resolves with the previous key and returns the item
				// being replaced.
				EventItemGuid = eventItemGuid;
			}
		}

		/// <summary>
		/// Gets or sets the current event exception
		/// </summary>
		public ExceptionRule Exception
		{
			get
			{
				ExceptionRule item = (ExceptionRule)ExecutableItem.GetLayeredExecutableItem(this, ExceptionGuid);
				if (item != null && _exception != item)
					_exception = item;
				return _exception;
			}
			set
			{
				// fire property change
				OnNotifyBeginPropertyChanged("Exception", ref _exception, value, true);

				// this call ensures that if there is a parent, the item is set active in the execution layer
				Guid exceptionGuid = ExecutableItem.SetLayeredExecutableItem(this, value, Exception);

				// fire property change complete
				OnNotifyEndPropertyChanged("Exception", ref _exception, value, true);

				// Stored after the end notification, following the same order as EventItem.
				ExceptionGuid = exceptionGuid;
			}
		}

		/// <summary>
		/// Gets / sets the expected duration for this event to complete.
		/// </summary>
		public int ExpectedDuration
		{
			get { return _expectedDuration; }
			set { OnNotifyPropertyChanged("ExpectedDuration", ref _expectedDuration, value); }
		}

		/// <summary>
		/// Gets / sets the priority of this event.
		/// </summary>
		public int Priority
		{
			get { return _priority; }
			set { OnNotifyPropertyChanged("Priority", ref _priority, value); }
		}

		/// <summary>
		/// Gets the project in which this event exists
		/// </summary>
		public IProject Project
		{
			get
			{
				// Null while the event is not attached to an activity.
				if (Activity == null)
					return null;
				else
					return Activity.Project;
			}
		}

		/// <summary>
		/// Indicates if this event utilizes a transaction when executing the event.
		/// </summary>
		public bool Transaction
		{
			get { return _transaction; }
			set { OnNotifyPropertyChanged("Transaction", ref _transaction, value); }
		}

		/// <summary>
		/// Gets or sets the <see cref="EventTypes"/> of this <see cref="Event"/>
		/// </summary>
		public EventTypes Type
		{
			get { return _type; }
			set { OnNotifyPropertyChanged("Type", ref _type, value); }
		}

		/// <summary>
		/// Field image for the event.
		/// </summary>
		public virtual K2Image Image
		{
			// Derived events change the default picture by overriding CreateImage. The first read
			// caches the result.
			get
			{
				if (_image == null)
					_image = CreateImage();
				return _image;
			}
			protected set
			{
				OnNotifyPropertyChanged("Image", ref _image, value);
			}
		}

		/// <summary>
		/// Gets a list of all managed execution items active for this event.
		/// </summary>
		public ExecutableItem[] ExecutableItems
		{
			get
			{
				// Items are collected in this order: event item, succeeding rule, exception.
				// Action and escalation items are added only for Client events, so a Server event
				// leaves them out even when those collections have entries.
				List<ExecutableItem> items = new List<ExecutableItem>();
				if (EventItem != null)
					items.Add(EventItem);
				if (SucceedingRule != null)
					items.Add(SucceedingRule);
				if (Exception != null)
					items.Add(Exception);
				if (Type == EventTypes.Client)
				{
					foreach (EventAction action in Actions)
						items.AddRange(action.ExecutableItems);
					foreach (Escalation escalation in Escalations)
						items.AddRange(escalation.ExecutableItems);
				}

				return items.ToArray();
			}
		}

		/// <summary>
		/// Gets the succeeding rule on the event.
		/// </summary>
		public EventSucceedingRule SucceedingRule
		{
			get
			{
				// Same layered lookup as EventItem, keyed by SucceedingRuleGuid.
				EventSucceedingRule item = (EventSucceedingRule)ExecutableItem.GetLayeredExecutableItem(this, SucceedingRuleGuid);
				if (item != null && _succeedingRule != item)
					_succeedingRule = item;
				return _succeedingRule;
			}
			set
			{
				// fire property change
				OnNotifyBeginPropertyChanged("SucceedingRule", ref _succeedingRule, value, true);

				// this call ensures that if there is a parent, the item is set active in the execution layer
				Guid succeedingRuleGuid = ExecutableItem.SetLayeredExecutableItem(this, value, SucceedingRule);

				// fire property change complete
				OnNotifyEndPropertyChanged("SucceedingRule", ref _succeedingRule, value, true);

				// Stored after the end notification, so the getter passed to
				// SetLayeredExecutableItem above still used the old key.
				SucceedingRuleGuid = succeedingRuleGuid;
			}
		}

		/// <summary>
		/// Gets or sets the wizard definition for the event.
		/// </summary>
		public WizardDefinition WizardDefinition
		{
			get { return _wizardDefinition; }
			set { OnNotifyPropertyChanged<WizardDefinition>("WizardDefinition", ref _wizardDefinition, value); }
		}

		/// <summary>
		/// Creates the image for this Event.
		/// </summary>
		/// <returns></returns>
		protected virtual K2Image CreateImage()
		{
			// Default image built from a XAML resource. Derived types may return another image.
			return new K2Image(Resources.DefaultWizardImageXAML);
		}

		/// <summary>
		/// Handles loading the persisted data about events.
		/// </summary>
		/// <param name="content">Object containing persisted content.</param>
		protected override void OnLoad(ISerializationInfo content)
		{
			// Base state loads first. Each property below is applied only if present, so an absent
			// value keeps the field's current value, for example Priority stays at 1.
			base.OnLoad(content);

			if (content.HasProperty("ExpectedDuration"))
				ExpectedDuration = content.GetPropertyAsInteger("ExpectedDuration");
			if (content.HasProperty("Priority"))
				Priority = content.GetPropertyAsInteger("Priority");
			if (content.HasProperty("Transaction"))
				Transaction = content.GetPropertyAsBoolean("Transaction");
			if (content.HasProperty("IgnoreAuthentication"))
				IgnoreAuthentication = content.GetPropertyAsBoolean("IgnoreAuthentication");

			// Entries load into the collection created by the property getter, with the
			// dictionary's instance handler building each K2Field.
			if (content.HasProperty("CustomConfigurationSettings"))
				content.GetListOfNonPublicPersitableObject("CustomConfigurationSettings", this.CustomConfigurationSettings, PersistableObjectDictionary<K2Field>.GetInstanceHandler);

			// A succeeding rule saved inline is assigned through the setter, so it passes through
			// the layer. A rule saved as a Guid is only keyed here and then bound to its parent
			// through the container stack.
			if (content.HasProperty("SucceedingRule"))
			{
				this.SucceedingRule = (EventSucceedingRule)content.GetPropertyAsPersistableObject("SucceedingRule");
			}
			else if (content.HasProperty("SucceedingRuleGuid"))
			{
				// Written to the key directly, without a layer call, before
				// SetExecutableItemParent links the item.
				SucceedingRuleGuid = content.GetPropertyAsGuid("SucceedingRuleGuid");
				ExecutableItem.SetExecutableItemParent(this, content.ContainerStack, SucceedingRuleGuid);
			}

			if (content.HasProperty("Exception"))
			{
				Exception = (ExceptionRule)content.GetPropertyAsPersistableObject("Exception");
			}
			else if (content.HasProperty("ExceptionGuid"))
			{
				// Exception uses the same two forms, inline object or Guid, as the succeeding rule
				// above.
				ExceptionGuid = content.GetPropertyAsGuid("ExceptionGuid");
				ExecutableItem.SetExecutableItemParent(this, content.ContainerStack, ExceptionGuid);
			}

			if (content.HasProperty("EventItem"))
			{
				this.EventItem = (EventItem)content.GetPropertyAsPersistableObject("EventItem");
			}
			else if (content.HasProperty("EventItemGuid"))
			{
				// Event item uses the same two forms, inline object or Guid.
				EventItemGuid = content.GetPropertyAsGuid("EventItemGuid");
				ExecutableItem.SetExecutableItemParent(this, content.ContainerStack, EventItemGuid);
			}

			if (content.HasProperty("WizardDefinition"))
				WizardDefinition = (WizardDefinition)content.GetPropertyAsPersistableObject("WizardDefinition");

			// An event saved without a Type loads as a Server event.
			if (content.HasProperty("Type"))
			{
				Type = (EventTypes)content.GetPropertyAsEnum("Type", typeof(EventTypes));
			}
			else
			{
				Type = EventTypes.Server;
			}

			// load actions
			if (content.HasProperty("Actions"))
				content.GetListProperty("Actions", Actions);
			// load escalations
			if (content.HasProperty("Escalations"))
				content.GetListProperty("Escalations", Escalations);

			// Clears the modified state after all the assignments above have run through change
			// notification.
			SetModified(false);
		}

		/// <summary>
		/// Persists the current object for serialization.
		/// </summary>
		/// <param name="content">Object containing persisted content.</param>
		protected override void OnSave(ISerializationInfo content)
		{
			// Only non-default values are written: a duration of 0, a priority of 1, false flags
			// and empty or never-created collections are all left out.
			base.OnSave(content);

			if (_expectedDuration != 0)
				content.SetProperty("ExpectedDuration", _expectedDuration);

			if (_priority != 1)
				content.SetProperty("Priority", _priority);

			if (_transaction)
				content.SetProperty("Transaction", _transaction);

			if (_ignoreAuthentication)
				content.SetProperty("IgnoreAuthentication", _ignoreAuthentication);

			if (_customConfigurationSettings != null && _customConfigurationSettings.Count > 0)
				content.SetListProperty("CustomConfigurationSettings", _customConfigurationSettings);

			// An exception with no container is written inline. Otherwise only its Guid string is
			// written, and OnLoad resolves it through SetExecutableItemParent. With a null
			// exception and an empty Guid, nothing is written.
			if (Exception != null && Exception.Container == null)
				content.SetProperty("Exception", Exception);
			else if (!ExceptionGuid.Equals(Guid.Empty))
				content.SetProperty("ExceptionGuid", ExceptionGuid.ToString());

			// The event item follows the same inline-or-Guid rule as the exception.
			if (EventItem != null && EventItem.Container == null)
				content.SetProperty("EventItem", EventItem);
			else if (!EventItemGuid.Equals(Guid.Empty))
				content.SetProperty("EventItemGuid", EventItemGuid.ToString());

			// The succeeding rule follows the same inline-or-Guid rule.
			if (SucceedingRule != null && SucceedingRule.Container == null)
				content.SetProperty("SucceedingRule", SucceedingRule);
			else if (!SucceedingRuleGuid.Equals(Guid.Empty))
				content.SetProperty("SucceedingRuleGuid", SucceedingRuleGuid.ToString());


			// escalations
			if (_escalations != null && _escalations.Count > 0)
				content.SetListProperty("Escalations", _escalations);

			// actions
			if (_actions != null && _actions.Count > 0)
				content.SetListProperty("Actions", _actions);

			// Left out when Type equals the enum's default value.
			if (Type != default(EventTypes))
				content.SetProperty("Type", Type);

			// wizard
			if (_wizardDefinition != null)
				content.SetProperty("WizardDefinition", _wizardDefinition);
		}

		/// <summary>
		/// Creates a clone of the event.
		/// </summary>
		/// <typeparam name="T">The type of clone result. Must be derived from Event.</typeparam>
		/// <returns>A clone of the requested type.</returns>
		public override T Clone<T>()
		{
			// The base clone is made first, then the simple settings are copied. The layered items
			// are copied with EnsureClonedInstance and assigned through the clone's setters, so
			// they go through SetLayeredExecutableItem like any other assignment.
			Event item = base.Clone<Event>();
			item.ExpectedDuration = ExpectedDuration;
			item.Priority = Priority;
			item.Transaction = Transaction;
			item.IgnoreAuthentication = IgnoreAuthentication;
			item.Type = Type;

			if (Exception != null)
				item.Exception = EnsureClonedInstance<ExceptionRule>(Exception);

			if (EventItem != null)
				item.EventItem = EnsureClonedInstance<EventItem>(EventItem);

			if (SucceedingRule != null)
				item.SucceedingRule = EnsureClonedInstance<EventSucceedingRule>(SucceedingRule);

			// Each collection is copied only if this event has created it. The clone's collection
			// is cleared first so it ends up holding only copies of this event's entries.
			if (_customConfigurationSettings != null)
			{
				item.CustomConfigurationSettings.Clear();
				foreach (PersistableObjectDictionaryEntry entry in this.CustomConfigurationSettings)
				{
					// The keys are reused, and each K2Field value is cloned on its own.
					item.CustomConfigurationSettings.Add(entry.Key, entry.Value.Clone<K2Field>());
				}
			}

			if (_escalations != null)
			{
				item.Escalations.Clear();
				foreach (Escalation escalation in Escalations)
				{
					item.Escalations.Add(escalation.Clone<Escalation>());
				}
			}

			if (_actions != null)
			{
				item.Actions.Clear();
				foreach (EventAction action in Actions)
					item.Actions.Add(action.Clone<EventAction>());
			}

			if (_wizardDefinition != null)
				item.WizardDefinition = _wizardDefinition.Clone<WizardDefinition>();

			// Gives null when the cloned object is not a T.
			return item as T;
		}

		protected override void Dispose(bool disposing)
		{
			// Later calls return here, so Dispose runs once.
			if (IsDisposed)
			{
				return;
			}

			// Owned collections, the wizard and the image are disposed only on the disposing path.
			// The three layered items are not disposed here, and their references are only cleared
			// below.
			if (disposing)
			{
				if (_actions != null)
				{
					_actions.Dispose();
				}

				if (_customConfigurationSettings != null)
				{
					_customConfigurationSettings.Dispose();
				}

				if (_escalations != null)
				{
					_escalations.Dispose();
				}

				if (_wizardDefinition != null)
				{
					_wizardDefinition.Dispose();
				}

				if (_image != null)
				{
					_image.Dispose();
				}
			}

			// References are cleared on both paths, so a lazy getter read afterwards would build
			// fresh objects.
			_actions = null;
			_customConfigurationSettings = null;
			_escalations = null;
			_eventItem = null;
			_exception = null;
			_succeedingRule = null;
			_wizardDefinition = null;
			_image = null;

			base.Dispose(disposing);
		}

		/// <summary>
		/// Gets the persisted object name)
		/// </summary>
		protected sealed override string SerializationName
		{
			// Sealed, so every derived event persists under the same serialization name.
			get { return "Event"; }
		}

		/// <summary>
		/// Performs validation on this event and all child events.
		/// </summary>
		/// <returns></returns>
		protected override ValidationErrorCollection Validate()
		{
			// A missing EventItem adds a validation error. Existing layered items add their own
			// validation results.
			ValidationErrorCollection result = base.Validate();

			if (EventItem == null)
				result.Add(new ValidationError(SourceCode.Workflow.Authoring.Resources.ValidationErrorEscalationHasNoRule, this));
			else
				result.AddRange(((IValidationContainer)EventItem).Validate());

			if (Exception != null)
				result.AddRange(((IValidationContainer)Exception).Validate());

			if (SucceedingRule != null)
				result.AddRange(((IValidationContainer)SucceedingRule).Validate());

			return result;
		}

		/// <summary>
		/// Gets the list of contained items (used by base implementations to managed name validation between peers)
		/// </summary>
		protected sealed override System.Collections.IEnumerable ContainedList
		{
			get
			{
				// Name checks compare the event with the other events of its activity. Nothing is
				// returned when the event is detached.
				if (Activity == null)
					return null;
				else
					return Activity.Events;
			}
		}

		/// <summary>
		/// Gets the verbs present on this event.
		/// </summary>
		public override WorkflowDesignerVerbCollection Verbs
		{
			get
			{
				// Adds nothing to the base verbs unless the event sits in an activity whose
				// process offers an IDocumentService.
				WorkflowDesignerVerbCollection result = base.Verbs;

				if (Activity != null)
				{
					if (Activity.Process != null)
					{
						if (Activity.Process.GetService(typeof(IDocumentService)) != null)
						{
							// When the current layer is the default layer, no override or reset
							// verbs are offered. In any other layer, an item already in that
							// layer's list gets Reset, otherwise Override.
							bool layered = Activity.Process.DefaultExecutionLayer == Activity.Process.CurrentExecutionLayer;
							// View-code verbs also need the licensed feature checked here.
							bool allowCodeEditing = SourceCode.Framework.K2LicenseProvider.IsFeatureEnabled("Allow Code Editing");

							if (EventItem != null && EventItem.Extender != null)
							{
								// The code view is offered only when the extender has at least one
								// code file.
								if (EventItem.Extender.CodeFiles.Count > 0 && allowCodeEditing)
									result.Add(new WorkflowDesignerVerb(SourceCode.Workflow.Authoring.Resources.ViewEventItemCodeDesignerVerb, ShowCode, WorkflowDesignerVerbGroups.ShowCodeGroup));

								if (!layered)
								{
									if (Activity.Process.CurrentExecutionLayer.ExecutableItems.Contains(EventItem))
										result.Add(new WorkflowDesignerVerb(SourceCode.Workflow.Authoring.Resources.ResetEventItemDesignerVerb, ResetEventItem));
									else
										result.Add(new WorkflowDesignerVerb(SourceCode.Workflow.Authoring.Resources.OverrideEventItemDesignerVerb, OverrideEventItem));
								}
							}

							if (Exception != null && Exception.Extender != null)
							{
								if (Exception.Extender.CodeFiles.Count > 0 && allowCodeEditing)
									result.Add(new WorkflowDesignerVerb(SourceCode.Workflow.Authoring.Resources.ViewExceptionCodeDesignerVerb, ShowExceptionCode, WorkflowDesignerVerbGroups.ShowCodeGroup));

								if (!layered)
								{
									if (Activity.Process.CurrentExecutionLayer.ExecutableItems.Contains(Exception))
										result.Add(new WorkflowDesignerVerb(SourceCode.Workflow.Authoring.Resources.ResetExceptionDesignerVerb, ResetException));
									else
										result.Add(new WorkflowDesignerVerb(SourceCode.Workflow.Authoring.Resources.OverrideExceptionDesignerVerb, OverrideException));
								}
							}

							if (SucceedingRule != null && SucceedingRule.Extender != null)
							{
								if (SucceedingRule.Extender.CodeFiles.Count > 0 && allowCodeEditing)
									result.Add(new WorkflowDesignerVerb(SourceCode.Workflow.Authoring.Resources.ViewEventSucceedingRuleCodeDesignerVerb, ShowSucceedingRuleCode, WorkflowDesignerVerbGroups.ShowCodeGroup));

								if (!layered)
								{
									if (Activity.Process.CurrentExecutionLayer.ExecutableItems.Contains(SucceedingRule))
										result.Add(new WorkflowDesignerVerb(SourceCode.Workflow.Authoring.Resources.ResetEventSucceedingRuleDesignerVerb, ResetSucceedingRule));
									else
										result.Add(new WorkflowDesignerVerb(SourceCode.Workflow.Authoring.Resources.OverrideEventSucceedingRuleDesignerVerb, OverrideSucceedingRule));
								}
							}

							// Each action verb stores the action name in Properties["ActionName"],
							// which the handlers use to find the action again when clicked.
							foreach (EventAction action in this.Actions)
							{
								if (action.ActionItem != null)
								{
									WorkflowDesignerVerb verb;
									// For actions, the code view is added whenever code editing is
									// allowed, with no check of code file count.
									if (allowCodeEditing)
									{
										verb = new WorkflowDesignerVerb(String.Format(SourceCode.Workflow.Authoring.Resources.ViewActionItemCodeDesignerVerb, action.Name), ShowCodeForAction, WorkflowDesignerVerbGroups.EventActionsGroup);

										verb.Properties["ActionName"] = action.Name;
										result.Add(verb);
									}
									if (!layered)
									{
										if (Activity.Process.CurrentExecutionLayer.ExecutableItems.Contains(action.ActionItem))
										{
											verb = new WorkflowDesignerVerb(String.Format(SourceCode.Workflow.Authoring.Resources.ResetActionItemDesignerVerb, action.Name), ResetActionItem);
											verb.Properties["ActionName"] = action.Name;
											result.Add(verb);
										}
										else
										{
											verb = new WorkflowDesignerVerb(String.Format(SourceCode.Workflow.Authoring.Resources.OverrideActionItemDesignerVerb, action.Name), OverrideActionItem);
											verb.Properties["ActionName"] = action.Name;
											result.Add(verb);
										}
									}
								}
							}

						}
					}
				}

				return result;
			}
		}

		/// <summary>
		/// Fills in an empty name on an EventAction or Escalation, unique among its peers in this
		/// event. Named items and other types are left unchanged.
		/// </summary>
		internal void EnsureName(K2Object item)
		{
			if (string.IsNullOrEmpty(item.Name))
			{
				if (item is EventAction)
				{
					item.Name = NameGenerationService.GenerateUniqueName(Actions, item);
				}
				else if (item is Escalation)
				{
					item.Name = NameGenerationService.GenerateUniqueName(Escalations, item);
				}
			}
		}

		#region verb implementation

		/// <summary>
		/// Reset removes the item from the current layer's list and Override adds it there. Both do
		/// nothing when there is no activity or process.
		/// </summary>
		void ResetEventItem(object sender, EventArgs e)
		{
			if (Activity != null && Activity.Process != null)
				Activity.Process.CurrentExecutionLayer.ExecutableItems.Remove(EventItem);
		}

		void OverrideEventItem(object sender, EventArgs e)
		{
			if (Activity != null && Activity.Process != null)
				Activity.Process.CurrentExecutionLayer.ExecutableItems.Add(EventItem);
		}

		void ResetException(object sender, EventArgs e)
		{
			if (Activity != null && Activity.Process != null)
				Activity.Process.CurrentExecutionLayer.ExecutableItems.Remove(Exception);
		}

		void OverrideException(object sender, EventArgs e)
		{
			if (Activity != null && Activity.Process != null)
				Activity.Process.CurrentExecutionLayer.ExecutableItems.Add(Exception);
		}

		void ResetActionItem(object sender, EventArgs e)
		{
			if (Activity != null && Activity.Process != null)
			{
				WorkflowDesignerVerb verb = sender as WorkflowDesignerVerb;
				if (verb != null)
				{
					if (verb.Properties.Contains("ActionName"))
					{
						// The action is looked up by the name stored on the verb at click time,
						// not captured when the verb was built.
						EventAction action = Actions[verb.Properties["ActionName"].ToString()];
						if (action != null && action.ActionItem != null)
							Activity.Process.CurrentExecutionLayer.ExecutableItems.Remove(action.ActionItem);
					}
				}
			}
		}

		void OverrideActionItem(object sender, EventArgs e)
		{
			if (Activity != null && Activity.Process != null)
			{
				WorkflowDesignerVerb verb = sender as WorkflowDesignerVerb;
				if (verb != null)
				{
					if (verb.Properties.Contains("ActionName"))
					{
						// Same name lookup as ResetActionItem, but it adds the action item to the
						// current layer.
						EventAction action = Actions[verb.Properties["ActionName"].ToString()];
						if (action != null && action.ActionItem != null)
							Activity.Process.CurrentExecutionLayer.ExecutableItems.Add(action.ActionItem);
					}
				}
			}
		}

		/// <summary>
		/// Opens the extender's code window only when a succeeding rule with an extender exists.
		/// </summary>
		void ShowSucceedingRuleCode(object sender, EventArgs e)
		{
			if (SucceedingRule != null && SucceedingRule.Extender != null)
				SucceedingRule.Extender.OpenWindow();
		}

		void ResetSucceedingRule(object sender, EventArgs e)
		{
			if (Activity != null && Activity.Process != null)
				Activity.Process.CurrentExecutionLayer.ExecutableItems.Remove(SucceedingRule);
		}

		void OverrideSucceedingRule(object sender, EventArgs e)
		{
			if (Activity != null && Activity.Process != null)
				Activity.Process.CurrentExecutionLayer.ExecutableItems.Add(SucceedingRule);
		}

		/// <summary>
		/// Finds the action by the verb's stored name and opens its item's code window if an
		/// extender exists.
		/// </summary>
		void ShowCodeForAction(object sender, EventArgs e)
		{
			WorkflowDesignerVerb verb = sender as WorkflowDesignerVerb;
			if (verb != null)
			{
				if (verb.Properties.Contains("ActionName"))
				{
					EventAction action = Actions[verb.Properties["ActionName"].ToString()];
					if (action != null && action.ActionItem != null && action.ActionItem.Extender != null)
						action.ActionItem.Extender.OpenWindow();
				}
			}
		}

		void ShowExceptionCode(object sender, EventArgs e)
		{
			if (Exception != null && Exception.Extender != null)
				Exception.Extender.OpenWindow();
		}

		/// <summary>
		/// Opens the code window of the event item's extender.
		/// </summary>
		void ShowCode(object sender, EventArgs e)
		{
			if (EventItem != null && EventItem.Extender != null)
				EventItem.Extender.OpenWindow();
		}
		#endregion
	}
}
