/*
 * Builds the runtime controller definition for a single view or a whole form as an XML document,
 * then returns it as a JavaScript statement that assigns the escaped XML to a string variable.
 * BuildControllers drives the work. A view yields one Controller element. A form yields a
 * form-level controller for controls that belong to no view, then one Controller per view
 * instance, whose ids are prefixed with the form, panel and area item Guids. Expressions,
 * validation groups and validation patterns go into shared sections under the root, each created
 * on first use. Validation patterns are resolved last because they are found by searching the
 * control properties already written, and both the pattern list and control-type data-type
 * defaults are cached per instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SourceCode.Forms.Utilities;
using SourceCode.Forms.Client;
using SourceCode.Forms.Client.Filters;
using SourceCode.Forms.Client.Styling;
using SourceCode.Xml;
using PropertyCollection = SourceCode.Forms.Client.PropertyCollection;

namespace SourceCode.Forms.AppFramework.Runtime.Definition
{
	internal class Controllers
	{
		/// <summary>
		/// String form of Guid.Empty. It is the instance id for view-only output and for form-level
		/// controls, and validation-group code compares against it to tell "no instance" apart from
		/// a real area item.
		/// </summary>
		private readonly static string _emptyGuidString = Guid.Empty.ToString();

		/// <summary>
		/// Loaded from the forms client only on first access through ValidationPatterns, so a
		/// definition with no pattern references never fetches the list.
		/// </summary>
		private ValidationPatternCollection _validationPatterns;
		private DefinitionLookup _definitionLookup;
		private IRuntimeSecurityProvider _securityProvider;
		private FormsClient _formsClient;

		internal ValidationPatternCollection ValidationPatterns
		{
			get
			{
				// Lazy, unsynchronised load: the first call fetches and every later call on this
				// instance reuses the same collection.
				if (_validationPatterns == null)
				{
					_validationPatterns = _formsClient.GetValidationPatterns();
				}

				return _validationPatterns;
			}
		}
		
		/// <summary>
		/// Only stores the collaborators; nothing is fetched until a build method runs.
		/// </summary>
		internal Controllers(DefinitionLookup definitionLookup, IRuntimeSecurityProvider securityProvider, FormsClient formsClient)
		{
			_definitionLookup = definitionLookup;
			_securityProvider = securityProvider;
			_formsClient = formsClient;
		}

		internal string BuildControllers(IClientObject clientObject)
		{
			// Root element that every other section in this class is appended to, either directly
			// or through FirstChild.
			XmlDocument definitionDoc = "<Controllers></Controllers>".CreateXmlDocument(true);
			// Prefix for the view-only case; BuildViewControllerXml ignores it when no area item
			// is given and uses "_" plus the view Guid as the main table instead.
			string prefix = "__" + _emptyGuidString + "_";

			View view = clientObject as View;
			if (view != null)
			{
				// Process the View
				BuildViewControllerXml(view, null, prefix, definitionDoc, null);
				// Passing a null form and the empty-Guid instance means ConstructValidationGroup
				// writes no InstanceID attribute on these groups.
				ConstructValidationGroups(definitionDoc, view.ValidationGroups, view, null, _emptyGuidString);
			}
			else
			{
				Form form = clientObject as Form;
				if (form != null)
				{
					// FormID marks the root as a form definition; the view-only branch leaves it
					// off.
					definitionDoc.DocumentElement.SetAttribute("FormID", form.Guid.ToString());

					// Build the Form Controller XML
					BuildFormControllerXml(form, definitionDoc);
					ConstructValidationGroups(definitionDoc, form.ValidationGroups, null, form, _emptyGuidString);

					foreach (ViewInstance viewInstance in form.ViewInstances)
					{
						// Process the View instance
						AreaItem areaItem = viewInstance.AreaItem;
						View viewItem = viewInstance.View;

						// Each view instance gets a prefix joining form, panel and area item
						// Guids, e.g. form F, panel P, item A gives "F_P_A_", and the view's main
						// table becomes "F_P_A_" + view Guid.
						prefix = string.Format("{0}_{1}_{2}_",
							form.Guid, areaItem.Area.Panel.Guid, areaItem.Guid);
						BuildViewControllerXml(viewItem, form, prefix, definitionDoc, areaItem);
						// Validation groups of a view instance are keyed by the area item Guid, so
						// the same view placed twice on a form yields two distinct group sets.
						ConstructValidationGroups(definitionDoc, viewItem.ValidationGroups, viewItem, form, areaItem.Guid.ToString());
					}
				}
			}

			// Runs after all controllers exist because it discovers the needed patterns by
			// searching the Property elements written above.
			ConstructValidationPatterns(definitionDoc);

			// The XML is escaped by BasePage.EscapeStringForJsVariable and placed inside a
			// single-quoted JavaScript literal, wrapped in commented CDATA markers so the script
			// can sit in a page as-is.
			string controllerCode = string.Format(
				"//<![CDATA[\r\n// Generated on {0}\r\nvar __runtimeControllersDefinition = '{1}';\r\n//]]>",
				DateTime.UtcNow.ToString("o"),
				BasePage.EscapeStringForJsVariable(definitionDoc.OuterXml, true, false));

			return controllerCode;
		}

		/// <summary>
		/// Appends one Controller element for the view under the document's first child and returns
		/// the same document. A null areaItem selects view-only mode, in which ids use the
		/// empty-Guid instance and formPanelId is not used. Failures are logged and rethrown
		/// unchanged.
		/// </summary>
		internal XmlDocument BuildViewControllerXml(View view, Form form, string formPanelId, XmlDocument viewController, AreaItem areaItem)
		{
			try
			{
				// Determine if this is a view-only case
				bool viewOnly = areaItem == null;

				// Setup and initialize a number of values including determination of identifiers
				string viewGuid = view.Guid.ToString();
				// Defaults for view-only mode; they are replaced by the area item's own Guid and
				// panel Guid when an area item is given.
				string areaItemId = _emptyGuidString;
				string panelId = String.Empty;
				// Build the ID of the MainTable
				string mainTable = "_" + viewGuid;

				// Initialize the view root
				XmlElement xmlController = viewController.CreateElement("Controller");
				if (!viewOnly)
				{
					areaItemId = areaItem.Guid.ToString();
					panelId = areaItem.Area.Panel.Guid.ToString();
					// In form mode the main table id is the form/panel/item prefix plus the view
					// Guid; in view-only mode it stays "_" + view Guid.
					mainTable = formPanelId + viewGuid;

					xmlController.SetAttribute("InstanceID", areaItemId);

					// The area item may override enabled state; an empty or missing value writes
					// no attribute, so the view's own default applies.
					string isEnabled = areaItem.Properties["IsEnabled"];
					if (!string.IsNullOrEmpty(isEnabled))
					{
						xmlController.SetAttribute("IsEnabled", isEnabled);
					}
				}
				xmlController.SetAttribute("ID", viewGuid);
				xmlController.SetAttribute("PanelID", panelId);
				xmlController.SetAttribute("MainTable", mainTable);
				xmlController.SetAttribute("TypeView", view.Type.ToString());

				// Add text elements
				DefinitionLookup.AddTextElement(viewController, xmlController, "ViewName", view.Name);

				// Add controller properties
				BuildViewProperties(viewController, xmlController, view.Controls[view.Guid]);

				// Format the data elements for the view
				BuildViewDataSourceAttributes(view, xmlController);

				// Add the view fields
				BuildViewFields(view, viewController, xmlController);

				// Build the expressions used by the view
				string instanceId = viewOnly ? null : areaItemId;
				// Expressions are not placed inside this Controller but in the shared Expressions
				// element; the instance id distinguishes copies from different view instances.
				BuildExpressions(viewController, view.Expressions, instanceId, view, form);

				// Controls
				BuildViewControls(view, form, viewController, viewOnly, areaItemId, xmlController);
			
				// Append
				viewController.FirstChild.AppendChild(xmlController);
			}
			catch (Exception exception)
			{
				// The message is logged before rethrowing with throw;, which keeps the original
				// stack for the caller.
				Logging.Instance.WriteToLog(LoggingCategoryType.Forms, "Could not build View Controller XML: " + exception.Message, LogType.Error);
				throw;
			}

			return viewController;
		}

		/// <summary>
		/// Views without a source get no DataSourceID, ContextID or ContextType attributes; Guid
		/// and source ids are lower-cased for consistent matching.
		/// </summary>
		private void BuildViewDataSourceAttributes(View view, XmlElement xmlController)
		{
			if (view.Source != null)
			{
				xmlController.SetAttribute("DataSourceID", view.Source.Guid.ToString().ToLowerInvariant());
				xmlController.SetAttribute("ContextID", view.Source.SourceID.ToLowerInvariant());
				xmlController.SetAttribute("ContextType", view.Source.SourceType.ToString());
			}
		}

		/// <summary>
		/// The view's own properties come from the control keyed by the view's Guid. Each is
		/// written as a Name attribute with the value as text, unlike AddPropertyElement's child
		/// elements, so the validation-pattern search does not match these.
		/// </summary>
		private void BuildViewProperties(XmlDocument viewController, XmlElement xmlController, Control viewControl)
		{
			XmlElement xmlProperties = viewController.CreateElement("Properties");
			foreach (string propertyName in viewControl.Properties)
			{
				XmlElement propertyElement = viewController.CreateElement("Property");

				propertyElement.SetAttribute("Name", propertyName);
				propertyElement.InnerText = viewControl.Properties[propertyName];

				xmlProperties.AppendChild(propertyElement);
			}

			xmlController.AppendChild(xmlProperties);
		}

		private void BuildViewControls(View view, Form form, XmlDocument viewController, bool viewOnly, string areaItemId, XmlElement xmlController)
		{
			// The Controls element is attached at once, while Associations is only attached at the
			// end if any control added one.
			XmlElement xmlControls = viewController.CreateElement("Controls");
			xmlController.AppendChild(xmlControls);

			XmlElement xmlAssociations = viewController.CreateElement("Associations");
			
			// Stays empty for non-canvas views, so the lookup below only yields indexes for canvas
			// template controls.
			Dictionary<Guid, int> controlIndexDictionary = new Dictionary<Guid, int>();
			if (view.Type == ViewType.Canvas)
			{
				// build the dictionary to store the control indexes based on the sections first...
				controlIndexDictionary = CreateControlIndexDictionary(view.Canvas);
			}

			foreach (Control ctrl in view.Controls)
			{
				// -1 means "no column"; BuildViewControlDefinition only writes ColumnIndex for
				// values above zero.
				int columnIndex = -1;
				//eg. when there are cases where the template already has existing controls embedded in it... 
				if (view.Type == ViewType.Canvas && ctrl.Template != ControlTemplateType.None && controlIndexDictionary.TryGetValue(ctrl.Guid, out int sectionIndex))
				{
					//we need to know what the index is for the control as defined in the sectionLayout...
					columnIndex = sectionIndex + 1;
				}

				BuildViewControlDefinition(view, form, viewController, viewOnly, areaItemId, xmlControls, xmlAssociations, ctrl, columnIndex);
			}
			
			// Append the associations element if it has children
			if (xmlAssociations.HasChildNodes)
			{
				// Skipping an empty Associations element keeps views with no associated controls
				// free of the section.
				xmlController.AppendChild(xmlAssociations);
			}
		}

		private void BuildViewControlDefinition(View view, Form form, XmlDocument viewController, bool viewOnly, string areaItemId, XmlElement xmlControls, XmlElement xmlAssociations, Control ctrl, int columnIndex)
		{
			XmlElement xmlControl = viewController.CreateElement("Control");
			xmlControls.AppendChild(xmlControl);

			// Control ids are scoped to the instance: "<areaItemId>_<controlGuid>", with
			// areaItemId being the empty-Guid string in view-only mode.
			xmlControl.SetAttribute("ID", areaItemId + "_" + ctrl.Guid.ToString());
			xmlControl.SetAttribute("Name", ctrl.Name.ToString());
			xmlControl.SetAttribute("Type", ctrl.Type.Name.ToString());
			
			// Set the data type and FieldID
			SetViewControlDataType(view, ctrl, xmlControl);

			if (ctrl.Expression != null)
			{
				xmlControl.SetAttribute("ExpressionID", ctrl.Expression.Guid.ToString());
			}

			//if this is a canvas then we need to only do the following if it is part of a template cell
			if (view.Type == ViewType.Canvas)
			{
				//the controls in the layout from the side bar will not have the columnIndex...
				if (ctrl.Template != ControlTemplateType.None && columnIndex > 0)
				{
					// Only template controls found in a template section's grid carry a column
					// index; controls placed elsewhere on the canvas get none.
					xmlControl.SetAttribute("ColumnIndex", columnIndex.ToString());
				}

				// Every control on a canvas view gets its template type in lower case, including
				// "none".
				xmlControl.SetAttribute("ControlTemplate", ctrl.Template.ToString().ToLowerInvariant());
			}
			// Build the Properties Element
			ApplyViewControlProperties(view, form, viewController, viewOnly, areaItemId, xmlAssociations, ctrl, xmlControl);
		}

		/// <summary>
		/// Writes the Properties element for one view control: the control type's method names
		/// first, then the control's own properties, then styles. While walking the properties it
		/// also fills a single Association element, which is kept only if at least one association
		/// attribute was set.
		/// </summary>
		private void ApplyViewControlProperties(View view, Form form, XmlDocument viewController, bool viewOnly, string areaItemId, XmlElement xmlAssociations, Control ctrl, XmlElement xmlControl)
		{
			XmlElement xmlProperties = viewController.CreateElement("Properties");
			xmlControl.AppendChild(xmlProperties);

			// Method properties come first; empty method names are dropped by AddPropertyElement.
			AddControlMethodProperties(viewController, ctrl.Type, xmlProperties);
			
			// Add the control properties excluding the following
			PropertyCollection ctrlProperties = ctrl.Properties;

			// Add Associations
			XmlElement xmlAssociation = viewController.CreateElement("Association");

			// These three values are collected across the whole property loop because association
			// details need all of them together after the loop ends.
			string parentControlID = string.Empty;
			bool isComposite = false;
			string originalProperty = string.Empty;

			foreach (string propertyName in ctrlProperties)
			{
				string propertyValue = ctrlProperties[propertyName];

				// May replace propertyValue, so for association method properties the written
				// Property value is the transformed one, not the stored one.
				DetermineXmlAssociationProperty(ctrlProperties, xmlAssociation, ref propertyValue, ref parentControlID, ref isComposite, ref originalProperty, propertyName);

				AddPropertyElement(viewController, propertyName, propertyValue, xmlProperties);
			}

			// Called once after all properties are seen, so the order of ParentControl,
			// IsComposite and OriginalProperty in the collection does not matter.
			AddControlAssociationDetails(view, areaItemId, xmlAssociations, ctrl, xmlAssociation, parentControlID, isComposite, originalProperty);

			AddControlStyles(view, form, viewController, viewOnly, areaItemId, ctrl, xmlProperties);
		}

		/// <summary>
		/// Starts from the control's DataType property or the control type's default, then lets a
		/// field from a primary source override it; an empty result writes no DataType attribute.
		/// </summary>
		private void SetViewControlDataType(View view, Control ctrl, XmlElement xmlControl)
		{
			string viewControlDataType = GetViewControlDataType(ctrl, view);

			if (ctrl.Field != null)
			{
				xmlControl.SetAttribute("FieldID", ctrl.Field.Guid.ToString());

				//only set datatype from presetted propertyvalue if it is a primary source
				if (ctrl.Field.Source.IsPrimary)
				{
					// Only primary-source fields override; a field from another source keeps the
					// control's own data type.
					viewControlDataType = ctrl.Field.DataType.ToString();
				}
			}
			if (!String.IsNullOrEmpty(viewControlDataType))
			{
				xmlControl.SetAttribute("DataType", viewControlDataType);
			}
		}

		private string GetViewControlDataType(Control ctrl, View view)
		{
			string viewControlDataType = null;

			// Any empty DataType property falls back to the control type's InitialValue and logs a
			// warning, even when that fallback is also empty.
			if (!string.IsNullOrEmpty(ctrl.Properties["DataType"]))
			{
				viewControlDataType = ctrl.Properties["DataType"];
			}
			else
			{
				viewControlDataType = GetControlInitialDataType(ctrl.Type);

				Logging.Instance.WriteToLog(LoggingCategoryType.Forms, "FormRuntime", "FormRuntime", string.Format(@"The dataType property was not set correctly. The value has been dynamically corrected. View:{0} Control:{1}", view.DisplayName, ctrl.Name), LogType.Warning);
			}

			return viewControlDataType;
		}

		/// <summary>
		/// Internal for unit testing. Right now, the method name and the SmartObject name are mixed together in a single attribute.
		/// Here we go back and we will separate them into two distinct attributes.
		/// </summary>
		internal void DetermineXmlAssociationProperty(PropertyCollection properties, XmlElement xmlAssociation, ref string value, ref string parentControlID, ref bool isComposite, ref string originalProperty, string name)
		{
			// Empty values are ignored entirely, so a blank ParentControl or IsComposite leaves
			// the ref values as passed in, and names not listed below are left out of the
			// association.
			if (!string.IsNullOrEmpty(value))
			{
				switch (name)
				{
					// The method name is combined with both SmartObject names before being
					// transformed; DisplayMethod below uses the same names in the opposite order.
					case "AssociationMethod":
						value = EncryptAssociationMethodName(properties, value, "AssociationSO", "DisplaySO");

						xmlAssociation.SetAttribute(name, value);
						break;

					case "DisplayMethod":
						value = EncryptAssociationMethodName(properties, value, "DisplaySO", "AssociationSO");

						xmlAssociation.SetAttribute(name, value);
						break;

					case "ParentControl":
						xmlAssociation.SetAttribute(name, value);

						// Returned to the caller so the parent can be written later as an
						// instance-scoped ParentControlID.
						parentControlID = value;
						break;

					case "IsComposite":
						xmlAssociation.SetAttribute(name, value);

						// Any casing of "true" counts as composite; any other value counts as not
						// composite.
						isComposite = String.Equals(value, "TRUE", StringComparison.OrdinalIgnoreCase);
						break;

					// These all just get their value directly
					case "ValueProperty":
					case "DisplayTemplate":
					case "AssociationSO":
					case "AssociatedJoinProperty":
					case "DisplaySO":
					case "DisplayJoinProperty":
					case "ParentJoinProperty":
					case "ChildJoinProperty":
					case "RootSO":
						xmlAssociation.SetAttribute(name, value);
						break;
															
					// Held back rather than written, because AddControlAssociationDetails decides
					// whether it applies.
					case "OriginalProperty":
						originalProperty = value;
						break;
				}
			}
		}

		private string EncryptAssociationMethodName(PropertyCollection properties, string value, string primaryProperty, string secondaryProperty)
		{
			// With the provider flag off, the method name passes through unchanged.
			if (_securityProvider.ObfuscateMethodNames)
			{
				string plainText = String.Empty;

				if (!string.IsNullOrEmpty(properties[primaryProperty]))
				{
					plainText = properties[primaryProperty];
				}
				if (!string.IsNullOrEmpty(properties[secondaryProperty]))
				{
					if (!string.IsNullOrEmpty(plainText))
					{
						plainText += "_";
					}
					plainText += properties[secondaryProperty];
				}
				// Example: primary "Customers", secondary "Orders", value "GetList" gives
				// "Customers_Orders,GetList"; with neither property set it is ",GetList".
				plainText += "," + value;

				// The combined text, not the bare method name, is what MachineKeyUtility.Encrypt
				// receives, together with the fixed purpose string shown.
				value = MachineKeyUtility.Encrypt(plainText, true, "SMOMethodExecAuth");
			}

			return value;
		}

		/// <summary>
		/// Adds plain styles and conditional styles to the given Properties element. Form-level
		/// callers pass a null view and null areaItemId, which makes the instance id for conditions
		/// null.
		/// </summary>
		internal void AddControlStyles(
			View view, 
			Form form, 
			XmlDocument viewController, 
			bool viewOnly,
			string areaItemId, 
			Control ctrl, 
			XmlElement xmlProperties)
		{
			if (ctrl.Styles.Count > 0)
			{
				// Style XML is appended through InnerXml, so the existing children are serialised
				// and reparsed with the new fragment.
				xmlProperties.InnerXml += ctrl.Styles.ToXml();
			}

			if (ctrl.ConditionalStyles.Count > 0)
			{
				XmlElement conditionalStyle = viewController.CreateElement("ConditionalStyles");
				
				// Build the appropriate instance id value
				string instanceId = viewOnly ? null : areaItemId;

				foreach (ConditionalStyle cs in ctrl.ConditionalStyles)
				{
					Expression expression = cs.Expression;
					StyleCollection styles = cs.Styles;

					XmlElement xmlConditionalStyle = viewController.CreateElement("ConditionalStyle");

					XmlElement xmlCondition = viewController.CreateElement("Condition");
					// Each condition's expression XML is rewritten by FixComplexTypeAttributes for
					// this view, form and instance before it is stored.
					xmlCondition.InnerXml = _definitionLookup.FixComplexTypeAttributes(expression.ToXml(), view, form, null, instanceId, "Item");

					xmlConditionalStyle.AppendChild(xmlCondition);
					// The styles follow the Condition inside the same ConditionalStyle element.
					xmlConditionalStyle.InnerXml += styles.ToXml();

					conditionalStyle.AppendChild(xmlConditionalStyle);
				}

				xmlProperties.AppendChild(conditionalStyle);
			}
		}

		private void AddControlAssociationDetails(View view, string areaItemId, XmlElement xmlAssociations, Control ctrl, XmlElement xmlAssociation, string parentControlID, bool isComposite, string originalProperty)
		{
			// An Association with no attributes means the control had none of the association
			// properties, or only OriginalProperty, so nothing is written.
			if (xmlAssociation.HasAttributes)
			{
				if (ctrl.Template == ControlTemplateType.Display)
				{
					xmlAssociation.SetAttribute("ControlDisplayTemplate", "true");
				}

				// The control and context attributes are only added for field-bound controls;
				// unbound ones keep just the properties copied from the loop.
				if (ctrl.Field != null)
				{
					xmlAssociation.SetAttribute("ControlID", ctrl.Guid.ToString());
					xmlAssociation.SetAttribute("SourceControlID", areaItemId + "_" + ctrl.Guid.ToString());
					if (!string.IsNullOrEmpty(parentControlID))
					{
						xmlAssociation.SetAttribute("ParentControlID", areaItemId + "_" + parentControlID);
					}

					// A "Primary" context is reported as "Association"; every other context type
					// is kept as it is.
					xmlAssociation.SetAttribute("ContextType", ctrl.Field.Source.ContextType.ToString() == "Primary" ? "Association" : ctrl.Field.Source.ContextType.ToString());
					xmlAssociation.SetAttribute("ContextID", ctrl.Guid.ToString().ToLowerInvariant());

					// The view's source is preferred as the original context, and the field's own
					// source is the fallback for views without one.
					Source originalSource = view.Source ?? ctrl.Field.Source;
					xmlAssociation.SetAttribute("OriginalContextID", originalSource.ContextID);
					xmlAssociation.SetAttribute("OriginalContextType", originalSource.ContextType.ToString());

					// A composite control's stored OriginalProperty wins; otherwise the field name
					// is used only when the field comes from the view's main context.
					if (isComposite && !string.IsNullOrEmpty(originalProperty))
					{
						xmlAssociation.SetAttribute("OriginalProperty", originalProperty);
					}
					else if (view.Source != null && ctrl.Field.Source.ContextID == view.Source.ContextID)
					{
						xmlAssociation.SetAttribute("OriginalProperty", ctrl.Field.FieldName);
					}
				}

				xmlAssociations.AppendChild(xmlAssociation);
			}
		}

		/// <summary>
		/// Appends one Expression per item to the shared Expressions section, creating that section
		/// on the first non-empty call; an empty collection adds nothing, not even the section.
		/// </summary>
		internal void BuildExpressions(XmlDocument definitionDoc, ControlExpressionCollection expressions, string instanceId, View view, Form form)
		{
			if (expressions.Count > 0)
			{
				// Looked up each time so expressions from the form and all view instances end up
				// under one Expressions element.
				XmlNode xmlExpressions = definitionDoc.SelectSingleNode("Controllers/Expressions");
				if (xmlExpressions == null)
				{
					xmlExpressions = definitionDoc.CreateElement("Expressions");
					definitionDoc.FirstChild.AppendChild(xmlExpressions);
				}

				foreach (ControlExpression expr in expressions)
				{
					XmlElement xmlExpression = definitionDoc.CreateElement("Expression");
					xmlExpression.SetAttribute("ID", expr.Guid.ToString());

					// Form-level and view-only expressions have no instance id and so carry no
					// InstanceID attribute.
					if (!string.IsNullOrEmpty(instanceId))
					{
						xmlExpression.SetAttribute("InstanceID", instanceId);
					}

					// Expression XML is rewritten against the given view and form, which may be
					// null for form-level expressions.
					xmlExpression.InnerXml = _definitionLookup.FixComplexTypeAttributes(expr.Expression.ToXml(), view, form, null, instanceId, "Item");

					xmlExpressions.AppendChild(xmlExpression);
				}
			}
		}

		/// <summary>
		/// Lists every field of every source on the view, not just fields bound to controls; ids of
		/// sources and contexts are lower-cased.
		/// </summary>
		private void BuildViewFields(View view, XmlDocument viewController, XmlElement xmlController)
		{
			XmlElement xmlFields = viewController.CreateElement("Fields");
			xmlController.AppendChild(xmlFields);

			// Build the fields definition element
			foreach (Source source in view.Sources)
			{
				// Each field records both its owning source and its field-level context, which may
				// differ for non-primary sources.
				foreach (Field field in source.Fields)
				{
					XmlElement xmlField = viewController.CreateElement("Field");
					xmlField.SetAttribute("ID", field.Guid.ToString());
					xmlField.SetAttribute("DataSourceID", source.Guid.ToString().ToLowerInvariant());
					xmlField.SetAttribute("ObjectID", source.SourceID.ToLowerInvariant());
					xmlField.SetAttribute("ObjectType", source.SourceType.ToString());
					xmlField.SetAttribute("ContextID", field.Source.ContextID.ToLowerInvariant());
					xmlField.SetAttribute("ContextType", field.Source.ContextType.ToString());
					DefinitionLookup.AddTextElement(viewController, xmlField, "Name", field.Name);
					DefinitionLookup.AddTextElement(viewController, xmlField, "PropertyName", field.FieldName);
					DefinitionLookup.AddTextElement(viewController, xmlField, "PropertyType", field.DataType.ToString());
					DefinitionLookup.AddTextElement(viewController, xmlField, "FieldType", field.Type.ToString());
					xmlFields.AppendChild(xmlField);
				}
			}
		}

		/// <summary>
		/// Writes the control type's twelve client method names as properties; any that the type
		/// leaves empty are omitted by AddPropertyElement.
		/// </summary>
		private void AddControlMethodProperties(XmlDocument viewController, ControlType type, XmlElement xmlProperties)
		{
			// Add the methods
			AddPropertyElement(viewController, "GetValue", type.GetValueMethod, xmlProperties);
			AddPropertyElement(viewController, "GetDefaultValue", type.GetDefaultValueMethod, xmlProperties);
			AddPropertyElement(viewController, "GetItems", type.GetItemsMethod, xmlProperties);
			AddPropertyElement(viewController, "SetValue", type.SetValueMethod, xmlProperties);
			AddPropertyElement(viewController, "SetItems", type.SetItemsMethod, xmlProperties);
			AddPropertyElement(viewController, "SettingItems", type.SettingItemsMethod, xmlProperties);
			AddPropertyElement(viewController, "ValidationMethod", type.ValidationMethod, xmlProperties);
			AddPropertyElement(viewController, "SaveStateMethod", type.SaveStateMethod, xmlProperties);
			AddPropertyElement(viewController, "LoadStateMethod", type.LoadStateMethod, xmlProperties);
			AddPropertyElement(viewController, "SetProperty", type.SetPropertyMethod, xmlProperties);
			AddPropertyElement(viewController, "GetProperty", type.GetPropertyMethod, xmlProperties);
			AddPropertyElement(viewController, "ExecuteMethod", type.ExecuteMethod, xmlProperties);
		}

		/// <summary>
		/// Per-instance cache from control type name to its InitialValue for DataType; empty
		/// results are cached too, so a type is parsed at most once.
		/// </summary>
		private Dictionary<string, string> controlTypeDataTypeInitialValue = new Dictionary<string, string>();
		/// <summary>
		/// The dataType property value of some controls isn't saved properly. This reads the initial value from the control type definition.
		/// </summary>
		private string GetControlInitialDataType(ControlType controlType)
		{
			string initialValue = string.Empty;
			// Types outside the Windows and Web categories are never parsed and cache an empty
			// string.
			bool isWindowsOrWebForm = (controlType.Category == ControlTypeCategory.Windows || controlType.Category == ControlTypeCategory.Web);

			if (controlTypeDataTypeInitialValue.ContainsKey(controlType.Name))
			{
				initialValue = controlTypeDataTypeInitialValue[controlType.Name];
			}
			else
			{
				// Only web and windows can have a datatype
				if (isWindowsOrWebForm && !string.IsNullOrEmpty(controlType.Properties))
				{
					using (XmlReader reader1 = controlType.Properties.CreateXmlReader(true))
					{
						bool complete = false;
						// Scans each Prop element until one has an ID attribute equal to
						// "DataType"; the loop stops as soon as that value is read.
						while (!complete && reader1.ReadToFollowing("Prop"))
						{
							if (reader1.HasAttributes)
							{
								reader1.MoveToFirstAttribute();
								do
								{
									if (reader1.Name == "ID" && reader1.Value == "DataType")
									{
										// Return to the element before moving on, because
										// ReadToFollowing must start from the element rather than
										// an attribute node.
										reader1.MoveToElement();
										// Takes the first InitialValue after the matching Prop; if
										// that Prop has none, a later element's InitialValue is
										// read instead.
										reader1.ReadToFollowing("InitialValue");
										initialValue = reader1.ReadElementString();
										complete = true;
									}
								} while (!complete && reader1.MoveToNextAttribute());
								
								// Repositioning on the element after a failed attribute scan lets
								// the next ReadToFollowing find the following Prop.
								if (!complete)
								{
									reader1.MoveToElement();
								}
							}
						}
					}
				}
				// Reached only on a cache miss, so Add cannot meet an existing key here.
				controlTypeDataTypeInitialValue.Add(controlType.Name, initialValue);
			}

			return initialValue;
		}

		/// <summary>
		/// Writes the form's expressions, then a single Controller with the empty-Guid id for
		/// controls that belong to no view. The controller is omitted when there are none, while
		/// expressions are still written. Failures are logged and rethrown.
		/// </summary>
		internal XmlDocument BuildFormControllerXml(Form form, XmlDocument definitionDoc)
		{
			try
			{
				// Build the Expressions used by the form
				BuildExpressions(definitionDoc, form.Expressions, null, null, form);

				// Build out form level controllers
				IEnumerable<Control> formControls = form.Controls.Where(c => c.View == null);
				// The Where query runs again here and in the loop below; the Controller is only
				// created when at least one form-level control exists.
				if (formControls.Count() > 0)
				{
					XmlElement xmlController = definitionDoc.CreateElement("Controller");
					// Empty-Guid id and empty TypeView mark this controller as form-level rather
					// than view-based.
					xmlController.SetAttribute("ID", _emptyGuidString);
					xmlController.SetAttribute("TypeView", string.Empty);

					XmlElement xmlControls = definitionDoc.CreateElement("Controls");

					foreach (Control ctrl in formControls)
					{
						BuildFormControl(form, definitionDoc, xmlControls, ctrl);
					}

					xmlController.AppendChild(xmlControls);
					definitionDoc.FirstChild.AppendChild(xmlController);
				}
			}
			catch (Exception exception)
			{
				Logging.Instance.WriteToLog(LoggingCategoryType.Forms, "Could not build Form section of Controller XML: " + exception.Message, LogType.Error);
				throw;
			}

			return definitionDoc;
		}

		private void BuildFormControl(Form form, XmlDocument definitionDoc, XmlElement xmlControls, Control ctrl)
		{
			// We need to get the control type
			ControlType type = ctrl.Type;
			XmlElement xmlControl = definitionDoc.CreateElement("Control");
			// Form controls use the empty-Guid string as instance id, matching the view-only
			// format "<instance>_<controlGuid>".
			xmlControl.SetAttribute("ID", _emptyGuidString + "_" + ctrl.Guid.ToString());
			xmlControl.SetAttribute("Name", ctrl.Name.ToString());
			xmlControl.SetAttribute("Type", type.Name.ToString());

			if (ctrl.Expression != null)
			{
				xmlControl.SetAttribute("ExpressionID", ctrl.Expression.Guid.ToString());
			}

			// Same fallback as view controls: an empty DataType property takes the control type's
			// InitialValue and logs a warning.
			if (!string.IsNullOrEmpty(ctrl.Properties["DataType"]))
			{
				xmlControl.SetAttribute("DataType", ctrl.Properties["DataType"]);
			}
			else
			{
				var dataType = GetControlInitialDataType(type);

				if (dataType != null)
				{
					Logging.Instance.WriteToLog(LoggingCategoryType.Forms, "FormRuntime", "FormRuntime", string.Format(@"The dataType property was not set correctly. The value has been dynamically corrected. Form:{0} Control:{1}", form.DisplayName, ctrl.Name), LogType.Warning);
					xmlControl.SetAttribute("DataType", dataType);
				}
			}

			// The panel is found by searching each area item's canvas layout; controls not found
			// in any layout get no PanelID.
			string panelId = GetPanelIDForFormControl(form, ctrl);
			if (!string.IsNullOrEmpty(panelId))
			{
				xmlControl.SetAttribute("PanelID", panelId);
			}

			// Build the Properties Element
			XmlElement xmlProperties = definitionDoc.CreateElement("Properties");

			// Add the methods
			AddControlMethodProperties(definitionDoc, type, xmlProperties);

			// Add the control properties excluding the following
			PropertyCollection ctrlProperties = ctrl.Properties;
			string value = string.Empty;
			// Unlike view controls, form control properties are copied without association
			// handling.
			foreach (string propName in ctrlProperties)
			{
				value = ctrlProperties[propName];

				AddPropertyElement(definitionDoc, propName, value, xmlProperties);
			}

			// No view and no area item, so conditional-style expressions are bound to the form
			// only.
			AddControlStyles(null, form, definitionDoc, false, null, ctrl, xmlProperties);

			xmlControl.AppendChild(xmlProperties);
			xmlControls.AppendChild(xmlControl);
		}

		/// <summary>
		/// Returns the first panel, in declared order, whose area item canvas contains the control;
		/// an empty string means no match.
		/// </summary>
		private string GetPanelIDForFormControl(Form form, Control ctrl)
		{
			foreach (Panel panel in form.Panels)
			{
				foreach (Area area in panel.Areas)
				{
					foreach (AreaItem areaItem in area.Items)
					{
						if (areaItem.Canvas != null)
						{
							if (this.IsControlInLayout(areaItem.Canvas.Layout, ctrl.Guid))
							{
								return panel.Guid.ToString();
							}
						}
					}	
				}
			}

			return string.Empty;
		}
		
		//Recursive.
		//The layout is usually: Maintable-> 'Header'('Inner Container')-> 'Left'('Right'...)-> Controls(s) with Guid=Guid.empty
		private bool IsControlInLayout(ILayout layout, Guid controlGuid)
		{
			// Walks flow and grid layouts depth first and returns true on the first Guid match;
			// any other layout type, or a null layout, yields false.
			FlowLayout flowLayout = layout as FlowLayout;
			if (flowLayout != null)
			{
				foreach (FlowItem item in flowLayout.Items)
				{
					// Flow items without a control are skipped, and a nested layout is only
					// searched when the item's control is not the one sought.
					if (item.Control != null)
					{
						if (item.Control.Guid == controlGuid)
						{
							return true;
						}
						else
						{
							if (item.Layout != null)
							{
								if (this.IsControlInLayout(item.Layout, controlGuid))
								{
									return true;
								}
							}
						}
					}
				}
			}
			else
			{
				GridLayout gridLayout = layout as GridLayout;
				if (gridLayout != null)
				{
					foreach (GridRow row in gridLayout.Rows)
					{
						foreach (GridCell cell in row.Cells)
						{
							// Every cell's layout is searched, so a control can be found at any
							// depth of nested grids and flows.
							if (this.IsControlInLayout(cell.Layout, controlGuid))
							{
								return true;
							}
						}
					}
				}
			}
			
			return false;
		}
		
		//We need to find in what index the referenced control is placed (0,1,2,3,4...) so that we can determine which column field needs to be placed in this control for the template
		//Example of the collection we need to link to the columns 'Column0'...
		//note:'01', '02'...they represent 'ItemGuid' to be used in 'GetFormDefaultValues'
//		[Items]
//		   [1]
//		   ├───"01"
//		   └───"Guid.Empty"
//		    
//		   [2]
//		   ├───"02"
//		   └───"Guid.Empty"
//		    
//		   [0]
//		   ├───"03"
//		   ├───"04"
//		   └───"Guid.Empty"
//		

		/// <summary>
		/// This only works if the controls are placed directly inside a 'SectionLayout', as the layout is left by the Designer.
		/// </summary>
		/// <returns>Dictionary with Control's Guid and Column index</returns>
		public Dictionary<Guid, int> CreateControlIndexDictionary(Canvas canvas)
		{
			// Maps each control placed in a template section's grid to the zero-based index of its
			// cell within its row. Canvas.Layout must be a SectionLayout and template section
			// layouts must be FlowLayouts, or the casts throw.
			Dictionary<Guid, int> dictionary = new Dictionary<Guid, int>();

			if (null != ((SectionLayout)canvas.Layout).Sections)
			{
				foreach (Section section in ((SectionLayout)canvas.Layout).Sections)
				{
					// Only template sections with at least one flow item are used; the grid is
					// taken from the first flow item's layout only.
					if (section.SectionType == SectionType.Template && 
						section.Layout != null && 
						((FlowLayout)section.Layout).Items != null && 
						((FlowLayout)section.Layout).Items.Count > 0)
					{
						//find where the items are embedded inside - not a recursive search due to the way the interface 'Section' is constructed.
						GridLayout gridLayout = ((FlowLayout)section.Layout).Items[0].Layout as GridLayout;
						if (gridLayout != null)
						{
							foreach (GridRow row in gridLayout.Rows)
							{
								if(row.Cells != null)
								{
									// The index is the cell position within its row, so controls
									// in the same position on different rows share an index.
									for (int i = 0; i < row.Cells.Count; i++)
									{
										GridCell cell = row.Cells[i];
										
										if(cell.Items != null)
										{
											foreach (FlowItem control in cell.Items)
											{
												// Empty-Guid controls are placeholders and are
												// skipped.
												if(control.Control != null && 
													control.Control.Guid != Guid.Empty)
												{
													// Add throws if the same control Guid appears in two
													// cells, which aborts the whole build.
													dictionary.Add(control.Control.Guid, i);
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}

			return dictionary;
		}

		/// <summary>
		/// Collects each distinct validation pattern referenced by a control property into the
		/// shared ValidationPatterns section. References are found by searching Property elements
		/// with Name and Value children, as written by AddPropertyElement. Errors are logged and
		/// rethrown.
		/// </summary>
		internal XmlDocument ConstructValidationPatterns(XmlDocument definitionDoc)
		{
			try
			{
				// Get the validation patterns we need
				XmlNodeList validationPatternNodes = definitionDoc.SelectNodes("//Control/Properties/Property[Name/text()='ValidationPattern']/Value");

				// The section is created even when no control references a pattern, so the output
				// always has a ValidationPatterns element.
				XmlNode xmlValidationPatterns = definitionDoc.SelectSingleNode("Controllers/ValidationPatterns");
				if (xmlValidationPatterns == null)
				{
					xmlValidationPatterns = definitionDoc.CreateElement("ValidationPatterns");
					definitionDoc.FirstChild.AppendChild(xmlValidationPatterns);
				}

				foreach (XmlNode node in validationPatternNodes)
				{
					string validationPatternId = node.InnerXml;
					// Skips ids already written, so a pattern used by many controls is emitted
					// once.
					if (definitionDoc.SelectSingleNode("Controllers/ValidationPatterns/ValidationPattern[@ID=" +
						XmlHelper.XPathParameterEncode(validationPatternId) + "]") == null)
					{
						// A value that is not a Guid makes new Guid throw, which fails the build
						// through the catch below; an unknown Guid returns null and is skipped.
						ValidationPattern pattern = ValidationPatterns[new Guid(validationPatternId)];

						if (pattern != null)
						{
							XmlElement xmlValidationPattern = definitionDoc.CreateElement("ValidationPattern");
							xmlValidationPattern.SetAttribute("ID", validationPatternId);
							xmlValidationPattern.SetAttribute("Name", pattern.Name);
							xmlValidationPattern.SetAttribute("Message", pattern.Message);
							// The pattern text goes in a CDATA section so markup characters in it
							// need no escaping.
							XmlCDataSection xmlPatternCData = definitionDoc.CreateCDataSection(pattern.Pattern);
							xmlValidationPattern.AppendChild(xmlPatternCData);
							xmlValidationPatterns.AppendChild(xmlValidationPattern);
						}
					}
				}
			}
			catch (Exception exception)
			{
				Logging.Instance.WriteToLog(LoggingCategoryType.Forms, "Could not load validationPatterns: " + exception.Message, LogType.Error);
				throw;
			}

			return definitionDoc;
		}

		/// <summary>
		/// Appends one ValidationGroup per group to the shared ValidationGroups section, creating
		/// it if needed; an empty collection still leaves the section in place.
		/// </summary>
		internal XmlDocument ConstructValidationGroups(XmlDocument definitionDoc, ValidationGroupCollection validationGroups, View view, Form form, string instanceID)
		{
			try
			{
				XmlNode xmlValidationGroupsParent = definitionDoc.SelectSingleNode("Controllers/ValidationGroups");
				if (xmlValidationGroupsParent == null)
				{
					xmlValidationGroupsParent = definitionDoc.CreateElement("ValidationGroups");
					definitionDoc.FirstChild.AppendChild(xmlValidationGroupsParent);
				}

				// The section is shared, so the groups from the form and from every view instance
				// end up in one list.
				foreach (ValidationGroup validationGroup in validationGroups)
				{					
					XmlElement xmlValidationGroup = this.ConstructValidationGroup(definitionDoc, view, form, instanceID, validationGroup);
					xmlValidationGroupsParent.AppendChild(xmlValidationGroup);
				}
			}
			catch (Exception exception)
			{
				Logging.Instance.WriteToLog(LoggingCategoryType.Forms, "Could not construct validation groups: " + exception.Message, LogType.Error);
				throw;
			}

			return definitionDoc;
		}

		/// <summary>
		/// Builds one group element with its optional condition and one child per member control.
		/// The same instanceID is used to bind conditions and to build control ids.
		/// </summary>
		internal XmlElement ConstructValidationGroup(XmlDocument definitionDoc, View view, Form form, string instanceID, ValidationGroup validationGroup)
		{
			XmlElement xmlValidationGroup = definitionDoc.CreateElement("ValidationGroup");
			xmlValidationGroup.SetAttribute("ID", validationGroup.Guid.ToString());
			xmlValidationGroup.SetAttribute("Name", validationGroup.Name);
			xmlValidationGroup.SetAttribute("Message", validationGroup.Message);

			// InstanceID is only written in form context and only for a real area item, so
			// form-level groups and view-only groups carry none.
			if (!string.IsNullOrEmpty(instanceID) && form != null && instanceID != _emptyGuidString)
			{
				xmlValidationGroup.SetAttribute("InstanceID", instanceID);
			}

			// Groups without conditions get no Condition element; member controls are written
			// either way.
			if (validationGroup.Conditions != null)
			{
				XmlElement xmlCondition = definitionDoc.CreateElement("Condition");
				xmlCondition.InnerXml = _definitionLookup.FixComplexTypeAttributes(validationGroup.Conditions.ToXml(), view, form, null, instanceID, "Item");

				xmlValidationGroup.AppendChild(xmlCondition);
			}

			XmlElement xmlValidationGroupControls = definitionDoc.CreateElement("ValidationGroupControls");
			foreach (ValidationGroupControl validationGroupControl in validationGroup.Controls)
			{
				XmlElement xmlValidationGroupControl = this.ConstructValidationGroupControl(definitionDoc, view, form, instanceID, validationGroupControl);
				xmlValidationGroupControls.AppendChild(xmlValidationGroupControl);
			}

			xmlValidationGroup.AppendChild(xmlValidationGroupControls);

			return xmlValidationGroup;
		}

		internal XmlElement ConstructValidationGroupControl(XmlDocument definitionDoc, View view, Form form, string instanceID, ValidationGroupControl validationGroupControl)
		{
			XmlElement xmlValidationGroupControl = definitionDoc.CreateElement("ValidationGroupControl");
			xmlValidationGroupControl.SetAttribute("ID", validationGroupControl.Guid.ToString());

			// An empty result, from a missing or empty control Guid, leaves out ControlID.
			string validationGroupControlId = this.ConstructValidationGroupControlId(form, validationGroupControl, instanceID);
			if (!string.IsNullOrEmpty(validationGroupControlId))
			{
				xmlValidationGroupControl.SetAttribute("ControlID", validationGroupControlId);
			}

			// Written in lower case, as "true" or "false".
			xmlValidationGroupControl.SetAttribute("IsRequired", validationGroupControl.IsRequired.ToString().ToLowerInvariant());

			if (validationGroupControl.Conditions != null)
			{
				XmlElement xmlCondition = definitionDoc.CreateElement("Condition");
				xmlCondition.InnerXml = _definitionLookup.FixComplexTypeAttributes(validationGroupControl.Conditions.ToXml(), view, form, null, instanceID, "Item");

				xmlValidationGroupControl.AppendChild(xmlCondition);
			}

			return xmlValidationGroupControl;
		}

		/// <summary>
		/// Builds "&lt;instance&gt;_&lt;controlGuid&gt;" in lower case. In form context the
		/// control's own InstanceGuid takes precedence over the caller's instance, and an
		/// empty-Guid instance is resolved by finding the view instance whose view holds the
		/// control.
		/// </summary>
		private string ConstructValidationGroupControlId(Form form, ValidationGroupControl validationGroupControl, string instanceID)
		{
			string validationGroupControlId = string.Empty;

			if (validationGroupControl.ControlGuid != null && !validationGroupControl.ControlGuid.Equals(Guid.Empty))
			{
				string formID = instanceID;

				if (form != null)
				{
					// A stored instance Guid ties the control to a specific view instance even
					// when the group belongs to the form.
					if (validationGroupControl.InstanceGuid != Guid.Empty)
					{
						formID = validationGroupControl.InstanceGuid.ToString();
					}
					
					// Still the empty-Guid instance, so the first view instance containing the
					// control is used; if none contains it, the empty-Guid prefix stays.
					if (formID == _emptyGuidString)
					{
						ViewInstance viewInstance = form.ViewInstances.FirstOrDefault(vi => vi.View.Controls.Contains(validationGroupControl.ControlGuid.Value));

						if (viewInstance != null)
						{
							formID = viewInstance.AreaItem.Guid.ToString();
						}
					}
				}
				
				// Example: instance "A1" and control "C2" give "a1_c2"; outside a form the
				// instance passed in is used unchanged.
				validationGroupControlId = (formID + "_" + validationGroupControl.ControlGuid.ToString()).ToLowerInvariant();
			}

			return validationGroupControlId;
		}

		/// <summary>
		/// Writes &lt;Property&gt;&lt;Name/&gt;&lt;Value/&gt;&lt;/Property&gt; under the given
		/// element; null or empty values are skipped, so absent methods and blank properties never
		/// appear.
		/// </summary>
		internal static void AddPropertyElement(XmlDocument xmlDocument, string propertyName, string propertyValue, XmlElement xmlProperties)
		{
			if (!string.IsNullOrEmpty(propertyValue))
			{
				// Build the property element
				XmlElement propertyElement = xmlDocument.CreateElement("Property");

				DefinitionLookup.AddTextElement(xmlDocument, propertyElement, "Name", propertyName);

				XmlElement valueElement = xmlDocument.CreateElement("Value");
				valueElement.InnerText = propertyValue;
				propertyElement.AppendChild(valueElement);

				xmlProperties.AppendChild(propertyElement);
			}
		}
	}
}
