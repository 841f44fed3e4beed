/*
 * Converts a smart wizard event between its designer model and the authoring event item, in both
 * directions. Deploy walks each configured control value and stores it in one of two places: in
 * the item's Grid under a "control_token" key, or in its Fields under the control name. Along the
 * way it records shape data (quick references, wrapped fields, item references, data fields) on a
 * ShapeSmartWizardEventItem. Load reads that same shape data back to rebuild the model. Some
 * values are wrapped on deploy in inline functions ("Join", "GetFileFromContent"), and Load
 * unwraps them again using flags kept in the shape data.
 */
using Newtonsoft.Json;
using SourceCode.Framework;
using SourceCode.WebDesigner.Deployment.K2Process.Processes;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ExternalReferenceDefinitions;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SmartWizard;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.WizardPages;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.WizardPages.Controls;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Functions.Design;
using SourceCode.Workflow.Design.Shapes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using K2Object = SourceCode.Workflow.Authoring.K2Object;


namespace SourceCode.WebDesigner.Deployment.K2Process.Events.SmartWizards
{
	public class SmartWizardEventItemHandler : HandlerBase
	{
		/// <summary>
		/// Name, path, description and input names of the Join inline function that
		/// WrapInJoinFunction builds; the path is an assembly-qualified type name, then '|', then
		/// the method name.
		/// </summary>
		private const string Function_Join_Name = "Join";
		private const string Function_Join_MethodPath = "SourceCode.Workflow.Functions.TextManipulation, SourceCode.Workflow.Functions, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d|Join";
		private const string Function_Join_MethodDescription = "Join(Values, Seperator)";
		private const string Function_Join_Input_Values = "Values";
		private const string Function_Join_Input_Seperator = "Seperator";

		/// <summary>
		/// Name, path, description and input names of the GetFileFromContent inline function; Load
		/// also compares inline function names against File_Function_Field_Name to find and unwrap
		/// it.
		/// </summary>
		private const string File_Function_Field_Name = "GetFileFromContent";
		private const string File_Function_Field_MethodPath = "SourceCode.Workflow.Functions.Files, SourceCode.Workflow.Functions, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d|GetFileFromContent";
		private const string File_Function_Field_MethodDescription = "Get File From Content";
		private const string File_Function_Field_FileName_Input = "FileName";
		private const string File_Function_Field_Content_Input = "Content";

		public SmartWizardEventItemHandler()
			: base() 
		{
		}

		public SmartWizardEventItemHandler(ComponentController controller)
			: base(controller) 
		{
		}

		public SmartWizardEventItemHandler(ComponentController controller, ShapesView view, ProcessView processView)
			: base (controller, view, processView) 
		{
		}

		/// <summary>
		/// Entry point for deployment: accepts only a SmartWizardEvent model and hands its
		/// configuration to the internal Deploy, casting the returned event item to T.
		/// </summary>
		public override T Deploy<T>(object modelObject)
		{
			if (modelObject == null)
			{
				throw new ArgumentNullException("modelObject");
			}

			SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SmartWizard.SmartWizardEvent modelSmartWizardEvent = modelObject as SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SmartWizard.SmartWizardEvent;

			if (modelSmartWizardEvent != null)
			{
				// If configuration is not a SmartWizardConfiguration, the cast gives null and the
				// internal Deploy throws ArgumentNullException for "modelConfiguration".
				return (T)Deploy(Controller, modelSmartWizardEvent.configuration as SmartWizardConfiguration, modelSmartWizardEvent);
			}
			throw new ArgumentNullException("modelObject as ModelItemSmartWizardEvent");
		}

		#region Helper Methods
		/// <summary>
		/// Flags every external reference definition named by the wizard's SmartObject mappings, so
		/// that definition is marked as in use during deployment.
		/// </summary>
		internal void FlagExternalReferenceDefinitionsCandidate(SmartWizardDefinition smartObjectWizardDefinition)
		{
			// Mappings whose smartObjectName is null, empty or whitespace are skipped before the
			// token test.
			foreach (SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.SmartObjectMappings.SmartObjectMapping propertyMapping in smartObjectWizardDefinition.smartObjectMappings.Where(x => !string.IsNullOrWhiteSpace(x.smartObjectName)))
			{
				if (IsExternalDefinitionToken(propertyMapping.smartObjectName))
				{
					ExternalReferenceDefinitionHandler.FlagExternalReferenceDefinition(
						Controller.ResolveReference<ExternalReferenceDefinition>(propertyMapping.smartObjectName)
					);
				}
			}
		}

		/// <summary>
		/// Same flagging for one property mapper row: its tokenReference is resolved and flagged
		/// when it is an external definition token.
		/// </summary>
		internal void FlagExternalReferenceDefinitionsCandidate(PropertyMapperRowValueCollection propertyMapperRowValueCollection)
		{
			if (propertyMapperRowValueCollection == null)
			{
				throw new ArgumentNullException("propertyMapperRowValueCollection");
			}

			if (IsExternalDefinitionToken(propertyMapperRowValueCollection.tokenReference))
			{
				ExternalReferenceDefinitionHandler.FlagExternalReferenceDefinition(
						Controller.ResolveReference<ExternalReferenceDefinition>(propertyMapperRowValueCollection.tokenReference)
					);
			}
		}

		/// <summary>
		/// Returns true when the token contains a square-bracketed segment, for example "abc[def]"
		/// is true and "abc" is false; null or empty gives false.
		/// </summary>
		internal bool IsExternalDefinitionToken(string token)
		{
			if (string.IsNullOrEmpty(token)) return false;
			var et = new Regex(@".*?(\[.*?\])", RegexOptions.Singleline | RegexOptions.IgnoreCase);
			return et.Match(token).Success;
		}
		#endregion
        /// <summary>
        /// Builds the JalteTecWizardEventItem for a wizard event. Each control value is handled by
        /// the first branch that matches, in this order: mapper rows go to Grid; a filter, list
        /// options or plain value goes to Fields under the control name. Shape bookkeeping happens
        /// only when ShapesView yields a view item.
        /// </summary>
        internal object Deploy(ComponentController controller, SmartWizardConfiguration modelConfiguration, SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SmartWizard.SmartWizardEvent modelEvent)
		{
			 
			if (controller == null) { throw new ArgumentNullException("controller"); }
			if (modelConfiguration == null) { throw new ArgumentNullException("modelConfiguration"); }
			if (modelEvent == null) { throw new ArgumentNullException("modelEvent"); }

			// Filled lazily the first time a dynamic value needs it, then reused for the remaining
			// controls.
			List<ItemReference> eventItemReferences = new List<ItemReference>();
			var wizardDefinition = modelEvent.wizardDefinition as SmartWizardDefinition;


			if(wizardDefinition != null)
			{
                // External definitions used by the wizard's mappings are flagged before any
                // control value is converted.
                FlagExternalReferenceDefinitionsCandidate(wizardDefinition);
            }

			JalteTecWizardEventItem eventItem = new JalteTecWizardEventItem();
			SourceCode.Workflow.Design.ShapeSmartWizardEventItem shapeSmartWizardEventItem = null;
            var smartObjectFilterHandler = new SmartObjectFilterHandler(this, ShapesView);

            // Without a ShapesView or a view item, shapeSmartWizardEventItem stays null and all
            // quick references, wrapped fields and item-reference lists are skipped, so Load later
            // has no shape data to use.
            if(ShapesView != null)
			{
				// The view item is keyed by the configuration's internalId, and the shape data is
				// attached to it so Load can find it through MappedViewItem.
				var viewItem = ShapesView.AddShapeViewItem("SmartWizardEventItem", eventItem, modelConfiguration.internalId);
				if(viewItem != null)
				{
					shapeSmartWizardEventItem = new ShapeSmartWizardEventItem();
					shapeSmartWizardEventItem.WizardId = modelEvent.wizardId;
                    viewItem.ShapeEventItemData = shapeSmartWizardEventItem;
				}
			}
			
			if(modelConfiguration.controlValues.Count() > 0)
			{
				foreach(var control in modelConfiguration.controlValues)
				{ 
					var authoringField = new K2Field();

                    if (control.Value != null)
                    {
                        if (control.Value.values != null && control.Value.values.Count() > 0)
                        {
                            // Each entry is one mapper row. Its key is the original value key, and
                            // its value holds the tokenReference and the mapped expression.
                            foreach (var expressions in control.Value.values)
                            {
                                FlagExternalReferenceDefinitionsCandidate(expressions.Value);
                                #region Mapping
                                 //if internal reference is available
                                if (!string.IsNullOrEmpty(expressions.Value.value.type) && expressions.Value.value.type.ToUpperInvariant().Equals("DATAFIELD") && expressions.Value.value.smartFields != null && expressions.Value.value.smartFields.Count == 1)
                                {
                                    //handle field property reference
                                    SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.DataField field = null;
                                    string reference = string.Empty;
                                    if (expressions.Value.value.smartFields[0] is TextField)
                                    {
                                        var textField = expressions.Value.value.smartFields[0] as TextField;
                                        field = controller.ResolveReference<SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.DataField>(textField.text);
                                        reference = textField.text;
                                    }
                                    else if (expressions.Value.value.smartFields[0] is SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields.DataField)
                                    {
                                        var dataField = expressions.Value.value.smartFields[0] as SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields.DataField;
                                        field = controller.ResolveReference<SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.DataField>(dataField.dataFieldReference);
                                        reference = dataField.dataFieldReference;
                                    }

                                    // When resolution fails, the smart field is left as is and no
                                    // quick reference is stored.
                                    if (field != null)
                                    {
                                        if (shapeSmartWizardEventItem != null)
                                        {
                                            // Stores tokenReference → original data field
                                            // reference. Load looks this up by token and swaps the
                                            // title TextField back into a DataField.
                                            shapeSmartWizardEventItem.QuickReferenceCollection.Add(new ShapeItemString(expressions.Value.tokenReference, reference));
                                        }
                                        // Replaces the reference with a TextField holding the
                                        // title, so the authoring model built below carries the
                                        // title text.
                                        expressions.Value.value.smartFields[0] = new TextField()
                                        {
                                            text = field.title
                                        };
                                    }
                                }

                                // Grid key is "<control name>_<tokenReference>", e.g. control
                                // "Mapper1" and token "Prop" give "Mapper1_Prop"; Load splits it
                                // at the first underscore to recover both parts.
                                var wizardKey = $"{control.Key}_{expressions.Value.tokenReference}";

                                // File-type properties fed from an image XML property get the
                                // GetFileFromContent wrapper; anything else becomes a plain
                                // authoring field.
                                var inlineFunction = getFileFromContentInlineFunction(controller, expressions);
                                if (inlineFunction != null)
                                {
                                    authoringField = inlineFunction;
                                }
                                else
                                {
                                    authoringField = CreateAuthoringModel<K2Field>(expressions.Value.value);
                                }

                                eventItem.Grid.Add(wizardKey, authoringField);

                                //shape should contain a reference, so on load we can rebuild the configuration
                                if (shapeSmartWizardEventItem != null)
                                {
                                    // Stores gridKey → original row key, so Load can restore the
                                    // row key when the token does not resolve to a property.
                                    shapeSmartWizardEventItem.QuickReferenceCollection.Add(new ShapeItemString(wizardKey, expressions.Key));
                                }
                                #endregion
                            }
                        }
                        else if (control.Value.filterValue != null && control.Value.filterValue.expressions.Count() > 0)
                        {
                            // Filter expressions are converted by SmartObjectFilterHandler; the
                            // null and false arguments are passed through as shown.
                            authoringField = smartObjectFilterHandler.CreateSmartObjectFilter(control.Value.filterValue.expressions, null, false);

                            eventItem.Fields.Add(control.Key, authoringField);
                        }
                        else if (control.Value.listOptions != null && !string.IsNullOrEmpty(control.Value.listOptions.filterOption) && !(control.Value.listOptions.filterOption.ToUpper().Equals("ALL") && !control.Value.listOptions.orderedBy))
                        {
                            authoringField = SmartObjectListOptionsHandler.CreateListOptions(control.Value.listOptions);

                            eventItem.Fields.Add(control.Key, authoringField);
                        }
                        else if (control.Value.value != null && control.Value.value.smartFields != null && control.Value.value.smartFields.Count() > 0)
                        {
                            authoringField = CreateAuthoringModel<K2Field>(control.Value.value);

                            // Dynamic values may need the Join wrapper, which depends on the
                            // event's item references.
                            if (control.Value.value.isDynamic)
                            {
                                // Item references resolve once per Deploy call; if none resolve,
                                // the list stays empty and this is tried again for the next
                                // dynamic value.
                                if (eventItemReferences.Count == 0)
                                {
                                    foreach (var itemReferenceKey in modelConfiguration.itemReferences)
                                    {
                                        var itemReference = controller.ResolveReference<ItemReference>(itemReferenceKey);
                                        if (itemReference != null)
                                        {
                                            eventItemReferences.Add(itemReference);
                                        }
                                    }
                                }

                                // Wraps the field in Join only when an item reference property
                                // points back at this control; otherwise the field is returned
                                // unchanged.
                                authoringField = WrapStaticReferenceValues(shapeSmartWizardEventItem, eventItemReferences, control.Key, authoringField);
                            }
                            eventItem.Fields.Add(control.Key, authoringField);
                        }
                    }
                }
			}

			// The full wizard definition is persisted as JSON; Load parses it back with
			// LoadFromJson to look up control types and mappers.
			string json = JsonConvert.SerializeObject(modelEvent.wizardDefinition);
			var externalReferenceDefinitionsJson = JsonConvert.SerializeObject(controller.ResolveReference<object>(".externalReferenceDefinitions"));
			if (string.IsNullOrEmpty(externalReferenceDefinitionsJson))
            {
				externalReferenceDefinitionsJson = string.Empty;
            }
			var itemReferencesJson = JsonConvert.SerializeObject(controller.ResolveReference<object>("configuration.itemReferences"));

			eventItem.SmartWizardDefinitionJson = json;
			eventItem.ItemReferencesConfigurationJson = itemReferencesJson;

			// These two lists are restored one-for-one into itemReferences and dataFields by Load.
			if(shapeSmartWizardEventItem != null)
			{
				foreach (var item in modelConfiguration.itemReferences)
				{
					shapeSmartWizardEventItem.ItemReferences.Add(new ShapeItemString(item));
				}

				foreach(var item in modelConfiguration.dataFields)
				{
					shapeSmartWizardEventItem.DataFields.Add(new ShapeItemString(item));
				}
			}

			return eventItem;
			
		}

        /// <summary>
        /// Returns a GetFileFromContent wrapper only when all of these hold: the token resolves to
        /// a property of type "file"; the value is a single ItemReferenceField; its property's
        /// system name ends with "Image.XML" (any case); and the item reference's method has type
        /// "Read". Otherwise it returns null.
        /// </summary>
        private SourceCode.Workflow.Authoring.K2Field getFileFromContentInlineFunction(ComponentController controller, KeyValuePair<string, PropertyMapperRowValueCollection> expressions)
        {

			if(expressions.Value.tokenReference != null)
            {
				var field = controller.ResolveReference<SmartObjectPropertyField>(expressions.Value.tokenReference);

				if(field != null && field.type != null && string.Equals(field.type, "file", StringComparison.OrdinalIgnoreCase))
                {
					if(expressions.Value.value.smartFields != null && expressions.Value.value.smartFields.Count == 1 && expressions.Value.value.smartFields[0] is ItemReferenceField)
                    {
						var itemRefField = expressions.Value.value.smartFields[0] as ItemReferenceField;
						var propertyReference = controller.ResolveReference<ExternalReferencePropertyReference>(itemRefField.smartObjectPropertyReference);
						if(propertyReference != null && propertyReference.propertySystemName != null && propertyReference.propertySystemName.EndsWith("Image.XML", StringComparison.OrdinalIgnoreCase))
                        {
							var itemReference = controller.ResolveReference<ItemReference>(itemRefField.itemReferenceDefinitionReference);
							// A missing item reference or method gives a null type, which fails
							// the "Read" comparison and leads to null.
							SmartObjectMethodField resolvedMethod = controller.ResolveReference<SmartObjectMethodField>(itemReference?.methodReference);
							if (string.Equals(resolvedMethod?.type, "Read", StringComparison.OrdinalIgnoreCase))
							{
								// The value is converted to an authoring field first, then split
								// into the FileName and Content inputs of the function.
								var originalContent = this.CreateAuthoringModel<K2Field>(expressions.Value.value);
								var fileFromContentFunction = GetFileFromContentInlineFunction(originalContent, propertyReference.propertySystemName);
								
								// The function gets its own view item, keyed by the value's
								// internalId, with IsAutoWrapped set; Load uses that flag to
								// recognise and strip the wrapper.
								var viewItem = ShapesView?.AddShapeViewItem(File_Function_Field_Name, fileFromContentFunction, expressions.Value.value.internalId);
								if (viewItem != null)
								{
									var shapeExpression = new ShapeExpressionItem();
									shapeExpression.IsAutoWrapped = true;
									viewItem.ShapeExpressionItem = shapeExpression;
								}
								return fileFromContentFunction;
							}
                        }
                    }
                }

            }
			return null;
        }

		/// <summary>
		/// Builds the GetFileFromContent function field from one item-reference authoring field. It
		/// relies on the first part being an ItemReferenceFieldPart; otherwise the cast yields null
		/// and the property assignment throws.
		/// </summary>
		private SourceCode.Workflow.Authoring.K2Field GetFileFromContentInlineFunction(K2Field content, string propertySystemName)
        {
            if (content == null)
            {
				throw new ArgumentNullException("content");
            }

			var fileFromContentFunction = new FunctionFieldPart()
			{
				WizardDefinition = new FunctionFieldPartDefinition(),
				Name = File_Function_Field_Name,
				MethodDescription = File_Function_Field_MethodDescription,
				ValueType = typeof(string),
				ReturnType = typeof(string[]),
				IsList = true,
				MethodPath = File_Function_Field_MethodPath,
			};

			// For example, "Photo.Image.XML" gives "Photo.Image.FileName" for the FileName input.
			var fileName = propertySystemName.Replace(".XML", ".FileName");

			// A clone is taken because content itself is changed below and used as the Content
			// input; the clone keeps the FileName input separate.
			var fileNameConfiguration = content.Clone<K2Field>();
			(fileNameConfiguration.Parts[0] as ItemReferenceFieldPart).ItemReferenceRuntimeProperty = fileName;

			fileFromContentFunction.Inputs.Add(
				new FunctionInput()
				{
					Name = File_Function_Field_FileName_Input,
					Type = typeof(string),
					Value = fileNameConfiguration
				}
			);

			// For example, "Photo.Image.XML" gives "Photo.Image.Content" for the Content input.
			var contentFileName = propertySystemName.Replace(".XML", ".Content");

			// The Content input is typed object, so the part's value type is changed to match.
			content.Parts[0].ValueType = typeof(object);
			(content.Parts[0] as ItemReferenceFieldPart).ItemReferenceRuntimeProperty = contentFileName;

			// Content is added second; Load reads parameters[1] to unwrap it, so this order must
			// be kept.
			fileFromContentFunction.Inputs.Add(
				new FunctionInput()
				{
					Name = File_Function_Field_Content_Input,
					Type = typeof(object),
					Value = content
				}
			);

			return new K2Field(fileFromContentFunction);

        }
		/// <summary>
		/// Rebuilds a SmartWizardConfiguration from a persisted event item. It returns null for any
		/// other object type. The steps run in order: Fields become control values, item and
		/// external references are resolved into a fresh controller, Grid entries are merged into
		/// per-control value collections, and the shape lists are restored.
		/// </summary>
		protected override object Load(SourceCode.Framework.PersistableObject persistableObject)
		{
			JalteTecWizardEventItem smartWizardEventItem = persistableObject as JalteTecWizardEventItem;

			ShapeSmartWizardEventItem shapeSmartWizardEventItem = null;

			if (smartWizardEventItem != null)
			{
				var modelSmartEventWizardConfiguration = new SmartWizardConfiguration();

				// Shape data may be absent; every use of it below is null-guarded.
				if (MappedViewItem != null)
				{
					var viewItem = MappedViewItem as ShapeViewItem;
					if (viewItem != null && viewItem.ShapeEventItemData != null)
					{
						shapeSmartWizardEventItem = viewItem.ShapeEventItemData as ShapeSmartWizardEventItem;
					}
				}

				// A fresh controller is used, so the references resolved into it below serve the
				// key lookups in the grid loop.
				var componentController = new ComponentController();

				var wizardDefinition = componentController.LoadFromJson<SmartWizardDefinition>(smartWizardEventItem.SmartWizardDefinitionJson);

				//map the control values

				foreach (PersistableObjectDictionaryEntry control in smartWizardEventItem.Fields)
				{					
					// Without shape data no wrapped fields are known, so no Join is unwrapped.
					modelSmartEventWizardConfiguration.controlValues.Add(control.Key, GetModelControlValue(wizardDefinition, control, shapeSmartWizardEventItem?.WrappedFields));
				}

				// Item references and external reference definitions are registered before the
				// grid loop, because GetItemKey resolves tokens through this controller.
				var itemReferencesToDeploy = JsonConvert.DeserializeObject<VariantListCollection<ItemReference>>(((ExecutableItem)smartWizardEventItem).Extender.Configuration["ItemReferencesConfigurationJson"].Text);
				var itemReferenceHandler = new ItemReferenceHandler(null, ShapesView, ProcessView);
				itemReferenceHandler.ResolveItemReferences(componentController, itemReferencesToDeploy);

				//Add ExternalReferences needed to the Configuration.
				var externalReferenceHandler = new ExternalReferenceDefinitionHandler(null, ShapesView, ProcessView);
				var externalReferenceDefinitionsToDeploy = JsonConvert.DeserializeObject<VariantListCollection<ExternalReferenceDefinition>>(((ExecutableItem)smartWizardEventItem).Extender.Configuration["ExternalReferenceDefinitionJson"].Text);
				externalReferenceHandler.ResolveExternalReferences(componentController, externalReferenceDefinitionsToDeploy);


				//load the actual grid
				foreach (PersistableObjectDictionaryEntry modelWizardControl in smartWizardEventItem.Grid)
				{
					ControlValueCollection controlCollection = new ControlValueCollection();

					// Each Grid entry converts back into a model Expression; entries that convert
					// to null are skipped.
					var exp = CreateModelObject<Expression>(modelWizardControl.Value, ShapesView);
                    var shapeAuthoringModel =(ShapeViewItem)ShapesView?.ItemData.GetViewItem(modelWizardControl.Value);

                    if (exp != null)
					{

                        // Only expressions flagged IsAutoWrapped on their view item are unwrapped,
                        // which matches the view item set up when the file function was added.
                        if (exp.smartFields.Count == 1 && shapeAuthoringModel != null && shapeAuthoringModel.ShapeExpressionItem?.IsAutoWrapped == true)
                        {
							if (exp.smartFields[0] is InlineFunctionField)
							{

								var inlineFunctionReference = exp.smartFields[0] as InlineFunctionField;
								if (inlineFunctionReference != null && string.Equals(inlineFunctionReference.functionName, File_Function_Field_Name, StringComparison.OrdinalIgnoreCase))
                                {
									// parameters[1] is the Content input, added second by
									// GetFileFromContentInlineFunction; its first smart field
									// replaces the function.
									exp.smartFields[0] = inlineFunctionReference.parameters[1].value.smartFields[0];

                                }

                            }

                        }

						var modelExpression = new PropertyMapperRowValueCollection()
						{
							value = exp,
							tokenReference = string.Empty
						};

						// Grid keys without an underscore are not added to any control.
						if (modelWizardControl.Key.Contains("_"))
						{
							//If its mapped to external definition, then we need to provide underlying DF.

							var split = modelWizardControl.Key.Split('_');
							if (split.Length >= 2)
							{
								var controlName = split.First();
								var propertyMapper = GetControl(wizardDefinition, controlName) as SmartWizardPropertyMapper;
								var itemKey = modelWizardControl.Key.Replace(controlName + "_", string.Empty);
								// Prefers the resolved property's system name as the row key; an
								// empty result means the token did not resolve or resolution
								// threw.
								var actualKey = GetItemKey(componentController, itemKey);
								modelExpression.tokenReference = itemKey;

								if (shapeSmartWizardEventItem != null && shapeSmartWizardEventItem.QuickReferenceCollection != null)
                                {
									// For mappers that map to data fields, the title TextField
									// written on deploy is turned back into a DataField using the
									// reference kept under the token key.
									if(propertyMapper != null && propertyMapper.mapToDataFields)
                                    {
										if (shapeSmartWizardEventItem.QuickReferenceCollection.Contains(itemKey))
                                        {
											var quickReference = shapeSmartWizardEventItem.QuickReferenceCollection[itemKey];
                                            if (quickReference != null)
											{
												if(modelExpression.value.smartFields != null && modelExpression.value.smartFields.Count == 1 && modelExpression.value.smartFields[0] is TextField)
                                                {
													modelExpression.value.type = "Datafield";
													modelExpression.value.smartFields[0] = new SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields.DataField()
													{
														dataFieldReference = quickReference.Value
													};
												}
											}
                                        }
									}
									// When the token did not resolve, the original row key stored
									// under the full grid key is restored instead.
									if (shapeSmartWizardEventItem.QuickReferenceCollection.Contains(modelWizardControl.Key) && actualKey.Equals(string.Empty))
									{
										actualKey = shapeSmartWizardEventItem.QuickReferenceCollection[modelWizardControl.Key].Value;
									}
								}

								// As a last fallback, the token itself becomes the row key.
								if (string.IsNullOrEmpty(actualKey))
								{
									actualKey = itemKey;
								}

								ControlValueCollection existingvalueCollection = new ControlValueCollection();

								// Rows for a control that already has a collection (from Fields or
								// an earlier row) are merged into it; otherwise a new collection
								// is registered.
								if(modelSmartEventWizardConfiguration.controlValues.TryGetValue(controlName, out existingvalueCollection))
								{
									existingvalueCollection.values.Add(actualKey, modelExpression);
                                }
								else
                                {
									controlCollection.values.Add(actualKey, modelExpression);
									modelSmartEventWizardConfiguration.controlValues.Add(controlName, controlCollection);
								}
							}

						}

					}
				}

				// Restores the item reference and data field lists that Deploy copied into the
				// shape data.
				if(shapeSmartWizardEventItem != null)
				{
					foreach(ShapeItemString item in shapeSmartWizardEventItem.ItemReferences)
					{
						if (item != null)
						{
							modelSmartEventWizardConfiguration.itemReferences.Add(item.Value);
						}
					}

					foreach(ShapeItemString item in shapeSmartWizardEventItem.DataFields)
					{
						if (item != null)
						{
							modelSmartEventWizardConfiguration.dataFields.Add(item.Value);
						}
					}
				}

				return modelSmartEventWizardConfiguration;
			}
			return null;
		}
        /// <summary>
        /// Wraps a dynamic field in Join when one of the event's item references has type
        /// SmartObjectPate and exactly one property whose value is "{controlName}", e.g. "{Text1}"
        /// for control "Text1". The first match stops the search.
        /// </summary>
        internal K2Field WrapStaticReferenceValues(ShapeSmartWizardEventItem shapeSmartWizardEventItem, List<ItemReference> eventItemReferences, string controlName, K2Field fieldValue)
		{
			bool textboxOverrider = false;
			foreach (var itemReference in eventItemReferences)
			{
				if (itemReference.type == ItemReferenceItemTypes.SmartObjectPate && itemReference.properties != null && itemReference.properties.Count == 1 && itemReference.properties[0].value.Equals("{" + controlName + "}"))
				{
					textboxOverrider = true;
					break;
				}
			}
			if (textboxOverrider)
			{
				if (shapeSmartWizardEventItem != null)
				{
					// Recording the control name lets GetModelControlValue unwrap the Join on load
					// and mark the value dynamic.
					shapeSmartWizardEventItem.WrappedFields.Add(new ShapeItemString(controlName));
				}
				var wrappedField = WrapInJoinFunction(fieldValue);
				return wrappedField;
			}

			return fieldValue;
		}

        /// <summary>
        /// Builds a Join function with the field as its Values input and ";" as its Seperator
        /// input.
        /// </summary>
        internal K2Field WrapInJoinFunction(K2Field fieldValue)
		{
			var joinFunctionField = new FunctionFieldPart()
			{
				Name = Function_Join_Name,
				MethodDescription = Function_Join_MethodDescription,
				ValueType = typeof(string),
				ReturnType = typeof(string),
				IsList = false,
				MethodPath = Function_Join_MethodPath
			};

			// The field itself is changed to a string list before being wrapped, so the caller's
			// field object is altered too.
			fieldValue.IsList = true;
			fieldValue.ValueType = typeof(string);

			var valuesInput = new FunctionInput();
			valuesInput.Name = Function_Join_Input_Values;
			valuesInput.Type = typeof(string[]);
			valuesInput.Value = new K2Field(fieldValue);
			joinFunctionField.Inputs.Add(valuesInput);

			var seperatorInput = new FunctionInput();
			seperatorInput.Name = Function_Join_Input_Seperator;
			seperatorInput.Type = typeof(string);
			seperatorInput.Value = new K2Field(new ValueTypePart(";"));
			joinFunctionField.Inputs.Add(seperatorInput);


			return new K2Field(joinFunctionField);
		}

		/// <summary>
		/// Turns one persisted Fields entry back into a control value, branching on the control
		/// type found in the wizard definition. Filters and list options are parsed by their
		/// handlers, and anything else becomes an Expression.
		/// </summary>
		private ControlValueCollection GetModelControlValue(SmartWizardDefinition wizardDefinition, PersistableObjectDictionaryEntry controlEntry, SourceCode.Workflow.Design.ShapeItemStringCollection wrappedFields)
		{
			string type = GetControlType(wizardDefinition, controlEntry.Key);
			var controlValue = new ControlValueCollection();

			K2Field authoringField = controlEntry.Value as K2Field;

			// An unknown control name gives an empty type, which falls through to the default
			// branch.
			switch (type.ToUpper())
			{
				
				case "FILTERCONTROL":
					{
						// Empty filter or list-option fields leave the control value with no
						// filter or list options set.
						if (K2Field.IsNullOrEmpty(authoringField)) break;
						var smartObjectFilterHandler = new SmartObjectFilterHandler(this, ShapesView);
						controlValue.filterValue = new ConfiguredFilter();
						controlValue.filterValue.expressions = smartObjectFilterHandler.LoadSmartObjectFilter(authoringField);
					}
					break;
				case "LISTOPTIONSCONTROL":
					{
						if (K2Field.IsNullOrEmpty(authoringField) || string.IsNullOrWhiteSpace(authoringField.Text)) break;
						controlValue.listOptions = SmartObjectListOptionsHandler.LoadListOptions(authoringField.Text);
					}
					break;
				default:
					//Indicate that the Expression actually Comes from Dynamic.Field
					var isDynamic = false;
					// Only controls recorded as wrapped on deploy have their Join stripped; the
					// Values input's field becomes the expression and isDynamic is set, so
					// redeploying wraps it again.
					if (wrappedFields != null && wrappedFields.Contains(controlEntry.Key) && authoringField.Parts.Count > 0)
					{
						var wrappedFict = authoringField.Parts[0] as FunctionFieldPart;
						if (wrappedFict != null)
						{
							// SingleOrDefault throws if more than one input is named "Values".
							var resolvedWrappedField = wrappedFict.Inputs.SingleOrDefault(i => i.Name.Equals(Function_Join_Input_Values))?.Value;
							if (resolvedWrappedField != null)
							{
								authoringField = resolvedWrappedField;
								isDynamic = true;
							}
						}
					}

					controlValue.value = CreateModelObject<Expression>(authoringField, ShapesView);
					controlValue.value.isDynamic = isDynamic;
					break;
            }


			return controlValue;
		}
		

		/// <summary>
		/// Searches each page's controls, then each row's controls, matching names
		/// case-insensitively; the first page containing a match wins. SingleOrDefault throws if
		/// one list holds two controls with the same name.
		/// </summary>
		private string GetControlType(SmartWizardDefinition smartWizardDefinition, string controlName)
		{
			if (smartWizardDefinition != null)
			{
				foreach (var page in smartWizardDefinition.pages)
				{
					var control = page.controls?.SingleOrDefault(ctrl => ctrl.name.Equals(controlName, StringComparison.InvariantCultureIgnoreCase));
					if (control != null) return control.type;

					foreach (var row in page.rows)
					{
						control = row.controls?.SingleOrDefault(ctrl => ctrl.name.Equals(controlName, StringComparison.InvariantCultureIgnoreCase));
						if (control != null) return control.type;
					}
				}
			}
			return string.Empty;
		}

        /// <summary>
        /// Maps a token to the resolved property's system name; a null result or any exception
        /// gives an empty string, which Load treats as "not resolved".
        /// </summary>
        internal string GetItemKey(ComponentController componentController, string reference)
        {
			try
            {
				var resolvedItemReference = componentController.ResolveReference<SmartObjectPropertyField>(reference);
				return resolvedItemReference != null ? resolvedItemReference.systemName : string.Empty;
			}
			catch
            {
				return string.Empty;
            }

		}
		#region Helper Methods
		/// <summary>
		/// Same case-insensitive search as GetControlType, but returns the control itself, or null
		/// when none matches.
		/// </summary>
		private SmartWizardControl GetControl(SmartWizardDefinition smartWizardDefinition, string controlName)
		{
			if (smartWizardDefinition != null)
			{
				foreach (var page in smartWizardDefinition.pages)
				{
					var control = page.controls?.SingleOrDefault(ctrl => ctrl.name.Equals(controlName, StringComparison.InvariantCultureIgnoreCase));
					if (control != null) return control;

					foreach (var row in page.rows)
					{
						control = row.controls?.SingleOrDefault(ctrl => ctrl.name.Equals(controlName, StringComparison.InvariantCultureIgnoreCase));
						if (control != null) return control;
					}
				}
			}
			return null;
		}
		#endregion
	}
}
