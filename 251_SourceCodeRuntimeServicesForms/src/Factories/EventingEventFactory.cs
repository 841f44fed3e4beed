/*
 * Builds and reapplies metadata for one form event rule, as one link in a chain of factories that
 * hand off to each other. Generate places a rule complex type under the event state's "Rules" node
 * or the root one, adds GUID members when asked, and records a reference to the event's source
 * control or parameter, labelled with the first handler's action. It then always passes the
 * handlers to the handler collection factory, even when the rule type itself is skipped.
 * ApplyChanges reads references from the root complex type back into the event's properties and
 * source fields, then passes the handlers down the same way.
 */
using System;
using System.ComponentModel.Composition;
using SourceCode.ComponentModel;
using SourceCode.Forms.Authoring.Eventing;

namespace SourceCode.Runtime.Services.Forms.Factories
{
	/// <summary>
	/// <see cref="SourceCode.Forms.Authoring.Eventing.Event"/> Factory
	/// </summary>
	[Export(typeof(IEventingEventFactory))]
	public class EventingEventFactory : BaseFactory<SourceCode.Forms.Authoring.Eventing.Event>, IEventingEventFactory
	{
		/// <summary>
		/// The Handler Collection Factory.
		/// </summary>
		[Import(typeof(IEventingHandlerCollectionFactory))]
		IEventingHandlerCollectionFactory _handlersFactory;

		/// <summary>
		/// Forms Session Data
		/// </summary>
		[Import(typeof(IFormsSessionData))]
		internal IFormsSessionData _formsSessionData;

		/// <summary>
		/// Forms Find Reference
		/// </summary>
		[Import(typeof(IFormsFindReference))]
		private IFormsFindReference _findReference;

		/// <summary>
		/// Set by Dispose; every public entry point checks it before using the imported factories
		/// and services.
		/// </summary>
		private bool disposed;

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="EventingEventFactory"/> class.
		/// </summary>
		public EventingEventFactory()
			: base() { }

		#endregion

		#region Methods

		#region public override void Generate(SourceCode.Forms.Authoring.Eventing.Event instance, GetItemOptions options, ref GetItemResult itemResult)

		/// <summary>
		/// Generate the Meta-Data for a specified Event instance.
		/// </summary>
		/// <param name="instance">The <see cref="SourceCode.Forms.Authoring.Eventing.Event"/> instance.</param>
		/// <param name="options">Options offer the instructions to the recursive generator.</param>
		/// <param name="itemResult">Holds the Generated MetaData Result</param>
		/// <exception cref="ObjectDisposedException">The factory has already been disposed.</exception>
		/// <exception cref="ArgumentNullException">An expected parameter value is null.</exception>
		public override void Generate(SourceCode.Forms.Authoring.Eventing.Event instance, GetItemOptions options, ref GetItemResult itemResult)
		{
			if (this.disposed)
				throw new ObjectDisposedException(this.GetType().FullName);

			// Both checks come before the instance check, so a null event with a null result or
			// options still throws.
			if (itemResult == null) throw new ArgumentNullException("itemResult");
			if (options == null) throw new ArgumentNullException("options");

			// Excluded events and events of Unknown type produce nothing at all, including their
			// handlers.
			if (instance != null && !instance.Exclude() && instance.EventType != EventType.Unknown)
			{
				if (options.Contains(GetOptionFlags.Events))
				{
					ComplexType eventComplexType = null;
					// The rule goes under the "Rules" node of the state's complex type when that
					// state has one; a null state, or a state with no generated type, falls back
					// to the root "Rules" node.
					if (instance.State != null)
					{
						ComplexType node = itemResult.Result().GetComplexType(instance.State);
						if (node != null)
							eventComplexType = node.GetNestedComplexType("Rules");
					}

					if (eventComplexType == null)
						eventComplexType = itemResult.Result().GetNestedComplexType("Rules");

					ComplexType eventRuleComplexType = new ComplexType(instance.GetRuleName(true), eventComplexType.CreateChildNamespace(), Constants.BaseTypes.RuleBaseType)
						{
							DisplayName = this._formsSessionData.GetRuleDisplayName(instance, true)
						};

					// These members are only added when GUID output is requested; only Guid is
					// private, and Guid and DefinitionID are flagged unique while InstanceID, Name
					// and SourceType are not.
					if (options.Contains(GetOptionFlags.Guids))
					{
						eventRuleComplexType.AddMember(new Property(
							name: "Guid",
							ns: eventRuleComplexType.CreateChildNamespace(),
							returnType: new TypeRef(DataType.Guid),
							modifierAttributes: AssignableModifiers.Readable,
							value: new ValueRef(instance.Guid),
							unique: true)
						{
							Scope = MemberScope.Private,
						});

						eventRuleComplexType.AddMember(new Property(
							name: "DefinitionID",
							ns: eventRuleComplexType.CreateChildNamespace(),
							returnType: new TypeRef(DataType.Guid),
							modifierAttributes: AssignableModifiers.Readable,
							value: new ValueRef(instance.DefinitionGuid),
							unique: true)
						);

						eventRuleComplexType.AddMember(new Property(
							name: "InstanceID",
							ns: eventRuleComplexType.CreateChildNamespace(),
							returnType: new TypeRef(DataType.Guid),
							modifierAttributes: AssignableModifiers.Readable,
							value: new ValueRef(instance.InstanceGuid))
						);

						eventRuleComplexType.AddMember(new Property(
							name: "Name",
							ns: eventRuleComplexType.CreateChildNamespace(),
							returnType: new TypeRef(DataType.Text),
							modifierAttributes: AssignableModifiers.Readable,
							value: new ValueRef(instance.Name))
						);

						eventRuleComplexType.AddMember(new Property(
							name: "SourceType",
							ns: eventRuleComplexType.CreateChildNamespace(),
							returnType: new TypeRef(DataType.Text),
							modifierAttributes: AssignableModifiers.Readable,
							value: new ValueRef(instance.SourceType.ToString()))
						);

					}

					// References are only built for events that are not references themselves and
					// have a property collection.
					if (options.Contains(GetOptionFlags.ReferenceGuid | GetOptionFlags.ReferenceStringName | GetOptionFlags.ReferenceStringValue | GetOptionFlags.ReferenceStringDisplayName) &&
						  instance.Properties != null &&
						  instance.IsReference == false)
					{
						// Other source types get no reference member, but their rule type is still
						// added below.
						if (instance.SourceType == EventSourceType.Control ||
								instance.SourceType == EventSourceType.InputParameter ||
								instance.SourceType == EventSourceType.OutputParameter)
						{
							// Item1 of the result is the GUID of the view or form that holds the
							// source, and Item2 tells which of the two it is; the event's own
							// instance GUID is passed as the subform instance while the instance
							// GUID argument is left empty.
							var targetSubFormArtifactTypeAndGuid = this._findReference.FindSourceArtifactTypeAndGuid(instance,
								instanceGuid: Guid.Empty, subFormGuid: instance.SubFormGuid, subFormInstanceGuid: instance.InstanceGuid);

							// Stays null when the artifact is neither a view nor a form, in which
							// case AddEventReference adds nothing.
							PropertyRef propertyRef = null;
							if (instance.SourceType == EventSourceType.Control)
							{
								if (targetSubFormArtifactTypeAndGuid.Item2 == FormsArtifactType.View)
								{
									// Control lookups also pass the event's source name and
									// display name, which the parameter lookups below do not.
									propertyRef = this._findReference.FindReferenceViewControl(
											viewGuid: targetSubFormArtifactTypeAndGuid.Item1,
											controlGuid: instance.SourceGuid,
											options: options,
											findoptions: FindOptionFlags.ConstructDummyIfNotFound
											, sourceName: instance.SourceName
											, sourceDisplayName: instance.SourceDisplayName
											);
								}
								else if (targetSubFormArtifactTypeAndGuid.Item2 == FormsArtifactType.Form)
								{
									propertyRef = this._findReference.FindReferenceFormControl(
										formGuid: targetSubFormArtifactTypeAndGuid.Item1,
										controlGuid: instance.SourceGuid,
										options: options,
										findoptions: FindOptionFlags.ConstructDummyIfNotFound
										, sourceName: instance.SourceName
										, sourceDisplayName: instance.SourceDisplayName
										);
								}
							}
							else if ((instance.SourceType == EventSourceType.OutputParameter) ||
											 (instance.SourceType == EventSourceType.InputParameter))
							{
								if (targetSubFormArtifactTypeAndGuid.Item2 == FormsArtifactType.View)
								{
									propertyRef = this._findReference.FindReferenceViewParameter(
										viewGuid: targetSubFormArtifactTypeAndGuid.Item1,
										parameterGuid: instance.SourceGuid, options: options,
										findoptions: FindOptionFlags.ConstructDummyIfNotFound);
								}
								else if (targetSubFormArtifactTypeAndGuid.Item2 == FormsArtifactType.Form)
								{
									propertyRef = this._findReference.FindReferenceFormParameter(
										formGuid: targetSubFormArtifactTypeAndGuid.Item1,
										parameterGuid: instance.SourceGuid,
										options: options,
										findoptions: FindOptionFlags.ConstructDummyIfNotFound);
								}
							}

							// The reference is attached to the rule type before that type is added
							// to its parent.
							AddEventReference(instance, eventRuleComplexType, propertyRef, itemResult);
						}
					}

					// Added before the handlers are generated: the handler factory looks up the
					// handler's event with GetComplexType and otherwise falls back to the root
					// "Handlers" node, so this order lets that lookup see the rule just added.
					eventComplexType.AddMember(eventRuleComplexType);
				}

				// Runs whether or not the Events option is set, so handler metadata can be
				// generated without event rules.
				this._handlersFactory.Generate(instance.Handlers, options, ref itemResult);
			}
		}

		#endregion

		#region private void AddEventReference(SourceCode.Forms.Authoring.Eventing.Event instance, ComplexType ctRule, PropertyRef propertyRef, GetItemResult itemResult)

		/// <summary>
		/// Add an Event Action Reference
		/// </summary>
		/// <param name="instance">Target Event Instance</param>
		/// <param name="ctRule">Rule Complex Type</param>
		/// <param name="propertyRef">Property Reference</param>
		/// <param name="itemResult">Item Result</param>
		private void AddEventReference(SourceCode.Forms.Authoring.Eventing.Event instance, ComplexType ctRule, PropertyRef propertyRef, GetItemResult itemResult)
		{
			if (propertyRef != null)
			{
				// The label stays empty when there are no handlers, or the first handler has
				// neither actions nor a single action.
				string actionName = string.Empty;
				if (instance.Handlers != null && instance.Handlers.Count > 0)
				{
					// Only the first handler is consulted; its action list wins over its single
					// Action. For example, a first handler whose Actions list holds two actions is
					// labelled with the display name of the first of them.
					if (instance.Handlers[0].Actions != null && instance.Handlers[0].Actions.Count > 0)
					{
						actionName = _formsSessionData.GetActionDisplayName(instance.Handlers[0].Actions[0]);
					}
					else if (instance.Handlers[0].Action != null)
					{
						actionName = _formsSessionData.GetActionDisplayName(instance.Handlers[0].Action);
					}
				}
				itemResult.AddReference(propertyRef, actionName, ctRule);
			}
		}

		#endregion

		#region public override void ApplyChanges(ComplexType rootComplexType, SourceCode.Forms.Authoring.Eventing.Event instance)

		/// <summary>
		/// Applies Changes from the Meta-Data to the specified Event instance.
		/// </summary>
		/// <param name="rootComplexType">The <see cref="ComplexType"/> containing the Changes.</param>
		/// <param name="instance">The <see cref="SourceCode.Forms.Authoring.Eventing.Event"/> instance.</param>
		/// <exception cref="ObjectDisposedException">The factory has already been disposed.</exception>
		public override void ApplyChanges(ComplexType rootComplexType, SourceCode.Forms.Authoring.Eventing.Event instance)
		{
			if (this.disposed)
				throw new ObjectDisposedException(this.GetType().FullName);

			// Unlike Generate, events of Unknown type are not skipped here, only excluded ones.
			if (instance != null && !instance.Exclude())
			{
				if (instance.SourceType == EventSourceType.Control ||
						instance.SourceType == EventSourceType.InputParameter ||
						instance.SourceType == EventSourceType.OutputParameter)
				{
					// Looks for the first property naming a view or form and lets the matching
					// reference in the root complex type update it.
					foreach (SourceCode.Forms.Authoring.Property prop in instance.Properties)
					{
						PropertyRef objectRef = null;

						if (string.Equals(prop.Name, "ViewID", StringComparison.OrdinalIgnoreCase))
						{
							// The property value is turned into a GUID here, so a value that
							// cannot become one makes the constructor throw.
							Guid objectGuid = new Guid(prop.Value);
							objectRef = this._findReference.FindReferenceViewByValue(rootComplexType.References, objectGuid);
						}
						else if (string.Equals(prop.Name, "FormID", StringComparison.OrdinalIgnoreCase))
						{
							Guid objectGuid = new Guid(prop.Value);
							objectRef = this._findReference.FindReferenceFormByValue(rootComplexType.References, objectGuid);
						}

						if (objectRef != null)
						{
							objectRef.TryUpdate(prop, false);
							// Stops after the first property that has a matching reference, so at
							// most one ViewID or FormID property is updated per event.
							break;
						}
					}

					// The enclosing condition limits the source type to a control or a parameter,
					// so one of the cases below always replaces this default.
					FormsItemType type = FormsItemType.Unkown;
					switch (instance.SourceType)
					{
						case EventSourceType.Control:
							type = FormsItemType.Control;
							break;
						case EventSourceType.InputParameter:
						case EventSourceType.OutputParameter:
							type = FormsItemType.Parameter;
							break;
					}

					// The item is found by the event's source GUID, instance GUID and subform
					// GUIDs; the resulting reference writes back a changed GUID, name and display
					// name through the three setters.
					var item = this._findReference.FindReferenceItemByValue(rootComplexType.References, instance, type, instance.SourceGuid, instance.InstanceGuid, instance.SubFormGuid, instance.SubFormInstanceGuid, false);

					item.TryUpdate(guid => instance.SourceGuid = guid, n => instance.SourceName = n, dn => instance.SourceDisplayName = dn);
				}

				// Handlers are updated for every event that is not excluded, whatever its source
				// type.
				_handlersFactory.ApplyChanges(rootComplexType, instance.Handlers);
			}
		}

		#endregion

		#region protected override void Dispose(bool disposing)

		/// <summary>
		/// Releases the resources used by the factory.
		/// </summary>
		/// <param name="disposing">Specifies whether managed resources should be disposed of by the existing call.</param>
		protected override void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				_handlersFactory = null;
				_formsSessionData = null;
			}

			// Set even on repeated calls, and before the base call, so later Generate or
			// ApplyChanges calls throw ObjectDisposedException.
			this.disposed = true;

			base.Dispose(disposing);
		}

		#endregion

		#endregion
	}
}
