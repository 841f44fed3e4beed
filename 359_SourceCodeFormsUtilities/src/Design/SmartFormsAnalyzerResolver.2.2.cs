/*
 * Walks a SmartForms View object graph depth-first, checks each node's required properties, and
 * builds a matching tree of Items and References through EnsureCurrentItemAndReference.
 * Visit(View) is the entry point: it creates the root item and reference, then descends into
 * parameters, sources, controls, the canvas layout, validation groups, expressions and states, and
 * each child visit becomes the parent of its own children. In VisitorMode.GetReferences, sources,
 * fields, controls and layout items also register outward references. The Accessor getters and
 * setters and the Rebind and Unbind delegates on those references capture the visited object, so
 * the reference can later read, rewrite or detach it. Invalid nodes get an error child through
 * AnnotateParent. Mode and Analyzer are shared state read by every overload.
 */
using System;
using System.Linq;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Management;
using SourceCode.Framework;
using SourceCode.Framework.Serialization;
using SourceCode.SmartObjects.Management;
using ValidationStatus = SourceCode.Framework.ValidationStatus;

#pragma warning disable CS1570 // XML comment has badly formed XML
#pragma warning disable CS1574 // XML comment has cref attribute that could not be resolved
namespace SourceCode.Forms.Utilities.Design
{
	/// <summary>
	///     The SmartFormsAnalyzerResolver Reference Resolver for SmartForms.
	/// </summary>
	public partial class SmartFormsAnalyzerResolver : IAnalyzer, IDisposable, IResolver
	{
		#region Visit/Resolve

		/// <summary>
		///     Resolves <param name="instance" />.
		/// </summary>
		/// <param name="instance">The View object to resolve.</param>
		private void Visit(View instance)
		{
			// The view is the root of the walk, so it takes no parent item or reference; only the
			// instance itself is checked for null.
			if (instance == null)
				throw new ArgumentNullException(paramName: "instance");

			Reset(source: instance);

			// A missing name marks the view as an error, but the walk still continues into all
			// children, so their own problems are reported too.
			if (string.IsNullOrEmpty(value: instance.Name))
			{
				var message = BuildValidationErrorMessage(NAME, VALIDATION_REQUIRED_TOKEN);
				instance.Validation.AddState(status: ValidationStatus.Error);
				instance.Validation.AddMessage(message: message);
			}

			// View always has a control.
			this.EnsureControlForInstance(instance);
			// The indexer lookup by the view's own Guid relies on EnsureControlForInstance having
			// run on the line above. The control's name and its control-name property are then
			// forced to match the view name.
			var control = instance.Controls[key: instance.Guid];
			control.Name = instance.Name;
			control.Properties[key: CONTROL_NAME_PROPERTY_NAME] = instance.Name;

			// Both parents are null because this item and reference start the trees; every other
			// overload receives its parents from the call that visits it.
			EnsureCurrentItemAndReference(value: instance, type: ReferenceType.View, referenceType: ReferenceType.View, referenceGuid: instance.Guid, referenceName: instance.Name, referenceDisplayName: instance.DisplayName, parentItem: null, parentReference: null, item: out Item item, reference: out Reference reference);

			// The root reference is kept in a field, so it stays available after this method
			// returns.
			_rootReference = reference;

			// Add an 'error' node as a child of the root reference; this will cascade the error state up after analysis.
			if (instance.Validation.Status == ValidationStatus.Error)
				AnnotateParent(parentReference: reference, status: ReferenceStatus.Error, item: item);

			// EnsureCache is keyed by the view's Guid and name and runs after the root item exists
			// but before any child is visited.
			this.Analyzer.EnsureCache(source: instance, id: instance.Guid, name: instance.Name);

			// Children are visited in a fixed order: parameters, sources, controls, canvas,
			// validation groups, expressions and states. Each receives this view's item and
			// reference as its parents.
			foreach (ViewParameter child in instance.Parameters)
				this.Visit(instance: child, parentItem: item, parentReference: reference);

			foreach (Source child in instance.Sources)
				this.Visit(instance: child, parentItem: item, parentReference: reference);

			foreach (Control child in instance.Controls)
				this.Visit(instance: child, parentItem: item, parentReference: reference);

			// The canvas is optional; when it is null, no layout is walked at all.
			if (instance.Canvas != null)
				this.Visit(instance: instance.Canvas, parentItem: item, parentReference: reference);

			foreach (ValidationGroup child in instance.ValidationGroups)
				this.Visit(instance: child, parentItem: item, parentReference: reference);

			foreach (ControlExpression child in instance.Expressions)
				this.Visit(instance: child, parentItem: item, parentReference: reference);

			// States are passed on without a null check here, unlike the canvas.
			this.Visit(instance: instance.States, parentItem: item, parentReference: reference);
		}

		/// <summary>
		///     Resolves <param name="instance" />.
		/// </summary>
		/// <param name="instance">The View Parameter object to resolve.</param>
		/// <param name="parentItem">The <see cref="Item" /> parent.</param>
		/// <param name="parentReference">The <see cref="Reference" /> parent</param>
		private void Visit(ViewParameter instance, Item parentItem, Reference parentReference)
		{
			if (instance == null)
				throw new ArgumentNullException(paramName: "instance");

			if (parentItem == null)
				throw new ArgumentNullException(paramName: "parentItem");

			// A parent reference is required only when references are being collected; in other
			// modes a null parent reference is passed straight on to
			// EnsureCurrentItemAndReference.
			if (this.Mode == VisitorMode.GetReferences && parentReference == null)
				throw new ArgumentNullException(paramName: "parentReference");

			Reset(source: instance);

			if (string.IsNullOrEmpty(value: instance.Name))
			{
				var message = BuildValidationErrorMessage(NAME, VALIDATION_REQUIRED_TOKEN);
				instance.Validation.AddState(status: ValidationStatus.Error);
				instance.Validation.AddMessage(message: message);
			}

			// Unlike the view and source overloads, no separate referenceType is passed for
			// parameters.
			EnsureCurrentItemAndReference(value: instance, type: ReferenceType.ViewParameter, referenceGuid: instance.Guid, referenceName: instance.Name, referenceDisplayName: instance.DisplayName, parentItem: parentItem, parentReference: parentReference, item: out Item item, reference: out Reference reference);

			// Add an 'error' node as a child of the root reference; this will cascade the error state up after analysis.
			if (instance.Validation.Status == ValidationStatus.Error)
				AnnotateParent(parentReference: reference, status: ReferenceStatus.Error, item: item);
		}

		/// <summary>
		///     Resolves <param name="instance" />.
		/// </summary>
		/// <param name="instance">The Source object to resolve.</param>
		/// <param name="parentItem">The <see cref="Item" /> parent.</param>
		/// <param name="parentReference">The <see cref="Reference" /> parent</param>
		private void Visit(Source instance, Item parentItem, Reference parentReference)
		{
			if (instance == null)
				throw new ArgumentNullException(paramName: "instance");

			if (parentItem == null)
				throw new ArgumentNullException(paramName: "parentItem");

			if (this.Mode == VisitorMode.GetReferences && parentReference == null)
				throw new ArgumentNullException(paramName: "parentReference");

			Reset(source: instance);

			if (string.IsNullOrEmpty(value: instance.Name))
			{
				var message = BuildValidationErrorMessage(NAME, VALIDATION_REQUIRED_TOKEN);
				instance.Validation.AddState(status: ValidationStatus.Error);
				instance.Validation.AddMessage(message: message);
			}

			// Name and SourceID are checked independently, so a source missing both carries two
			// error messages.
			if (string.IsNullOrEmpty(value: instance.SourceID))
			{
				var message = BuildValidationErrorMessage(propertyName: "SourceID", token: VALIDATION_REQUIRED_TOKEN);
				instance.Validation.AddState(status: ValidationStatus.Error);
				instance.Validation.AddMessage(message: message);
			}

			// This stays null unless a SmartObject source with a parseable SourceID gets an object
			// reference below. The field visits receive it and attach their property references
			// under it.
			Reference objectReference = null;
			// The source's ContextType is used as the reference type, and no display name is
			// given.
			EnsureCurrentItemAndReference(value: instance, type: ReferenceType.Source, referenceType: instance.ContextType, referenceGuid: instance.Guid, referenceName: instance.Name, referenceDisplayName: null, parentItem: parentItem, parentReference: parentReference, item: out Item item, reference: out Reference reference);

			// Add an 'error' node as a child of the root reference; this will cascade the error state up after analysis.
			if (instance.Validation.Status == ValidationStatus.Error)
			{
				// Returning here means a source in error has none of its fields visited. This
				// differs from the view and control overloads, which keep going after an error.
				AnnotateParent(parentReference: reference, status: ReferenceStatus.Error, item: item);
				return;
			}
			else
			{
				if (this.Mode == VisitorMode.GetReferences)
				{
					ReferenceItem sourceReference = null;
					// Both enums are cast to int, so the check compares underlying values across
					// the two enum types.
					if ((int)instance.SourceType == (int)ViewSourceType.SmartObject)
					{
						// A separate context reference is made only when ContextID differs from
						// SourceID. For a primary source, the SourceID setter below keeps both
						// equal, so no context reference is created.
						if (instance.ContextID != instance.SourceID)
						{
							// A malformed ContextID is recorded as an error after the
							// AnnotateParent check above has already run. No error node is added
							// for it in this visit, and processing continues.
							if (!GuidHelper.TryParse(value: instance.ContextID, result: out var guid))
							{
								instance.Validation.AddState(status: ValidationStatus.Error);
								instance.Validation.Messages.Add(new ValidationError("ContextIDNotValidGuid,Source"));
							}
							else
								sourceReference = EnsureReference(referenceAs: SFReferenceAs.SourceContext, parentReference: parentReference, item: item, referenceId: Guid.Empty, markerId: Guid.Empty, type: ReferenceType.Control, referenceGuid: guid, referenceName: "___(N\\A)___", referenceDisplayName: "___(N\\A)___");
						}

						// SourceID is parsed even if ContextID failed, so both errors can be
						// recorded on one source.
						if (!GuidHelper.TryParse(value: instance.SourceID, result: out var smartObjectGuid))
						{
							instance.Validation.AddState(status: ValidationStatus.Error);
							instance.Validation.Messages.Add(new ValidationError("SourceIDNotValidGuid,Source"));
						}
						else
						{
							// When both GUIDs parse, this overwrites the context reference in
							// sourceReference. The bindings below are then attached to the object
							// reference only.
							sourceReference = EnsureReference(reference: out objectReference, referenceAs: SFReferenceAs.SourceObject, item: item, type: ReferenceType.Object, referenceGuid: smartObjectGuid, referenceName: instance.SourceName, referenceDisplayName: instance.SourceDisplayName);
						}
					}
					// sourceReference is null for non-SmartObject sources or when neither GUID
					// parsed; such sources get no bindings.
					if (sourceReference != null)
					{
						// Bindings
						var parentView = instance.View;
						// The getter re-parses SourceID on every read and yields Guid.Empty when
						// it is not a valid GUID. The setter stores the string form and, on a
						// primary source, copies it into ContextID so the two stay equal.
						sourceReference.GuidReference = new Accessor<Guid>(getter: () =>
						{
							return GuidHelper.TryParse(instance.SourceID, out var guid) ? guid : Guid.Empty;
						},
							setter: value =>
							{
								instance.SourceID = value.ToString();
								if (instance.IsPrimary)
									instance.ContextID = instance.SourceID;
							});

						sourceReference.NameReference = new Accessor<string>(getter: () => { return instance.SourceName; }, setter: value => { instance.SourceName = value; });
						sourceReference.DisplayNameReference = new Accessor<string>(getter: () => { return instance.SourceDisplayName; }, setter: value => { instance.SourceDisplayName = value; });
						// Rebind re-adds the source to its view if it was detached, then copies
						// the target's Guid, names and display name. Note that Name takes the
						// target's DisplayName, not its Name.
						sourceReference.Rebind = to =>
						{
							if (instance.View == null)
								parentView.Sources.Add(item: instance);
							instance.SourceID = to.Guid.ToString();
							instance.Name = to.DisplayName;
							instance.SourceName = to.Name;
							instance.SourceDisplayName = to.DisplayName;
						};
						// Unbind detaches the source from its view and resets SourceID, Name,
						// SourceName and SourceDisplayName to null. ContextID and the fields
						// collection are left as they are.
						sourceReference.Unbind = () =>
						{
							instance.View.Sources.Remove(item: instance);
							instance.SourceID = default;
							instance.Name = default;
							instance.SourceName = default;
							instance.SourceDisplayName = default;
						};
					}
				}
			}

			// Fields are visited in every mode, under the source's item and reference. They also
			// receive objectReference, which is null unless an object reference was created above.
			foreach (Field child in instance.Fields)
				this.Visit(instance: child, parentItem: item, parentReference: reference, objectReference: objectReference);
		}

		/// <summary>
		///     Resolves <param name="instance" />.
		/// </summary>
		/// <param name="instance">The Field object to resolve.</param>
		/// <param name="parentItem">The <see cref="Item" /> parent.</param>
		/// <param name="parentReference">The <see cref="Reference" /> parent</param>
		private void Visit(Field instance, Item parentItem, Reference parentReference, Reference objectReference)
		{
			if (instance == null)
				throw new ArgumentNullException(paramName: "instance");

			if (parentItem == null)
				throw new ArgumentNullException(paramName: "parentItem");

			if (this.Mode == VisitorMode.GetReferences && parentReference == null)
				throw new ArgumentNullException(paramName: "parentReference");

			Reset(source: instance);

			if (string.IsNullOrEmpty(value: instance.Name))
			{
				var message = BuildValidationErrorMessage(NAME, VALIDATION_REQUIRED_TOKEN);
				instance.Validation.AddState(status: ValidationStatus.Error);
				instance.Validation.AddMessage(message: message);
			}

			// The field's DataType serves as its reference type, and FieldDisplayName as its
			// display name.
			EnsureCurrentItemAndReference(value: instance, type: ReferenceType.SourceField, referenceType: instance.DataType, referenceGuid: instance.Guid, referenceName: instance.Name, referenceDisplayName: instance.FieldDisplayName, parentItem: parentItem, parentReference: parentReference, item: out Item item, reference: out Reference reference);

			// Add an 'error' node as a child of the root reference; this will cascade the error state up after analysis.
			if (instance.Validation.Status == ValidationStatus.Error)
			{
				AnnotateParent(parentReference: reference, status: ReferenceStatus.Error, item: item);
			}
			else
			{
				// During error analysis, fields of a non-primary source are kept only as items,
				// without a property reference. For example, IsErrorAnalysis true with IsPrimary
				// false gives true here and skips the block below.
				var reportFieldDetailsOnly = this.Analyzer.IsErrorAnalysis && !instance.Source.IsPrimary;

				// A property reference needs the object reference made by the source visit. It is
				// attached under that object reference, not under the field's own reference.
				if (this.Mode == VisitorMode.GetReferences && !reportFieldDetailsOnly && objectReference != null && (int)instance.Source.SourceType == (int)ViewSourceType.SmartObject)
				{
					// Properties carry Guid.Empty and are identified by field name, with DataType
					// as the sub-type.
					var referenceItem = EnsureReference(referenceAs: SFReferenceAs.FieldProperty, parentReference: objectReference, item: item, referenceId: Guid.Empty, markerId: Guid.Empty, type: ReferenceType.ObjectProperty, referenceGuid: Guid.Empty, referenceName: instance.FieldName, referenceDisplayName: instance.FieldDisplayName, referenceSubType: instance.DataType);
					if (referenceItem != null)
					{
						// The source is captured so that Rebind can put the field back after
						// Unbind has removed it from the source's Fields.
						var source = instance.Source;
						referenceItem.NameReference = new Accessor<string>(
							getter: () =>
							{
								return instance.FieldName;
							},
							setter: value =>
							{
								instance.FieldName = value;
							});
						referenceItem.DisplayNameReference = new Accessor<string>(
							getter: () =>
							{
								return instance.FieldDisplayName;
							},
							setter: value =>
							{
								instance.FieldDisplayName = value;
							});
						referenceItem.SubTypeReference = new Accessor<object>(
							getter: () =>
							{
								return instance.DataType;
							},
							setter: value =>
							{
								// The sub-type is converted through its string form and parsed
								// ignoring case. A string that is not a DataType member name makes
								// Enum.Parse throw ArgumentException.
								instance.DataType = (DataType)Enum.Parse(typeof(DataType), value.ToString(), true);
							});
						// Rebind re-attaches the field if it was detached. A target named with the
						// "___(N\\A)___" placeholder leaves FieldName, FieldDisplayName and,
						// outside looping sources, Name unchanged.
						referenceItem.Rebind = to =>
						{
							if (instance.Source == null)
								source.Fields.Add(item: instance);
							if (!string.Equals(a: to.Name, b: "___(N\\A)___", comparisonType: StringComparison.Ordinal))
								instance.FieldName = to.Name;
							// The display name update is guarded by the target's Name, not its
							// DisplayName, so a placeholder name also blocks a real display name.
							if (!string.Equals(a: to.Name, b: "___(N\\A)___", comparisonType: StringComparison.Ordinal))
								instance.FieldDisplayName = to.DisplayName;
							// The Contains test keeps repeated Rebind calls from adding the field
							// to Fields twice.
							if (!instance.Source.Fields.Contains(item: instance))
								instance.Source.Fields.Add(item: instance);
							// In a looping source, the field name is prefixed with the source
							// name. For example, source "Orders" and target "Total" give
							// "Orders.Total"; this also happens when the target name is the
							// placeholder.
							if ((int)instance.Source.ContextType == (int)ViewSourceContextType.Looping)
								instance.Name = instance.Source.Name + "." + to.Name;
							else if (!string.Equals(a: to.Name, b: "___(N\\A)___", comparisonType: StringComparison.Ordinal))
								instance.Name = to.Name;
							// DataType changes only when the target has a real sub-type, not
							// Analyzer.NotApplicableSubtype.
							if (to.SubType != Analyzer.NotApplicableSubtype)
								instance.DataType = (DataType)Enum.Parse(typeof(DataType), to.SubType.ToString(), true);
						};
						// Unbind removes the field only if it is present, then clears FieldName
						// and FieldDisplayName. Name and DataType are kept.
						referenceItem.Unbind = () =>
						{
							if (instance.Source.Fields.Contains(item: instance))
								instance.Source.Fields.Remove(item: instance);
							instance.FieldName = default;
							instance.FieldDisplayName = default;
						};
					}
				}
			}
		}

		/// <summary>
		///     Resolves <param name="instance" />.
		/// </summary>
		/// <param name="instance">The Control object to resolve.</param>
		/// <param name="parentItem">The <see cref="Item" /> parent.</param>
		/// <param name="parentReference">The <see cref="Reference" /> parent</param>
		internal void Visit(Control instance, Item parentItem, Reference parentReference)
		{
			if (instance == null)
				throw new ArgumentNullException(paramName: "instance");

			if (parentItem == null)
				throw new ArgumentNullException(paramName: "parentItem");

			if (this.Mode == VisitorMode.GetReferences && parentReference == null)
				throw new ArgumentNullException(paramName: "parentReference");

			Reset(source: instance);

			if (string.IsNullOrEmpty(value: instance.Name))
			{
				var message = BuildValidationErrorMessage(NAME, VALIDATION_REQUIRED_TOKEN);
				instance.Validation.AddState(status: ValidationStatus.Error);
				instance.Validation.AddMessage(message: message);
			}

			// Type is required in the same way as Name; each missing value adds its own error
			// message.
			if (string.IsNullOrEmpty(value: instance.Type))
			{
				var message = BuildValidationErrorMessage(propertyName: "Type", token: VALIDATION_REQUIRED_TOKEN);
				instance.Validation.AddState(status: ValidationStatus.Error);
				instance.Validation.AddMessage(message: message);
			}

			// This runs for every control, including invalid ones, before its item is created.
			this.EnsureControlIsUsed(instance: instance);

			// The fallback applies only when DisplayName is null; an empty display name is kept as
			// it is.
			if (instance.DisplayName == null)
				instance.DisplayName = instance.Properties.GetDisplayValue(key: CONTROL_NAME_PROPERTY_NAME);

			EnsureCurrentItemAndReference(value: instance, type: ReferenceType.Control, referenceType: instance.Type, referenceGuid: instance.Guid, referenceName: instance.Name, referenceDisplayName: instance.DisplayName, parentItem: parentItem, parentReference: parentReference, item: out Item item, reference: out Reference reference);

			// Add an 'error' node as a child of the root reference; this will cascade the error state up after analysis.
			if (instance.Validation.Status == ValidationStatus.Error)
			{
				AnnotateParent(parentReference: reference, status: ReferenceStatus.Error, item: item);
			}
			else
			{
				// For valid controls only, the property bag is overwritten from the control's own
				// Name, DisplayName and ExpressionGuid, so those fields take priority over the
				// stored values.
				instance.Properties[key: CONTROL_NAME_PROPERTY_NAME] = instance.Name;
				instance.Properties.SetDisplayValue(key: CONTROL_NAME_PROPERTY_NAME, value: instance.DisplayName);
				instance.Properties[key: CONTROL_EXPRESSION_PROPERTY_NAME] = instance.ExpressionGuid.HasValue ? instance.ExpressionGuid.Value.ToString() : null;
				// The field property keeps a value only if it was already set and FieldGuid has a
				// value. For example, a set property with a null FieldGuid is cleared to null, and
				// an unset property stays null.
				instance.Properties[key: FIELD_PROPERTY_NAME] = instance.Properties[key: FIELD_PROPERTY_NAME] == null || !instance.FieldGuid.HasValue ? null : instance.FieldGuid.Value.ToString();

				if (this.Mode == VisitorMode.GetReferences && !string.IsNullOrEmpty(value: instance.Type))
				{
					// Control types are identified by name, so the reference uses
					// Analyzer.NotApplicableGuid instead of a real Guid.
					var referenceItem = EnsureReference(referenceAs: SFReferenceAs.ControlControlType, item: item, referenceId: Guid.Empty, markerId: Guid.Empty, type: ReferenceType.ControlType, referenceGuid: Analyzer.NotApplicableGuid, referenceName: instance.Type);
					referenceItem.NameReference = new Accessor<string>(
						getter: () =>
						{
							return instance.Type;
						},
						setter: value =>
						{
							instance.Type = value;
						});
					referenceItem.Rebind = to =>
					{
						instance.Type = to.Name;
					};
					referenceItem.Unbind = () =>
					{
						instance.Type = default;
					};
				}
				// This block runs in every mode, not only when references are collected.
				if (instance.Type != null)
				{
					var controlTypeItems = this.BuildControlTypeItems(type: instance.Type);
					if (controlTypeItems.Count > 0)
					{
						// Only the children of the first item returned for the type are copied
						// under this control's item; any further items are ignored.
						item.Children.AddRange(collection: controlTypeItems[index: 0].Children);
					}
					// This 'runs' the type specific analyzer; able to 'add' references on any layer.
					var analyzer = this.GetControlAnalyzer(type: instance.Type);
					// A type without a registered analyzer is skipped silently through the
					// null-conditional call.
					analyzer?.Analyze(control: instance, controlReference: reference, controlItem: item);
				}
			}
		}

		/// <summary>
		///     Resolves <param name="instance" />.
		/// </summary>
		/// <param name="instance">The Canvas object to resolve.</param>
		/// <param name="parentItem">The <see cref="Item" /> parent.</param>
		/// <param name="parentReference">The <see cref="Reference" /> parent</param>
		private void Visit(Canvas instance, Item parentItem, Reference parentReference)
		{
			if (instance == null)
				throw new ArgumentNullException(paramName: "instance");

			// The canvas gets no item of its own. Its layout hangs directly under the view's item
			// and reference, so the canvas adds no level to the tree.
			this.Visit(instance: instance.Layout, parentItem: parentItem, parentReference: parentReference);
		}

		/// <summary>
		///     Resolves <param name="instance" />.
		/// </summary>
		/// <param name="instance">The Layout object to resolve.</param>
		/// <param name="parentItem">The <see cref="Item" /> parent.</param>
		/// <param name="parentReference">The <see cref="Reference" /> parent</param>
		private void Visit(ILayout instance, Item parentItem, Reference parentReference)
		{
			if (instance == null)
				throw new ArgumentNullException(paramName: "instance");

			// Dispatch uses LayoutType and an "as" cast. A layout whose type and class disagree
			// reaches the target overload as null and throws ArgumentNullException there.
			switch (instance.LayoutType)
			{
				case LayoutType.Flow:
					this.Visit(instance: instance as FlowLayout, parentItem: parentItem, parentReference: parentReference);
					return;

				case LayoutType.Grid:
					this.Visit(instance: instance as GridLayout, parentItem: parentItem, parentReference: parentReference);
					return;

				case LayoutType.Section:
					this.Visit(instance: instance as SectionLayout, parentItem: parentItem, parentReference: parentReference);
					return;
			}

			// Only reached for a LayoutType other than Flow, Grid or Section.
			throw new ArgumentOutOfRangeException();
		}

		/// <summary>
		///     Resolves <param name="instance" />.
		/// </summary>
		/// <param name="instance">The FlowLayout layout object to resolve.</param>
		/// <param name="parentItem">The <see cref="Item" /> parent.</param>
		/// <param name="parentReference">The <see cref="Reference" /> parent</param>
		private void Visit(FlowLayout instance, Item parentItem, Reference parentReference)
		{
			if (instance == null)
				throw new ArgumentNullException(paramName: "instance");

			if (parentItem == null)
				throw new ArgumentNullException(paramName: "parentItem");

			if (this.Mode == VisitorMode.GetReferences && parentReference == null)
				throw new ArgumentNullException(paramName: "parentReference");

			Reset(source: instance);

			// FlowLayout does not have a Name, hence just add the layout.
			EnsureCurrentItemAndReference(value: instance, type: ReferenceType.Layout, referenceGuid: instance.Guid, referenceName: null, referenceDisplayName: null, parentItem: parentItem, parentReference: parentReference, item: out Item item, reference: out Reference reference);

			// Each flow item becomes a child of this layout's item and reference.
			foreach (var flowItem in instance.Items)
				this.Visit(instance: flowItem, parentItem: item, parentReference: reference);
		}

		/// <summary>
		///     Resolves <param name="instance" />.
		/// </summary>
		/// <param name="instance">The FlowItem object to resolve.</param>
		/// <param name="parentItem">The <see cref="Item" /> parent.</param>
		/// <param name="parentReference">The <see cref="Reference" /> parent</param>
		private void Visit(FlowItem instance, Item parentItem, Reference parentReference)
		{
			if (instance == null)
				throw new ArgumentNullException(paramName: "instance");

			if (parentItem == null)
				throw new ArgumentNullException(paramName: "parentItem");

			if (this.Mode == VisitorMode.GetReferences && parentReference == null)
				throw new ArgumentNullException(paramName: "parentReference");

			Reset(source: instance);

			EnsureCurrentItemAndReference(value: instance, type: ReferenceType.LayoutItem, referenceGuid: instance.Guid, referenceName: null, referenceDisplayName: null, parentItem: parentItem, parentReference: parentReference, item: out Item item, reference: out Reference reference);

			if (this.Mode == VisitorMode.GetReferences)
			{
				// A control reference is made only for a non-empty ControlGuid that exists in the
				// controls of the root item's target, when that target is an IControlContainer.
				// Any other GUID is left unreferenced.
				if (!instance.ControlGuid.Equals(g: Guid.Empty) && item.Root != null && item.Root.Target is IControlContainer && ((IControlContainer)item.Root.Target).Controls.Contains(key: instance.ControlGuid))
				{
					var referenceItem = EnsureReference(referenceAs: SFReferenceAs.FlowItemControl, item: item, referenceId: Guid.Empty, markerId: Guid.Empty, type: ReferenceType.Control, referenceGuid: instance.ControlGuid, referenceName: null);
					referenceItem.GuidReference = new Accessor<Guid>(
						getter: () =>
						{
							return instance.ControlGuid;
						},
						setter: value =>
						{
							instance.ControlGuid = value;
						});
				}
			}

			// A flow item may hold a nested layout, which is walked in every mode and makes
			// layouts recursive.
			if (instance.Layout != null)
				this.Visit(instance: instance.Layout, parentItem: item, parentReference: reference);
		}

		/// <summary>
		///     Resolves <param name="instance" />.
		/// </summary>
		/// <param name="instance">The GridLayout layout object to resolve.</param>
		/// <param name="parentItem">The <see cref="Item" /> parent.</param>
		/// <param name="parentReference">The <see cref="Reference" /> parent</param>
		private void Visit(GridLayout instance, Item parentItem, Reference parentReference)
		{
			if (instance == null)
				throw new ArgumentNullException(paramName: "instance");

			if (parentItem == null)
				throw new ArgumentNullException(paramName: "parentItem");

			if (this.Mode == VisitorMode.GetReferences && parentReference == null)
				throw new ArgumentNullException(paramName: "parentReference");

			Reset(source: instance);

			// GridLayout does not have a Name, but we use the layout type as display name.
			EnsureCurrentItemAndReference(value: instance, type: ReferenceType.Layout, referenceGuid: instance.Guid, referenceName: null, referenceDisplayName: instance.LayoutType.ToString(), parentItem: parentItem, parentReference: parentReference, item: out Item item, reference: out Reference reference);

			// Columns are visited before rows, and both become children of the grid's item.
			foreach (var column in instance.Columns)
				this.Visit(instance: column, parentItem: item, parentReference: reference);

			foreach (var row in instance.Rows)
				this.Visit(instance: row, parentItem: item, parentReference: reference);
		}

		/// <summary>
		///     Resolves <param name="instance" />.
		/// </summary>
		/// <param name="instance">The GridColumn object to resolve.</param>
		/// <param name="parentItem">The <see cref="Item" /> parent.</param>
		/// <param name="parentReference">The <see cref="Reference" /> parent</param>
		private void Visit(GridColumn instance, Item parentItem, Reference parentReference)
		{
			if (instance == null)
				throw new ArgumentNullException(paramName: "instance");

			if (parentItem == null)
				throw new ArgumentNullException(paramName: "parentItem");

			if (this.Mode == VisitorMode.GetReferences && parentReference == null)
				throw new ArgumentNullException(paramName: "parentReference");

			Reset(source: instance);

			EnsureCurrentItemAndReference(value: instance, type: ReferenceType.LayoutItem, referenceGuid: instance.Guid, referenceName: null, referenceDisplayName: null, parentItem: parentItem, parentReference: parentReference, item: out Item item, reference: out Reference reference);

			// This uses the same control test as flow items. A column holds no cells or nested
			// layout, so nothing is visited below it.
			if (this.Mode == VisitorMode.GetReferences && instance.ControlGuid != Guid.Empty && item.Root != null && item.Root.Target is IControlContainer && ((IControlContainer)item.Root.Target).Controls.Contains(key: instance.ControlGuid))
			{
				var referenceItem = EnsureReference(referenceAs: SFReferenceAs.GridColumnControl, item: item, referenceId: Guid.Empty, markerId: Guid.Empty, type: ReferenceType.Control, referenceGuid: instance.ControlGuid, referenceName: null);
				referenceItem.GuidReference = new Accessor<Guid>(
					getter: () =>
					{
						return instance.ControlGuid;
					},
					setter: value =>
					{
						instance.ControlGuid = value;
					});
			}
		}

		/// <summary>
		///     Resolves <param name="instance" />.
		/// </summary>
		/// <param name="instance">The GridRow object to resolve.</param>
		/// <param name="parentItem">The <see cref="Item" /> parent.</param>
		/// <param name="parentReference">The <see cref="Reference" /> parent</param>
		private void Visit(GridRow instance, Item parentItem, Reference parentReference)
		{
			if (instance == null)
				throw new ArgumentNullException(paramName: "instance");

			if (parentItem == null)
				throw new ArgumentNullException(paramName: "parentItem");

			if (this.Mode == VisitorMode.GetReferences && parentReference == null)
				throw new ArgumentNullException(paramName: "parentReference");

			Reset(source: instance);

			EnsureCurrentItemAndReference(value: instance, type: ReferenceType.LayoutItem, referenceGuid: instance.Guid, referenceName: null, referenceDisplayName: null, parentItem: parentItem, parentReference: parentReference, item: out Item item, reference: out Reference reference);

			if (this.Mode == VisitorMode.GetReferences && instance.ControlGuid != Guid.Empty && item.Root != null && item.Root.Target is IControlContainer && ((IControlContainer)item.Root.Target).Controls.Contains(key: instance.ControlGuid))
			{
				// The row's control reference is placed under the root of the parent reference,
				// not under the grid. parentReference cannot be null here, because the
				// GetReferences check above already required it.
				var referenceItem = EnsureReference(referenceAs: SFReferenceAs.GridRowControl, parentReference: parentReference.Root, item: item, referenceId: Guid.Empty, markerId: Guid.Empty, type: ReferenceType.Control, referenceGuid: instance.ControlGuid);
				referenceItem.GuidReference = new Accessor<Guid>(
					getter: () =>
					{
						return instance.ControlGuid;
					},
					setter: value =>
					{
						instance.ControlGuid = value;
					});
			}

			// Cells become children of the row's item and reference, not of the grid.
			foreach (var cell in instance.Cells)
				this.Visit(instance: cell, parentItem: item, parentReference: reference);
		}

		/// <summary>
		///     Resolves <param name="instance" />.
		/// </summary>
		/// <param name="instance">The GridCell object to resolve.</param>
		/// <param name="parentItem">The <see cref="Item" /> parent.</param>
		/// <param name="parentReference">The <see cref="Reference" /> parent</param>
		private void Visit(GridCell instance, Item parentItem, Reference parentReference)
		{
			if (instance == null)
				throw new ArgumentNullException(paramName: "instance");

			if (parentItem == null)
				throw new ArgumentNullException(paramName: "parentItem");

			if (this.Mode == VisitorMode.GetReferences && parentReference == null)
				throw new ArgumentNullException(paramName: "parentReference");

			Reset(source: instance);

			EnsureCurrentItemAndReference(value: instance, type: ReferenceType.LayoutItem, referenceGuid: instance.Guid, referenceName: null, referenceDisplayName: null, parentItem: parentItem, parentReference: parentReference, item: out Item item, reference: out Reference reference);

			if (this.Mode == VisitorMode.GetReferences)
			{
				// There is no explicit Guid.Empty test here. An empty ControlGuid is referenced
				// only if the container holds a control under that key.
				if (item.Root != null && item.Root.Target is IControlContainer && ((IControlContainer)item.Root.Target).Controls.Contains(key: instance.ControlGuid))
				{
					// Like rows, cell control references are attached under the root of the parent
					// reference.
					var referenceItem = EnsureReference(referenceAs: SFReferenceAs.GridCellControl, parentReference: parentReference.Root, item: item, referenceId: Guid.Empty, markerId: Guid.Empty, type: ReferenceType.Control, referenceGuid: instance.ControlGuid);
					referenceItem.GuidReference = new Accessor<Guid>(
						getter: () =>
						{
							return instance.ControlGuid;
						},
						setter: value =>
						{
							instance.ControlGuid = value;
						});
				}
			}

			// A cell may hold a nested layout, which is walked under the cell's own item and
			// reference.
			if (instance.Layout != null)
				this.Visit(instance: instance.Layout, parentItem: item, parentReference: reference);
		}
		#endregion

	}
}
