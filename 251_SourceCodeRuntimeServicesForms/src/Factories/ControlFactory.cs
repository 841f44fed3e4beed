/*
 * Turns a form Control into a ComplexType nested under a "Controls" type of the generation result.
 * It also collects references to whatever the control depends on: its image, validation pattern,
 * SmartObjects with their methods and properties, SharePoint list settings and control type.
 * ApplyChanges later reads the same properties back from the root type's references and writes the
 * resolved values into the control. Both methods first run the session's custom control factory if
 * there is one. Both then pass display-template expressions, styles and conditional styles to the
 * imported factories. Composition sets the imported factories and Dispose clears them, after which
 * both public methods throw ObjectDisposedException.
 */
namespace SourceCode.Runtime.Services.Forms.Factories
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel.Composition;
	using System.Text;
	using SourceCode.ComponentModel;
	using Constants = SourceCode.Runtime.Services.Forms.Constants;
	using SourceCode.Forms.Authoring;
	using SourceCode.Runtime.Services.Forms.Properties;

	///<summary>
	/// ControlFactory
	///</summary>
	[Export(typeof(IControlFactory))]
	public class ControlFactory : BaseFactory<Control>, IControlFactory
	{
		/// <summary>
		/// Set once by Dispose and checked first in Generate and ApplyChanges.
		/// </summary>
		private bool _disposed;

		#region Properties

		/// <summary>
		/// The getter dereferences _formsSessionData, so that import must be set before either
		/// public method runs; only a null custom factory is skipped by the null-conditional calls.
		/// </summary>
		private ICustomControlFactory CustomControlFactory
		{
			get { return _formsSessionData.CustomControlFactory; }
		}

		///<summary>
		///</summary>
		[Import(typeof(IStylingConditionalStyleCollectionFactory))]
		private IStylingConditionalStyleCollectionFactory _conditionalStylesFactory;

		///<summary>
		///</summary>
		[Import(typeof(IStylingStyleCollectionFactory))]
		private IStylingStyleCollectionFactory _stylesFactory;

		///<summary>
		///</summary>
		[Import(typeof(IFiltersExpressionFactory))]
		private IFiltersExpressionFactory _expressionFactory;

		///<summary>
		///</summary>
		[Import(typeof(IFormsFindReference))]
		private IFormsFindReference _findReference;

		///<summary>
		///</summary>
		[Import(typeof(IFormsSessionData))]
		internal IFormsSessionData _formsSessionData;

		#endregion Properties

		#region Construction

		///<summary>
		///</summary>
		public ControlFactory()
		{
		}

		#endregion Construction

		#region Methods

		/// <summary>
		///
		/// </summary>
		/// <param name="instance"></param>
		/// <param name="options"></param>
		/// <param name="itemResult"></param>
		public override void Generate(Control instance, GetItemOptions options, ref GetItemResult itemResult)
		{
			if (_disposed) throw new ObjectDisposedException(GetType().FullName);
			if (itemResult == null) throw new ArgumentNullException("itemResult");
			if (options == null) throw new ArgumentNullException("options");

			// With a null control or without BuildTypes in the options, Generate adds nothing, not
			// even styles.
			if (instance != null && options.Contains(GetOptionFlags.BuildTypes))
			{
				// If not already exists
				var controlTypesType = itemResult.Result<ComplexType>().GetNestedComplexType("Controls", true);

				// Generate ComplexType for Control
				var controlType = new ComplexType(instance.Name, controlTypesType.CreateChildNamespace(), Constants.BaseTypes.ControlBaseType);

				// Add Member Guid to ControlType
				if (options.Contains(GetOptionFlags.IncludeCorrelationGuids)) controlType.AddMember(new SourceCode.ComponentModel.Property("Guid", controlType.CreateChildNamespace(), new TypeRef(SourceCode.ComponentModel.DataType.Guid), AssignableModifiers.Constant, new ValueRef(instance.Guid), true) { Scope = MemberScope.Private });

				// Add/Return CustomControl
				if (options.Contains(GetOptionFlags.AddReferences | GetOptionFlags.SetValues))
				{
					// The custom control factory receives the same itemResult first, so anything
					// it adds precedes the references collected below.
					CustomControlFactory?.Generate(instance, options, ref itemResult);

					// Generate Type for Picture if it is
					if (instance.Type == "Picture" && !string.IsNullOrEmpty(instance.Properties["Source"]))
					{
						// Source must be numeric, because long.Parse throws on any other text; the
						// image reference goes on the control's own type, which is where
						// ApplyChanges later looks for it.
						var imageRef = _findReference.FindReferenceImage(long.Parse(instance.Properties["Source"]), options, FindOptionFlags.ConstructDummyIfNotFound);
						if (imageRef != null) controlType.AddReference(imageRef);
					}

					// Generate Type ref for ValidationPattern
					if (!string.IsNullOrEmpty(instance.Properties["ValidationPattern"]))
					{
						// Guid.Parse throws on a non-GUID pattern, whereas AssociationSO and
						// DisplaySO below use TryParse and simply skip bad values.
						var valPatternReference = _findReference.FindReferenceValidationPattern(Guid.Parse(instance.Properties["ValidationPattern"]), options, FindOptionFlags.ConstructDummyIfNotFound);
						if (valPatternReference != null) itemResult.AddReference(valPatternReference);
					}

					var associationSOProperty = instance.Properties.Get("AssociationSO");
					// A missing, malformed or all-zero AssociationSO skips every association
					// lookup below.
					if (associationSOProperty != null && Guid.TryParse(associationSOProperty.Value, out var associationSO) && associationSO != Guid.Empty)
					{
						// SmartObject SOID
						var soRef = _findReference.FindReferenceSmartObject(associationSO, options, FindOptionFlags.ConstructDummyIfNotFound);
						if (soRef != null)
						{
							itemResult.AddReference(soRef);

							// SmartObject Enumeration and SmartObject Property Type
							var typeRef = soRef.FindParentTargetOfType<TypeRef>();
							if (typeRef != null)
							{
								// AssociationSO's associationMethod
								if (!string.IsNullOrEmpty(instance.Properties["AssociationMethod"]))
								{
									var methodRef = _findReference.FindReferenceSmartObjectMethod(typeRef, instance.Properties["AssociationMethod"], options, FindOptionFlags.ConstructDummyIfNotFound);
									if (methodRef != null) itemResult.AddReference(methodRef);
								}

								// AssociationSO's associatedJoinProperty
								if (!string.IsNullOrEmpty(instance.Properties["AssociatedJoinProperty"]))
								{
									var joinPropRef = _findReference.FindReferenceSmartObjectProperty(typeRef, instance.Properties["AssociatedJoinProperty"], null, options, FindOptionFlags.ConstructDummyIfNotFound);
									if (joinPropRef != null) itemResult.AddReference(joinPropRef);
								}

								// AssociationSO's valueProperty
								if (!string.IsNullOrEmpty(instance.Properties["ValueProperty"]))
								{
									var valuePropertyRef = _findReference.FindReferenceSmartObjectProperty(typeRef, instance.Properties["ValueProperty"], null, options, FindOptionFlags.ConstructDummyIfNotFound);
									if (valuePropertyRef != null) itemResult.AddReference(valuePropertyRef);
								}
							}
						}
					}

					// Same steps as for AssociationSO, but DisplaySO only looks up a method and a
					// join property, with no value property.
					var displaySOProperty = instance.Properties.Get("DisplaySO");
					if (displaySOProperty != null && Guid.TryParse(displaySOProperty.Value, out var displaySO) && displaySO != Guid.Empty)
					{
						//SmartObject SOID
						var soRef = _findReference.FindReferenceSmartObject(displaySO, options, FindOptionFlags.ConstructDummyIfNotFound);
						if (soRef != null)
						{
							itemResult.AddReference(soRef);

							// SmartObject Enumeration and SmartObject Property Type
							var typeRef = soRef.FindParentTargetOfType<TypeRef>();
							if (typeRef != null)
							{
								//DisplaySO's displayMethod
								if (!string.IsNullOrEmpty(instance.Properties["DisplayMethod"]))
								{
									var methodRef = _findReference.FindReferenceSmartObjectMethod(typeRef, instance.Properties["DisplayMethod"], options, FindOptionFlags.ConstructDummyIfNotFound);
									if (methodRef != null) itemResult.AddReference(methodRef);
								}

								//DisplaySO's DisplayJoinProperty
								if (!string.IsNullOrEmpty(instance.Properties["DisplayJoinProperty"]))
								{
									var joinPropRef = _findReference.FindReferenceSmartObjectProperty(typeRef, instance.Properties["DisplayJoinProperty"], null, options, FindOptionFlags.ConstructDummyIfNotFound);
									if (joinPropRef != null) itemResult.AddReference(joinPropRef);
								}
							}
						}
					}

					// OriginalProperty
					if (!string.IsNullOrEmpty(instance.Properties["OriginalProperty"]))
					{
						// Tracks whether any view source already supplied the OriginalProperty
						// reference, so the primary-source fallback runs only when none did.
						var propertyAdded = false;
						// check control's source
						foreach (var source in GetSources(instance))
						{
							// SmartObject
							var soRef = _findReference.FindReferenceSmartObject(Guid.Parse(source.SourceID), options, FindOptionFlags.ConstructDummyIfNotFound);
							if (soRef != null)
							{
								var typeRef = soRef.FindParentTargetOfType<TypeRef>();
								if (typeRef != null)
								{
									// FindOptionFlags.None means no dummy is built here, so a miss
									// returns null and lets the loop try the field name and then
									// the next source.
									var propertyRef = _findReference.FindReferenceSmartObjectProperty(typeRef, instance.Properties["OriginalProperty"], null, options, FindOptionFlags.None);
									// When the control is bound to a field whose name differs from
									// OriginalProperty, the field name and display name are tried
									// as a second match on the same SmartObject.
									if (propertyRef == null && instance.Field != null && !instance.Field.FieldName.Equals(instance.Properties["OriginalProperty"]))
									{
										propertyRef = _findReference.FindReferenceSmartObjectProperty(typeRef, instance.Field.FieldName, null, options, FindOptionFlags.None, instance.Field.FieldDisplayName);
									}

									// SmartObject property
									if (propertyRef != null)
									{
										itemResult.AddReference(propertyRef);
										propertyAdded = true;
										// The first source that yields a property wins; the
										// remaining sources are not consulted.
										break;
									}
								}
							}
						}

						// nothing found: check primary source
						if (!propertyAdded)
						{
							var view = instance.FindContainerOfType<View>();
							if (view != null)
							{
								// The fallback uses the view's primary source and, unlike the
								// loop, allows a dummy reference when nothing matches.
								var soRef = _findReference.FindReferenceSmartObject(_findReference.FindViewPrimarySource(view.Guid), options, FindOptionFlags.ConstructDummyIfNotFound);
								if (soRef != null)
								{
									var typeRef = soRef.FindParentTargetOfType<TypeRef>();
									if (typeRef != null)
									{
										// SmartObject property
										var propertyRef = _findReference.FindReferenceSmartObjectProperty(typeRef, instance.Properties["OriginalProperty"], null, options, FindOptionFlags.ConstructDummyIfNotFound);
										if (propertyRef != null) itemResult.AddReference(propertyRef);
									}
								}
							}
						}
					}

					if (instance.Type.Equals("View") &&
						!string.IsNullOrEmpty(instance.Properties["SiteURL"]) &&
						!string.IsNullOrEmpty(instance.Properties["ListID"]))
					{
						var siteUrl = instance.Properties["SiteURL"];
						// Re-parsing normalizes the list id to Guid's default lowercase hyphenated
						// form before lookup, and a malformed ListID throws here.
						var listId = instance.Properties["ListID"] != null ? Guid.Parse(instance.Properties["ListID"]).ToString() : string.Empty;
						if (!string.IsNullOrEmpty(siteUrl) && !string.IsNullOrEmpty(listId))
						{
							// Two references are created, the site URL as Text and the list id as
							// Guid, each keyed by both values; ApplyChanges reads them back by the
							// names "SiteURL" and "ListID".
							var siteUrlProperty = _findReference.FindReferenceSharepoint2013ListSettingProperty("SiteURL", siteUrl, null, SourceCode.ComponentModel.DataType.Text, siteUrl, listId, options, FindOptionFlags.ConstructDummyIfNotFound);
							var listIdProperty = _findReference.FindReferenceSharepoint2013ListSettingProperty("ListID", listId, null, SourceCode.ComponentModel.DataType.Guid, siteUrl, listId, options, FindOptionFlags.ConstructDummyIfNotFound);
							if (siteUrlProperty != null) itemResult.AddReference(siteUrlProperty);
							if (listIdProperty != null) itemResult.AddReference(listIdProperty);
						}
					}

					// Type
					var typeReference = _findReference.FindReferenceControlType(instance.Type, options, FindOptionFlags.ConstructDummyIfNotFound);
					if (typeReference != null) itemResult.AddReference(typeReference);
				}

				// Add the control type
				controlTypesType.AddMember(controlType);

				// Displaytemplate
				if(!string.IsNullOrEmpty(instance.Properties["DisplayTemplate"]))
				{
					// Each non-null expression is generated with the control passed along, so
					// expression references are tied to this control.
					var template = instance.GetDisplayTemplateInstance();
					foreach (var expression in template)
					{
						if(expression != null)
							_expressionFactory.Generate(expression, options, ref itemResult, instance);
					}
				}
				// Styles and conditional styles are generated for every built control, independent
				// of the reference flags above.
				_stylesFactory.Generate(instance.Styles, options, ref itemResult);
				_conditionalStylesFactory.Generate(instance.ConditionalStyles, options, ref itemResult);
			}
		}

		///<summary>
		///</summary>
		///<param name="rootComplexType"></param>
		///<param name="instance"></param>
		public override void ApplyChanges(ComplexType rootComplexType, Control instance)
		{
			if (_disposed) throw new ObjectDisposedException(GetType().FullName);
			if (rootComplexType == null) throw new ArgumentNullException("rootComplexType");
			// A null control is ignored, but a null root type throws first.
			if (instance != null)
			{
				CustomControlFactory?.ApplyChanges(rootComplexType, instance);

				// Include Always - Name a Value can be provided from the designer
				var complexType = rootComplexType.GetComplexType(instance);
				if (complexType != null)
				{
					instance.SetName(complexType.Name);

					// Type
					var typeReference = _findReference.FindReferenceControlTypeByValue(rootComplexType.References, instance.Type);
					// The control type is updated before the Picture check below, so that check
					// sees the resolved type value.
					if (typeReference != null)
						instance.Type = typeReference.GetValue<string>();

					// Picture
					if (instance.Type == "Picture" && !string.IsNullOrEmpty(instance.Properties["Source"]))
					{
						// The image is read from the control's own type references, matching where
						// Generate attached it; the Source property gets the image id and its
						// name.
						var image = _findReference.FindReferenceImageValue(complexType.References);
						if (image != null)
							instance.Properties.Set("Source", image.ID.ToString(), image.Name, image.Name);
					}
				}
				else Logger.LogWarningInfo("ControlFactory", "ApplyChanges()", String.Format(Resources.LoggingControlNotFoundInComplexType, instance.Name, instance.Type, instance.Guid));

				// An empty ValidationPattern is skipped as in Generate; an invalid one throws in
				// Guid.Parse here.
				var validationPatternProperty = instance.Properties.Get("ValidationPattern");
				if (validationPatternProperty != null && !string.IsNullOrEmpty(validationPatternProperty.Value))
					_findReference.FindReferenceValidationPatternByValue(rootComplexType.References, Guid.Parse(validationPatternProperty.Value)).TryUpdate(validationPatternProperty);

				var associationSOProperty = instance.Properties.Get("AssociationSO");
				if (associationSOProperty != null && Guid.TryParse(associationSOProperty.Value, out var associationSO) && associationSO != Guid.Empty)
				{
					// SmartObject SOID
					_findReference.FindReferenceSmartObjectByValue(rootComplexType.References, associationSO).TryUpdate(associationSOProperty);

					// SmartObject Property Reference
					var associatedJoinPropertyProperty = instance.Properties.Get("AssociatedJoinProperty");
					// Only presence is checked here, not emptiness as in Generate; the lookup is
					// scoped to the parsed association SmartObject.
					if (associatedJoinPropertyProperty != null)
						_findReference.FindReferenceSmartObjectPropertyByValue(rootComplexType.References, associatedJoinPropertyProperty.Value, null, associationSO).TryUpdate(associatedJoinPropertyProperty, true);

					// SmartObject valueProperty
					var valuePropertyProperty = instance.Properties.Get("ValueProperty");
					if (valuePropertyProperty != null)
						_findReference.FindReferenceSmartObjectPropertyByValue(rootComplexType.References, valuePropertyProperty.Value, null, associationSO).TryUpdate(valuePropertyProperty, true);
				}

				var displaySOProperty = instance.Properties.Get("DisplaySO");
				if (displaySOProperty != null && Guid.TryParse(displaySOProperty.Value, out var displaySO) && displaySO != Guid.Empty)
				{
					// SmartObject SOID
					_findReference.FindReferenceSmartObjectByValue(rootComplexType.References, displaySO).TryUpdate(displaySOProperty);

					// SmartObject Property Reference
					var displayJoinPropertyProperty = instance.Properties.Get("DisplayJoinProperty");
					if (displayJoinPropertyProperty != null)
						_findReference.FindReferenceSmartObjectPropertyByValue(rootComplexType.References, displayJoinPropertyProperty.Value, null, displaySO).TryUpdate(displayJoinPropertyProperty, true);
				}

				// OriginalProperty
				var originalPropertyProperty = instance.Properties.Get("OriginalProperty");
				// Unlike Generate, every matching source is tried rather than stopping at the
				// first one.
				if (originalPropertyProperty != null)
				{
					// check control's source
					foreach (var source in GetSources(instance))
					{
						// Match SO via value
						var so = Guid.Empty;
						// Sources whose SourceID is not a non-empty GUID are skipped.
						if (Guid.TryParse(source.SourceID, out so) && so != Guid.Empty)
							_findReference.FindReferenceSmartObjectPropertyByValue(rootComplexType.References, originalPropertyProperty.Value, null, so).TryUpdate(originalPropertyProperty, true);
					}
				}

				// SiteURL and ListID for Sharepoint Controls
				if (instance.Type.Equals("View") &&
					!string.IsNullOrEmpty(instance.Properties["SiteURL"]) &&
					!string.IsNullOrEmpty(instance.Properties["ListID"]))
				{
					// Both settings are overwritten with the values resolved from the references
					// Generate created under the same names.
					instance.Properties["SiteURL"] = _findReference.FindReferenceSharepoint2013ListSettingValue(rootComplexType.References, "SiteURL", instance.Properties["SiteURL"], SourceCode.ComponentModel.DataType.Text);
					instance.Properties["ListID"] = _findReference.FindReferenceSharepoint2013ListSettingValue(rootComplexType.References, "ListID", instance.Properties["ListID"], SourceCode.ComponentModel.DataType.Guid);
				}

				// DisplayTemplate
				if (!string.IsNullOrEmpty(instance.Properties["DisplayTemplate"]))
				{
					// If it is not a SO then the it is a template.
					if (instance.Properties["DisplayTemplate"].StartsWith("<template>", StringComparison.OrdinalIgnoreCase))
					{
						// there is multiple expressions
						var template = instance.GetDisplayTemplateInstance();
						var sbTemplate = new StringBuilder();
						sbTemplate.Append("<Template>");

						foreach (var expression in template)
						{
							if (expression != null)
							{
								// Each expression gets its changes applied before it is
								// serialized, so the rebuilt template carries the updated values.
								_expressionFactory.ApplyChanges(rootComplexType, expression, instance);
								sbTemplate.Append(expression.ToXml());
							}
						}

						sbTemplate.Append("</Template>");
						instance.Properties["DisplayTemplate"] = sbTemplate.ToString();
					}
					else
					{
						// Any other value is treated as a SmartObject property name. DisplaySO is
						// tried first; a failed TryParse leaves so empty, so AssociationSO is
						// tried next.
						var so = Guid.Empty;

						if (!string.IsNullOrEmpty(instance.Properties["DisplaySO"]))
							Guid.TryParse(instance.Properties["DisplaySO"], out so);

						if (so == Guid.Empty && !string.IsNullOrEmpty(instance.Properties["AssociationSO"]))
							Guid.TryParse(instance.Properties["AssociationSO"], out so);

						if (so != Guid.Empty)
						{
							var displayTemplateSOProperty = instance.Properties.Get("DisplayTemplate");
							if (displayTemplateSOProperty != null)
							{
								_findReference.FindReferenceSmartObjectPropertyByValue(rootComplexType.References, displayTemplateSOProperty.Value, null, so).TryUpdate(displayTemplateSOProperty, true);
							}
						}
					}
				}

				_stylesFactory.ApplyChanges(rootComplexType, instance.Styles);
				_conditionalStylesFactory.ApplyChanges(rootComplexType, instance.ConditionalStyles);
			}
		}

		/// <summary>
		/// A lazy iterator, so the debug log for a control outside a View is written only when the
		/// result is enumerated.
		/// </summary>
		private IEnumerable<Source> GetSources(Control instance)
		{
			var view = instance.FindContainerOfType<View>();
			if (view != null)
			{
				foreach (Source source in view.Sources)
				{
					// Only SmartObject sources are returned, and only those with no context or
					// whose ContextID matches this control's Guid; case is ignored because
					// Guid.ToString is lowercase.
					if (source.SourceType == ViewSourceType.SmartObject &&
						(source.ContextType == ViewSourceContextType.None || source.ContextID.Equals(instance.Guid.ToString(), StringComparison.OrdinalIgnoreCase)))
					{
						yield return source;
					}
				}
			}
			else
			{
				Logger.LogDebugInfo("ControlFactory", "GetSources()", String.Format(Resources.LoggingObjectNotOfType, typeof(View)));
			}
		}

		#region Dispose

		/// <summary>
		/// Clears the imported factories and the logger once; base.Dispose still runs on every
		/// call.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				_conditionalStylesFactory = null;
				_expressionFactory = null;
				_stylesFactory = null;
				_findReference = null;
				Logger = null;
				_disposed = true;
			}
			base.Dispose(disposing);
		}

		#endregion Dispose

		#endregion Methods
	}
}
