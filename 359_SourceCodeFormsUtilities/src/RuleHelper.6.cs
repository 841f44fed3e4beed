/*
 * Turns the condition nodes of a serialized rule into Condition objects with comparison
 * expressions and attaches them to a rule handler. One loop handles each node. It reads the
 * attributes every node shares (IDs, instance and subform guids, enabled and reference flags,
 * comments), checks inheritance against conditions already known by guid, and then switches on the
 * condition name to build the expression. Most names produce a single Equals, NotEquals, IsBlank
 * or IsNotBlank expression over a control, parameter or handler-data value, while advanced
 * conditions are rebuilt from embedded expression XML. Validation conditions instead update a
 * validation group on the view or form and add an Action to the handler rather than a condition.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using Action = SourceCode.Forms.Authoring.Eventing.Action;

namespace SourceCode.Forms.Utilities
{
	/// <summary>
	/// This class is the main class for all RuleHelper classes.
	/// This partial contains all helper methods for converting the XML into elements.
	/// </summary>
	public partial class RuleHelper
	{
		#region Private Methods

		/// <summary>
		/// Processes the nodes in document order, so handler.Conditions receives them in that
		/// order. Each node must carry Name, Enabled and IsCurrentHandler attributes. If one is
		/// missing, the attribute lookup returns null and the .Value access throws
		/// NullReferenceException. A value other than true or false makes Boolean.Parse throw
		/// FormatException. Either failure stops the remaining nodes, and conditions already added
		/// stay on the handler. existingConditions may be null, which skips the inheritance checks.
		/// </summary>
		private void CreateConditionsFromRuleXML(XmlNode ruleNode, Event ev, string context, Form currentForm,
			Handler handler, XmlNodeList ruleConditionsNodes, Dictionary<Guid, Condition> existingConditions,
			Dictionary<Guid, Handler> existingHandlersCollection)
		{
			// Working variables shared by all switch cases. Each case assigns the ones it uses
			// before reading them, so no case depends on values left over from an earlier node.
			Condition condition;
			string xPathForViewControlLabel;

			string xPathForValueInput;
			string xPathForViewParameterSubType;
			string xPathForRenderMode;
			string xPathForCondigureCondition;

			LogicalExpression expression;
			PropertyExpression propertyExpression;
			PropertyExpression activityExpression;
			ValueExpression valueExpression;
			Equals sourceEqualsTargetValueExpression;
			IsNotBlank notBlankExpression;
			NotEquals sourceNotEqualsTargetValueExpression;
			IsBlank blankExpression;
			string viewControlFullName;

			ValidationGroup vGroup;
			XmlNodeList vgsourcenodes;
			Guid vgID;

			// An empty node list makes the whole method a no-op and leaves the handler unchanged.
			for (int i = 0; i < ruleConditionsNodes.Count; i++)
			{
				XmlNode conditionNode = ruleConditionsNodes[i];
				string conditionName = conditionNode.Attributes["Name"].Value;

				// A Context attribute on the condition overrides the rule-wide context, but only
				// for the Location property. The validation case below still tests the rule-wide
				// context parameter when choosing between view and form.
				string conditionContext = conditionNode.Attributes["Context"] != null ? conditionNode.Attributes["Context"].Value : context;
				// Takes the first Data/Item with a SubFormID attribute under any part, so if
				// several items have one, only the first in document order counts. Without one the
				// guid stays empty and no subform guid is applied later. A malformed value makes
				// the Guid constructor throw FormatException.
				Guid subFormID = conditionNode.SelectSingleNode("Parts/Part/Data/Item[@SubFormID]") != null
					? new Guid(conditionNode.SelectSingleNode("Parts/Part/Data/Item[@SubFormID]").Attributes["SubFormID"].Value)
					: Guid.Empty;

				Guid instanceID = Guid.Empty;

				// Looks for the instance in the View part when one exists, and otherwise in the
				// Form part. A missing or empty InstanceID element in the chosen part leaves the
				// guid empty instead of failing.
				if (conditionNode.SelectSingleNode("Parts/Part[@Name='View']") == null)
				{
					if (conditionNode.SelectSingleNode("Parts/Part[@Name='Form']/Data/Item/InstanceID") != null &&
						!string.IsNullOrEmpty(conditionNode.SelectSingleNode("Parts/Part[@Name='Form']/Data/Item/InstanceID").InnerText))
					{
						instanceID = new Guid(conditionNode.SelectSingleNode("Parts/Part[@Name='Form']/Data/Item/InstanceID").InnerText);
					}
				}
				else
				{
					if (conditionNode.SelectSingleNode("Parts/Part[@Name='View']/Data/Item/InstanceID") != null &&
						!string.IsNullOrEmpty(conditionNode.SelectSingleNode("Parts/Part[@Name='View']/Data/Item/InstanceID").InnerText))
					{
						instanceID = new Guid(conditionNode.SelectSingleNode("Parts/Part[@Name='View']/Data/Item/InstanceID").InnerText);
					}
				}

				// Uses an InstanceID attribute on the condition node itself only when neither part
				// supplied one. Example: a View part with empty InstanceID text and an InstanceID
				// attribute on the node gives the attribute's value.
				if (instanceID == Guid.Empty)
				{
					instanceID = conditionNode.Attributes["InstanceID"] != null
						? new Guid(conditionNode.Attributes["InstanceID"].Value)
						: Guid.Empty;
				}

				Guid guid;

				// A missing ID gets a fresh random guid. Such a condition therefore never matches
				// an entry in existingConditions and gets a different identity each time the XML
				// is loaded.
				if (conditionNode.Attributes["ID"] != null)
				{
					guid = new Guid(conditionNode.Attributes["ID"].Value);
				}
				else
				{
					guid = Guid.NewGuid();
				}

				Guid definitionGuid;
				// A missing definition guid is generated the same way. This guid is reused for the
				// validation Action, so that Action shares its condition's definition guid.
				if (conditionNode.Attributes["DefinitionID"] != null)
				{
					definitionGuid = new Guid(conditionNode.Attributes["DefinitionID"].Value);
				}
				else
				{
					definitionGuid = Guid.NewGuid();
				}

				condition = new Condition(guid);
				condition.DefinitionGuid = definitionGuid;
				condition.IsEnabled = Boolean.Parse(conditionNode.Attributes["Enabled"].Value);
				// IsCurrentHandler="false" makes the condition a reference. The validation case
				// relies on this flag to leave existing validation groups and their controls
				// untouched.
				condition.IsReference = !Boolean.Parse(conditionNode.Attributes["IsCurrentHandler"].Value);

				// InstanceGuid is set only for a non-empty guid, so without an instance the
				// Condition keeps whatever default its constructor gave it.
				if (instanceID != Guid.Empty)
				{
					condition.InstanceGuid = instanceID;
				}

				condition.Properties.Set("Location", conditionContext);
				condition.Properties.Set("Name", conditionName);

				// Matches against a condition already known under the same guid. The two checks
				// run in order and the second wins. Example: the existing condition is inherited
				// and enabled, and the incoming one is a disabled reference. The first check sets
				// IsInherited true, then the second sees the enabled states differ and sets it
				// false. A non-reference condition never has IsInherited changed here.
				if (existingConditions != null && existingConditions.ContainsKey(guid))
				{
					if (condition.IsReference && existingConditions[guid].IsInherited)
					{
						condition.IsInherited = true;
					}
					if (!condition.IsEnabled.Equals(existingConditions[guid].IsEnabled) && condition.IsReference) //If the overridden condition is enabled/disabled from env
					{
						condition.IsInherited = false;
					}
				}

				// Only an explicit Comments element changes the property. An empty comment removes
				// an existing Comments property. If no such property exists, the else branch
				// stores the empty string instead.
				if (conditionNode.SelectSingleNode("Comments") != null)
				{
					string comments = conditionNode.SelectSingleNode("Comments").InnerText;
					if (string.IsNullOrEmpty(comments) && condition.Properties["Comments"] != null)
					{
						condition.Properties.Remove("Comments");
					}
					else
					{
						condition.Properties.Set("Comments", comments);
					}
				}

				// Switches on the exact, case-sensitive condition name. Every case except
				// FormValidateCondition adds the condition to handler.Conditions. A name with no
				// case adds nothing, and the condition built above is discarded.
				switch (conditionName)
				{
					case "ServerAdvancedCondition":
					case "AdvancedCondition":

						// The Value part holds XML as text. It is parsed into a document, and the
						// inner XML of its Conditions element is rebuilt into an expression. The
						// cast throws InvalidCastException if that expression is not a
						// LogicalExpression. No subform or instance guid is applied in this case.
						expression =
							(LogicalExpression)Expression.FromXml(
								XmlHelper.CreateXmlDocument(conditionNode.SelectSingleNode("Parts/Part/Value").InnerText)
									.SelectSingleNode("Conditions")
									.InnerXml);
						condition.Expressions.Add(expression);
						handler.Conditions.Add(condition);
						break;

					case "SimpleEqualControlCondition":
					case "SubViewSimpleEqualControlCondition":
					case "SubFormSimpleEqualControlCondition":

						// The control part's Value becomes the expression's source and its Display
						// becomes the display name. The expression type is fixed to String, so the
						// ValueInput text is compared as a string.
						xPathForViewControlLabel = conditionNode.SelectSingleNode("Parts/Part[@Name='ViewControl']/Value").InnerText;
						viewControlFullName = conditionNode.SelectSingleNode("Parts/Part[@Name='ViewControl']/Display").InnerText;
						xPathForValueInput = conditionNode.SelectSingleNode("Parts/Part[@Name='ValueInput']/Value").InnerText;
						propertyExpression = new PropertyExpression(PropertyExpressionSourceType.ViewControl, ExpressionType.String,
							xPathForViewControlLabel, string.Empty, viewControlFullName);
						valueExpression = new ValueExpression(xPathForValueInput);
						sourceEqualsTargetValueExpression = new Equals(propertyExpression, valueExpression);
						condition.Expressions.Add(sourceEqualsTargetValueExpression);

						// The subform guid is set on both the condition and the property
						// expression. Only the property expression receives the instance guid.
						if (subFormID != Guid.Empty)
						{
							condition.SubFormGuid = subFormID;
							propertyExpression.SourceSubFormGuid = subFormID;
						}

						if (instanceID != Guid.Empty)
						{
							propertyExpression.SourceInstanceGuid = instanceID;
						}

						handler.Conditions.Add(condition);
						break;


					case "SimpleEqualFormControlCondition":
					case "SubFormSimpleEqualFormControlCondition":

						// The form-control variants read the FormControl part but still build a
						// ViewControl-sourced expression. Unlike the view-control cases, they
						// apply no instance guid.
						xPathForViewControlLabel = conditionNode.SelectSingleNode("Parts/Part[@Name='FormControl']/Value").InnerText;
						viewControlFullName = conditionNode.SelectSingleNode("Parts/Part[@Name='FormControl']/Display").InnerText;
						xPathForValueInput = conditionNode.SelectSingleNode("Parts/Part[@Name='ValueInput']/Value").InnerText;
						propertyExpression = new PropertyExpression(PropertyExpressionSourceType.ViewControl, ExpressionType.String,
							xPathForViewControlLabel, string.Empty, viewControlFullName);
						valueExpression = new ValueExpression(xPathForValueInput);
						sourceEqualsTargetValueExpression = new Equals(propertyExpression, valueExpression);
						condition.Expressions.Add(sourceEqualsTargetValueExpression);

						if (subFormID != Guid.Empty)
						{
							condition.SubFormGuid = subFormID;
							propertyExpression.SourceSubFormGuid = subFormID;
						}

						handler.Conditions.Add(condition);
						break;

					case "SubFormSimpleNotBlankControlCondition":
					case "SubViewSimpleNotBlankControlCondition":
					case "SimpleNotBlankControlCondition":

						// Blank and not-blank checks need only the control part. No ValueInput
						// part is read, so a node without one is accepted.
						xPathForViewControlLabel = conditionNode.SelectSingleNode("Parts/Part[@Name='ViewControl']/Value").InnerText;
						viewControlFullName = conditionNode.SelectSingleNode("Parts/Part[@Name='ViewControl']/Display").InnerText;
						propertyExpression = new PropertyExpression(PropertyExpressionSourceType.ViewControl, ExpressionType.String,
							xPathForViewControlLabel, string.Empty, viewControlFullName);
						notBlankExpression = new IsNotBlank(propertyExpression);
						condition.Expressions.Add(notBlankExpression);

						if (subFormID != Guid.Empty)
						{
							condition.SubFormGuid = subFormID;
							propertyExpression.SourceSubFormGuid = subFormID;
						}
						if (instanceID != Guid.Empty)
						{
							propertyExpression.SourceInstanceGuid = instanceID;
						}

						handler.Conditions.Add(condition);
						break;

					case "SubFormSimpleNotBlankFormControlCondition":
					case "SimpleNotBlankFormControlCondition":

						// Built the same way as the view-control not-blank case, but it reads
						// FormControl and skips the instance guid.
						xPathForViewControlLabel = conditionNode.SelectSingleNode("Parts/Part[@Name='FormControl']/Value").InnerText;
						viewControlFullName = conditionNode.SelectSingleNode("Parts/Part[@Name='FormControl']/Display").InnerText;
						propertyExpression = new PropertyExpression(PropertyExpressionSourceType.ViewControl, ExpressionType.String,
							xPathForViewControlLabel, string.Empty, viewControlFullName);
						notBlankExpression = new IsNotBlank(propertyExpression);
						condition.Expressions.Add(notBlankExpression);

						if (subFormID != Guid.Empty)
						{
							condition.SubFormGuid = subFormID;
							propertyExpression.SourceSubFormGuid = subFormID;
						}

						handler.Conditions.Add(condition);
						break;

					case "SimpleNotEqualControlCondition":
					case "SubViewSimpleNotEqualControlCondition":
					case "SubFormSimpleNotEqualControlCondition":

						// Same construction as the equality case with NotEquals in place of
						// Equals. Subform and instance guids are applied the same way.
						xPathForViewControlLabel = conditionNode.SelectSingleNode("Parts/Part[@Name='ViewControl']/Value").InnerText;
						xPathForValueInput = conditionNode.SelectSingleNode("Parts/Part[@Name='ValueInput']/Value").InnerText;
						viewControlFullName = conditionNode.SelectSingleNode("Parts/Part[@Name='ViewControl']/Display").InnerText;
						propertyExpression = new PropertyExpression(PropertyExpressionSourceType.ViewControl, ExpressionType.String,
							xPathForViewControlLabel, string.Empty, viewControlFullName);
						valueExpression = new ValueExpression(xPathForValueInput);
						sourceNotEqualsTargetValueExpression = new NotEquals(propertyExpression, valueExpression);
						condition.Expressions.Add(sourceNotEqualsTargetValueExpression);

						if (subFormID != Guid.Empty)
						{
							condition.SubFormGuid = subFormID;
							propertyExpression.SourceSubFormGuid = subFormID;
						}
						if (instanceID != Guid.Empty)
						{
							propertyExpression.SourceInstanceGuid = instanceID;
						}

						handler.Conditions.Add(condition);
						break;

					case "SimpleNotEqualFormControlCondition":
					case "SubFormSimpleNotEqualFormControlCondition":

						// Mirrors the form-control equality case with NotEquals and likewise
						// applies no instance guid.
						xPathForViewControlLabel = conditionNode.SelectSingleNode("Parts/Part[@Name='FormControl']/Value").InnerText;
						xPathForValueInput = conditionNode.SelectSingleNode("Parts/Part[@Name='ValueInput']/Value").InnerText;
						viewControlFullName = conditionNode.SelectSingleNode("Parts/Part[@Name='FormControl']/Display").InnerText;
						propertyExpression = new PropertyExpression(PropertyExpressionSourceType.ViewControl, ExpressionType.String,
							xPathForViewControlLabel, string.Empty, viewControlFullName);
						valueExpression = new ValueExpression(xPathForValueInput);
						sourceNotEqualsTargetValueExpression = new NotEquals(propertyExpression, valueExpression);
						condition.Expressions.Add(sourceNotEqualsTargetValueExpression);

						if (subFormID != Guid.Empty)
						{
							condition.SubFormGuid = subFormID;
							propertyExpression.SourceSubFormGuid = subFormID;
						}

						handler.Conditions.Add(condition);
						break;

					case "SubFormSimpleBlankControlCondition":
					case "SubViewSimpleBlankControlCondition":
					case "SimpleBlankControlCondition":

						// IsBlank over a view control, with both subform and instance guids
						// applied when present.
						xPathForViewControlLabel = conditionNode.SelectSingleNode("Parts/Part[@Name='ViewControl']/Value").InnerText;
						viewControlFullName = conditionNode.SelectSingleNode("Parts/Part[@Name='ViewControl']/Display").InnerText;
						propertyExpression = new PropertyExpression(PropertyExpressionSourceType.ViewControl, ExpressionType.String,
							xPathForViewControlLabel, string.Empty, viewControlFullName);
						blankExpression = new IsBlank(propertyExpression);
						condition.Expressions.Add(blankExpression);

						if (subFormID != Guid.Empty)
						{
							condition.SubFormGuid = subFormID;
							propertyExpression.SourceSubFormGuid = subFormID;
						}
						if (instanceID != Guid.Empty)
						{
							propertyExpression.SourceInstanceGuid = instanceID;
						}
						handler.Conditions.Add(condition);
						break;

					case "SubFormSimpleBlankFormControlCondition":
					case "SimpleBlankFormControlCondition":

						// IsBlank over a form control, with only the subform guid applied.
						xPathForViewControlLabel = conditionNode.SelectSingleNode("Parts/Part[@Name='FormControl']/Value").InnerText;
						viewControlFullName = conditionNode.SelectSingleNode("Parts/Part[@Name='FormControl']/Display").InnerText;
						propertyExpression = new PropertyExpression(PropertyExpressionSourceType.ViewControl, ExpressionType.String,
							xPathForViewControlLabel, string.Empty, viewControlFullName);
						blankExpression = new IsBlank(propertyExpression);
						condition.Expressions.Add(blankExpression);

						if (subFormID != Guid.Empty)
						{
							condition.SubFormGuid = subFormID;
							propertyExpression.SourceSubFormGuid = subFormID;
						}

						handler.Conditions.Add(condition);
						break;

					case "SimpleBlankViewParameterCondition":
					case "SubViewSimpleBlankViewParameterCondition":

						// View parameters use the View source type. The blank test ignores the
						// parameter's data type and always uses String.
						xPathForViewControlLabel = conditionNode.SelectSingleNode("Parts/Part[@Name='ViewParameter']/Value").InnerText;
						viewControlFullName = conditionNode.SelectSingleNode("Parts/Part[@Name='ViewParameter']/Display").InnerText;
						propertyExpression = new PropertyExpression(PropertyExpressionSourceType.View, ExpressionType.String,
							xPathForViewControlLabel, string.Empty, viewControlFullName);
						blankExpression = new IsBlank(propertyExpression);
						condition.Expressions.Add(blankExpression);

						if (subFormID != Guid.Empty)
						{
							condition.SubFormGuid = subFormID;
							propertyExpression.SourceSubFormGuid = subFormID;
						}

						if (instanceID != Guid.Empty)
						{
							propertyExpression.SourceInstanceGuid = instanceID;
						}

						handler.Conditions.Add(condition);
						break;

					case "SimpleNotBlankViewParameterCondition":
					case "SubViewSimpleNotBlankViewParameterCondition":

						// Same as the blank view-parameter case with IsNotBlank.
						xPathForViewControlLabel = conditionNode.SelectSingleNode("Parts/Part[@Name='ViewParameter']/Value").InnerText;
						viewControlFullName = conditionNode.SelectSingleNode("Parts/Part[@Name='ViewParameter']/Display").InnerText;
						propertyExpression = new PropertyExpression(PropertyExpressionSourceType.View, ExpressionType.String,
							xPathForViewControlLabel, string.Empty, viewControlFullName);
						notBlankExpression = new IsNotBlank(propertyExpression);
						condition.Expressions.Add(notBlankExpression);

						if (subFormID != Guid.Empty)
						{
							condition.SubFormGuid = subFormID;
							propertyExpression.SourceSubFormGuid = subFormID;
						}

						if (instanceID != Guid.Empty)
						{
							propertyExpression.SourceInstanceGuid = instanceID;
						}

						handler.Conditions.Add(condition);
						break;

					case "SimpleEqualViewParameterCondition":
					case "SubViewSimpleEqualViewParameterCondition":

						xPathForViewControlLabel = conditionNode.SelectSingleNode("Parts/Part[@Name='ViewParameter']/Value").InnerText;
						xPathForValueInput = conditionNode.SelectSingleNode("Parts/Part[@Name='ValueInput']/Value").InnerText;
						// The parameter's SubType attribute selects the expression type and is
						// parsed ignoring case, so a SubType of "string" yields
						// ExpressionType.String. A missing attribute makes SelectSingleNode return
						// null and the InnerText access throw NullReferenceException. A name that
						// is not in ExpressionType makes Enum.Parse throw ArgumentException.
						xPathForViewParameterSubType = conditionNode
							.SelectSingleNode("Parts/Part[@Name='ViewParameter']/Data/Item/@SubType").InnerText;
						viewControlFullName = conditionNode.SelectSingleNode("Parts/Part[@Name='ViewParameter']/Display").InnerText;
						propertyExpression = new PropertyExpression(PropertyExpressionSourceType.View,
							(ExpressionType)Enum.Parse(typeof(ExpressionType), xPathForViewParameterSubType, true), xPathForViewControlLabel, string.Empty,
							viewControlFullName);
						valueExpression = new ValueExpression(xPathForValueInput);
						sourceEqualsTargetValueExpression = new Equals(propertyExpression, valueExpression);
						condition.Expressions.Add(sourceEqualsTargetValueExpression);

						if (subFormID != Guid.Empty)
						{
							condition.SubFormGuid = subFormID;
							propertyExpression.SourceSubFormGuid = subFormID;
						}

						if (instanceID != Guid.Empty)
						{
							propertyExpression.SourceInstanceGuid = instanceID;
						}

						handler.Conditions.Add(condition);
						break;

					case "SimpleNotEqualViewParameterCondition":
					case "SubViewSimpleNotEqualViewParameterCondition":

						// Typed from SubType exactly as in the equality case and compared with
						// NotEquals.
						xPathForViewControlLabel = conditionNode.SelectSingleNode("Parts/Part[@Name='ViewParameter']/Value").InnerText;
						xPathForValueInput = conditionNode.SelectSingleNode("Parts/Part[@Name='ValueInput']/Value").InnerText;
						xPathForViewParameterSubType = conditionNode
							.SelectSingleNode("Parts/Part[@Name='ViewParameter']/Data/Item/@SubType").InnerText;
						viewControlFullName = conditionNode.SelectSingleNode("Parts/Part[@Name='ViewParameter']/Display").InnerText;
						propertyExpression = new PropertyExpression(PropertyExpressionSourceType.View,
							(ExpressionType)Enum.Parse(typeof(ExpressionType), xPathForViewParameterSubType, true), xPathForViewControlLabel, string.Empty,
							viewControlFullName);
						valueExpression = new ValueExpression(xPathForValueInput);
						sourceNotEqualsTargetValueExpression = new NotEquals(propertyExpression, valueExpression);
						condition.Expressions.Add(sourceNotEqualsTargetValueExpression);

						if (subFormID != Guid.Empty)
						{
							condition.SubFormGuid = subFormID;
							propertyExpression.SourceSubFormGuid = subFormID;
						}

						if (instanceID != Guid.Empty)
						{
							propertyExpression.SourceInstanceGuid = instanceID;
						}

						handler.Conditions.Add(condition);
						break;

					case "SimpleBlankFormParameterCondition":
					case "SubFormSimpleBlankFormParameterCondition":

						// Form parameters use the Form source type and, like the form-control
						// cases, never receive the instance guid.
						xPathForViewControlLabel = conditionNode.SelectSingleNode("Parts/Part[@Name='FormParameter']/Value").InnerText;
						viewControlFullName = conditionNode.SelectSingleNode("Parts/Part[@Name='FormParameter']/Display").InnerText;
						propertyExpression = new PropertyExpression(PropertyExpressionSourceType.Form, ExpressionType.String,
							xPathForViewControlLabel, string.Empty, viewControlFullName);
						blankExpression = new IsBlank(propertyExpression);
						condition.Expressions.Add(blankExpression);

						if (subFormID != Guid.Empty)
						{
							condition.SubFormGuid = subFormID;
							propertyExpression.SourceSubFormGuid = subFormID;
						}

						handler.Conditions.Add(condition);
						break;

					case "SimpleNotBlankFormParameterCondition":
					case "SubFormSimpleNotBlankFormParameterCondition":

						// IsNotBlank counterpart of the blank form-parameter case, with the same
						// Form source and the same String type.
						xPathForViewControlLabel = conditionNode.SelectSingleNode("Parts/Part[@Name='FormParameter']/Value").InnerText;
						viewControlFullName = conditionNode.SelectSingleNode("Parts/Part[@Name='FormParameter']/Display").InnerText;
						propertyExpression = new PropertyExpression(PropertyExpressionSourceType.Form, ExpressionType.String,
							xPathForViewControlLabel, string.Empty, viewControlFullName);
						notBlankExpression = new IsNotBlank(propertyExpression);
						condition.Expressions.Add(notBlankExpression);

						if (subFormID != Guid.Empty)
						{
							condition.SubFormGuid = subFormID;
							propertyExpression.SourceSubFormGuid = subFormID;
						}

						handler.Conditions.Add(condition);
						break;

					case "SimpleEqualFormParameterCondition":
					case "SubFormSimpleEqualFormParameterCondition":

						xPathForViewControlLabel = conditionNode.SelectSingleNode("Parts/Part[@Name='FormParameter']/Value").InnerText;
						xPathForValueInput = conditionNode.SelectSingleNode("Parts/Part[@Name='ValueInput']/Value").InnerText;
						// Typed from the FormParameter part's SubType, parsed ignoring case, with
						// the same failure modes as the view-parameter equality case.
						xPathForViewParameterSubType = conditionNode
							.SelectSingleNode("Parts/Part[@Name='FormParameter']/Data/Item/@SubType").InnerText;
						viewControlFullName = conditionNode.SelectSingleNode("Parts/Part[@Name='FormParameter']/Display").InnerText;
						propertyExpression = new PropertyExpression(PropertyExpressionSourceType.Form,
							(ExpressionType)Enum.Parse(typeof(ExpressionType), xPathForViewParameterSubType, true), xPathForViewControlLabel, string.Empty,
							viewControlFullName);
						valueExpression = new ValueExpression(xPathForValueInput);
						sourceEqualsTargetValueExpression = new Equals(propertyExpression, valueExpression);
						condition.Expressions.Add(sourceEqualsTargetValueExpression);

						if (subFormID != Guid.Empty)
						{
							condition.SubFormGuid = subFormID;
							propertyExpression.SourceSubFormGuid = subFormID;
						}

						handler.Conditions.Add(condition);
						break;

					case "SimpleNotEqualFormParameterCondition":
					case "SubFormSimpleNotEqualFormParameterCondition":

						// NotEquals counterpart of the form-parameter equality case, and also
						// without an instance guid.
						xPathForViewControlLabel = conditionNode.SelectSingleNode("Parts/Part[@Name='FormParameter']/Value").InnerText;
						xPathForValueInput = conditionNode.SelectSingleNode("Parts/Part[@Name='ValueInput']/Value").InnerText;
						xPathForViewParameterSubType = conditionNode
							.SelectSingleNode("Parts/Part[@Name='FormParameter']/Data/Item/@SubType").InnerText;
						viewControlFullName = conditionNode.SelectSingleNode("Parts/Part[@Name='FormParameter']/Display").InnerText;
						propertyExpression = new PropertyExpression(PropertyExpressionSourceType.Form,
							(ExpressionType)Enum.Parse(typeof(ExpressionType), xPathForViewParameterSubType, true), xPathForViewControlLabel, string.Empty,
							viewControlFullName);
						valueExpression = new ValueExpression(xPathForValueInput);
						sourceNotEqualsTargetValueExpression = new NotEquals(propertyExpression, valueExpression);
						condition.Expressions.Add(sourceNotEqualsTargetValueExpression);

						if (subFormID != Guid.Empty)
						{
							condition.SubFormGuid = subFormID;
							propertyExpression.SourceSubFormGuid = subFormID;
						}

						handler.Conditions.Add(condition);
						break;

					case "SubFormViewSimpleBlankViewParameterCondition":

						// Same construction as the SimpleBlankViewParameterCondition case, handled
						// here under its own name.
						xPathForViewControlLabel = conditionNode.SelectSingleNode("Parts/Part[@Name='ViewParameter']/Value").InnerText;
						viewControlFullName = conditionNode.SelectSingleNode("Parts/Part[@Name='ViewParameter']/Display").InnerText;
						propertyExpression = new PropertyExpression(PropertyExpressionSourceType.View, ExpressionType.String,
							xPathForViewControlLabel, string.Empty, viewControlFullName);
						blankExpression = new IsBlank(propertyExpression);
						condition.Expressions.Add(blankExpression);

						if (subFormID != Guid.Empty)
						{
							condition.SubFormGuid = subFormID;
							propertyExpression.SourceSubFormGuid = subFormID;
						}

						if (instanceID != Guid.Empty)
						{
							propertyExpression.SourceInstanceGuid = instanceID;
						}
						handler.Conditions.Add(condition);
						break;

					case "SubFormViewSimpleNotBlankViewParameterCondition":

						// Same construction as the SimpleNotBlankViewParameterCondition case.
						xPathForViewControlLabel = conditionNode.SelectSingleNode("Parts/Part[@Name='ViewParameter']/Value").InnerText;
						viewControlFullName = conditionNode.SelectSingleNode("Parts/Part[@Name='ViewParameter']/Display").InnerText;
						propertyExpression = new PropertyExpression(PropertyExpressionSourceType.View, ExpressionType.String,
							xPathForViewControlLabel, string.Empty, viewControlFullName);
						notBlankExpression = new IsNotBlank(propertyExpression);
						condition.Expressions.Add(notBlankExpression);

						if (subFormID != Guid.Empty)
						{
							condition.SubFormGuid = subFormID;
							propertyExpression.SourceSubFormGuid = subFormID;
						}

						if (instanceID != Guid.Empty)
						{
							propertyExpression.SourceInstanceGuid = instanceID;
						}

						handler.Conditions.Add(condition);
						break;

					case "SubFormViewSimpleEqualViewParameterCondition":

						// Same construction as the SimpleEqualViewParameterCondition case,
						// including the SubType parse.
						xPathForViewControlLabel = conditionNode.SelectSingleNode("Parts/Part[@Name='ViewParameter']/Value").InnerText;
						xPathForValueInput = conditionNode.SelectSingleNode("Parts/Part[@Name='ValueInput']/Value").InnerText;
						xPathForViewParameterSubType = conditionNode
							.SelectSingleNode("Parts/Part[@Name='ViewParameter']/Data/Item/@SubType").InnerText;
						viewControlFullName = conditionNode.SelectSingleNode("Parts/Part[@Name='ViewParameter']/Display").InnerText;
						propertyExpression = new PropertyExpression(PropertyExpressionSourceType.View,
							(ExpressionType)Enum.Parse(typeof(ExpressionType), xPathForViewParameterSubType, true), xPathForViewControlLabel, string.Empty,
							viewControlFullName);
						valueExpression = new ValueExpression(xPathForValueInput);
						sourceEqualsTargetValueExpression = new Equals(propertyExpression, valueExpression);
						condition.Expressions.Add(sourceEqualsTargetValueExpression);

						if (subFormID != Guid.Empty)
						{
							condition.SubFormGuid = subFormID;
							propertyExpression.SourceSubFormGuid = subFormID;
						}

						if (instanceID != Guid.Empty)
						{
							propertyExpression.SourceInstanceGuid = instanceID;
						}

						handler.Conditions.Add(condition);
						break;

					case "SubFormViewSimpleNotEqualViewParameterCondition":

						// Same construction as the SimpleNotEqualViewParameterCondition case,
						// including the SubType parse.
						xPathForViewControlLabel = conditionNode.SelectSingleNode("Parts/Part[@Name='ViewParameter']/Value").InnerText;
						xPathForValueInput = conditionNode.SelectSingleNode("Parts/Part[@Name='ValueInput']/Value").InnerText;
						xPathForViewParameterSubType = conditionNode
							.SelectSingleNode("Parts/Part[@Name='ViewParameter']/Data/Item/@SubType").InnerText;
						viewControlFullName = conditionNode.SelectSingleNode("Parts/Part[@Name='ViewParameter']/Display").InnerText;
						propertyExpression = new PropertyExpression(PropertyExpressionSourceType.View,
							(ExpressionType)Enum.Parse(typeof(ExpressionType), xPathForViewParameterSubType, true), xPathForViewControlLabel, string.Empty,
							viewControlFullName);
						valueExpression = new ValueExpression(xPathForValueInput);
						sourceNotEqualsTargetValueExpression = new NotEquals(propertyExpression, valueExpression);
						condition.Expressions.Add(sourceNotEqualsTargetValueExpression);

						if (subFormID != Guid.Empty)
						{
							condition.SubFormGuid = subFormID;
							propertyExpression.SourceSubFormGuid = subFormID;
						}

						if (instanceID != Guid.Empty)
						{
							propertyExpression.SourceInstanceGuid = instanceID;
						}

						handler.Conditions.Add(condition);
						break;

					case "FormValidateCondition":

						// The ConfigureCondition value holds the validation group definition as
						// XML text. The node must contain this part, or the InnerText access
						// throws.
						xPathForCondigureCondition = conditionNode.SelectSingleNode("Parts/Part[@Name='ConfigureCondition']/Value").InnerText;

						// An empty configuration skips the node through continue. No group
						// changes, no action is added, and the condition object is dropped.
						if (string.IsNullOrEmpty(xPathForCondigureCondition))
						{
							continue;
						}

						XmlDocument configureXML = XmlHelper.CreateXmlDocument(xPathForCondigureCondition);

						vGroup = null;
						// Only the first ValidationGroup's ID is read, but Source nodes are
						// gathered from every ValidationGroup element. With several groups, all
						// their sources end up in the one group chosen here.
						vgsourcenodes = configureXML.SelectNodes("ValidationGroups/ValidationGroup/Source");
						vgID = new Guid(configureXML.SelectSingleNode("ValidationGroups/ValidationGroup").Attributes["ID"].Value);

						// The rule-wide context decides where the group lives: "View" or "Control"
						// uses the event's view, and any other value uses currentForm.
						if (context == "View" || context == "Control")
						{
							if (ev.View.ValidationGroups.Contains(vgID))
							{
								vGroup = ev.View.ValidationGroups[vgID];
								// A reused group's controls are rebuilt from the source nodes
								// below rather than merged, so removed controls do not linger.
								// Groups reached through a reference condition are left as they
								// are on the view.
								if (!condition.IsReference)
								{
									vGroup.Controls.Clear();
								}
							}
							else
							{
								// When no group matches, a non-reference condition creates one,
								// and vgID takes the new group's own guid so the action below
								// points at the created group instead of the configured ID. A
								// reference condition creates nothing: vGroup stays null and vgID
								// keeps the configured ID.
								if (!condition.IsReference)
								{
									vGroup = new ValidationGroup();
									vGroup.Name = "ValidationGroupForEvent";
									vgID = vGroup.Guid;
									ev.View.ValidationGroups.Add(vGroup);
								}
							}
						}
						else
						{
							// Applies the same lookup and the same clear-or-create logic to the
							// form's validation groups.
							if (currentForm.ValidationGroups.Contains(vgID))
							{
								vGroup = currentForm.ValidationGroups[vgID];
								if (!condition.IsReference)
								{
									vGroup.Controls.Clear();
								}
							}
							else
							{
								if (!condition.IsReference)
								{
									vGroup = new ValidationGroup();
									vGroup.Name = "ValidationGroupForEvent";
									vgID = vGroup.Guid;
									currentForm.ValidationGroups.Add(vGroup);
								}
							}
						}

						// These four attributes are required on the first ValidationGroup. Their
						// raw strings are copied into the action's properties without parsing.
						string xPathForValidationType = configureXML.SelectSingleNode("ValidationGroups/ValidationGroup").Attributes["Type"].Value;
						string xPathForIgnoreInVisible = configureXML.SelectSingleNode("ValidationGroups/ValidationGroup").Attributes["IgnoreInvisibleControls"].Value;
						string xPathForIgnoreDisabled = configureXML.SelectSingleNode("ValidationGroups/ValidationGroup").Attributes["IgnoreDisabledControls"].Value;
						string xPathForIgnoreReadOnly = configureXML.SelectSingleNode("ValidationGroups/ValidationGroup").Attributes["IgnoreReadOnlyControls"].Value;

						//Set Validation Group Controls
						if (!condition.IsReference && vGroup != null)
						{
							// Controls are written only for a non-reference condition that has a
							// group. A reference condition, or a lookup that found no group,
							// leaves the controls as they are.
							Guid vgGuid = Guid.Empty;
							bool required = false;

							// Each Source node becomes one control entry. Because an existing
							// group was cleared above, the group ends with exactly these entries.
							// IsRequired is true only when the text is "true" in any letter case,
							// and any other text gives false. A missing InstanceID leaves an empty
							// instance guid.
							foreach (XmlNode vgSourceNode in vgsourcenodes)
							{
								ValidationGroupControl ctrl = new ValidationGroupControl();
								vgGuid = new Guid(vgSourceNode.Attributes["ID"].Value);
								required = vgSourceNode.Attributes["IsRequired"].Value.ToLowerInvariant().Equals("true");

								ctrl.ControlGuid = vgGuid;
								ctrl.IsRequired = required;
								ctrl.InstanceGuid = vgSourceNode.Attributes["InstanceID"] != null
									? new Guid(vgSourceNode.Attributes["InstanceID"].Value)
									: Guid.Empty;

								vGroup.Controls.Add(ctrl);
							}
						}

						// The validation condition is stored as an Action on the handler, not as a
						// condition. The Condition built above contributes only its inheritance
						// flag, while the definition and instance guids come from the shared
						// locals.
						Action vgAction = new Action();
						vgAction.ActionType = Authoring.Eventing.ActionType.FormControlValidateConditionMessage;
						vgAction.Properties.Set("Location", conditionContext);
						vgAction.Properties.Set("MessageLocation", xPathForValidationType);
						// GroupID is the group chosen above. For a newly created group it is that
						// group's generated guid.
						vgAction.Properties.Set("GroupID", vgID.ToString());
						vgAction.Properties.Set("IgnoreInvisibleControls", xPathForIgnoreInVisible);
						vgAction.Properties.Set("IgnoreDisabledControls", xPathForIgnoreDisabled);
						vgAction.Properties.Set("IgnoreReadOnlyControls", xPathForIgnoreReadOnly);

						// IsReference and IsEnabled are read again from the node rather than
						// copied from the condition. Enabled falls back to true when the attribute
						// is absent.
						vgAction.IsReference = !Boolean.Parse(conditionNode.Attributes["IsCurrentHandler"].Value);
						vgAction.DefinitionGuid = definitionGuid;
						vgAction.IsEnabled = conditionNode.Attributes["Enabled"] != null
							? Boolean.Parse(conditionNode.Attributes["Enabled"].Value)
							: true;
						// Copies the inheritance flag set by the existingConditions check above,
						// so an overridden enabled state also clears inheritance on the action.
						vgAction.IsInherited = condition.IsInherited;
						// Unlike the condition, the action stores the Comments text even when it
						// is empty and never removes it.
						if (conditionNode.SelectSingleNode("Comments") != null)
						{
							string comments = conditionNode.SelectSingleNode("Comments").InnerText;
							vgAction.Properties.Set("Comments", comments);
						}

						if (instanceID != Guid.Empty)
						{
							vgAction.InstanceGuid = instanceID;
						}

						// The subform guid comes from the event that GetEvent returns for the
						// handler, not from this node's SubFormID, and is applied only when it is
						// non-empty.
						if (GetEvent(handler).SubFormGuid != Guid.Empty)
						{
							vgAction.SubFormGuid = GetEvent(handler).SubFormGuid;
						}

						handler.Actions.Add(vgAction);

						break;
					case "ViewIsCurrentActivityContextCondition":
					case "SubViewIsCurrentActivityContextCondition":
					case "SubFormIsCurrentActivityContextCondition":
					case "SubFormViewIsCurrentActivityContextCondition":
					case "FormViewIsCurrentActivityContextCondition":
					case "FormIsCurrentActivityContextCondition":
					case "ServerViewIsCurrentActivityContextCondition":
					case "ServerSubViewIsCurrentActivityContextCondition":
					case "ServerSubFormIsCurrentActivityContextCondition":
					case "ServerSubFormViewIsCurrentActivityContextCondition":
					case "ServerFormViewIsCurrentActivityContextCondition":
					case "ServerFormIsCurrentActivityContextCondition":
						// All twelve names share this construction: the handler data value
						// CurrentWorkflowActivityName, typed as String, is compared with the
						// selected activity.
						propertyExpression = new PropertyExpression(PropertyExpressionSourceType.HandlerData,
							"CurrentWorkflowActivityName", ExpressionType.String);

						if (subFormID != Guid.Empty)
						{
							condition.SubFormGuid = subFormID;
							propertyExpression.SourceSubFormGuid = subFormID;
						}

						if (instanceID != Guid.Empty)
						{
							propertyExpression.SourceInstanceGuid = instanceID;
						}

						// Passes the ConfigureActivity part to CreatePropertiesFromMappingsXml,
						// which sets properties on the condition. SelectSingleNode returns null if
						// the node has no such part.
						CreatePropertiesFromMappingsXml(conditionNode.SelectSingleNode("Parts/Part[@Name='ConfigureActivity']"), condition);

						// The activity's Value is used both as the name passed to the constructor
						// and as SourceName, while its Display text supplies SourceDisplayName.
						xPathForViewControlLabel = conditionNode.SelectSingleNode("Parts/Part[@Name='Activity']/Value").InnerText;
						activityExpression = new PropertyExpression(PropertyExpressionSourceType.WorkflowActivityInstance, xPathForViewControlLabel, ExpressionType.String)
						{
							SourceName = xPathForViewControlLabel,
							SourceDisplayName = conditionNode.SelectSingleNode("Parts/Part[@Name='Activity']/Display").InnerText
						};

						condition.Expressions.Add(new Equals(propertyExpression, activityExpression));
						handler.Conditions.Add(condition);

						// The six Server-prefixed variants also mark the condition with the
						// ServerProcessCondition design template. The other six get no
						// DesignTemplate from this code.
						if (conditionName.Equals("ServerViewIsCurrentActivityContextCondition") ||
							conditionName.Equals("ServerSubViewIsCurrentActivityContextCondition") ||
							conditionName.Equals("ServerSubFormIsCurrentActivityContextCondition") ||
							conditionName.Equals("ServerSubFormViewIsCurrentActivityContextCondition") ||
							conditionName.Equals("ServerFormViewIsCurrentActivityContextCondition") ||
							conditionName.Equals("ServerFormIsCurrentActivityContextCondition"))
						{
							condition.Properties.Set("DesignTemplate", "ServerProcessCondition");
						}
						break;

					case "ViewRenderModeCondition":
					case "SubViewRenderModeCondition":
					case "SubFormViewRenderModeCondition":
					case "SubFormRenderModeCondition":
					case "FormRenderModeCondition":
					case "FormViewRenderModeCondition":

						// The selected render mode text is compared as a string with the
						// RenderMode handler data value. Subform and instance guids are applied as
						// in the other cases.
						xPathForRenderMode = conditionNode.SelectSingleNode("Parts/Part[@Name='RenderMode']/Value").InnerText;

						propertyExpression = new PropertyExpression(PropertyExpressionSourceType.HandlerData,
							"RenderMode", ExpressionType.String);
						valueExpression = new ValueExpression(xPathForRenderMode);
						sourceEqualsTargetValueExpression = new Equals(propertyExpression, valueExpression);
						condition.Expressions.Add(sourceEqualsTargetValueExpression);

						if (subFormID != Guid.Empty)
						{
							condition.SubFormGuid = subFormID;
							propertyExpression.SourceSubFormGuid = subFormID;
						}

						if (instanceID != Guid.Empty)
						{
							propertyExpression.SourceInstanceGuid = instanceID;
						}

						handler.Conditions.Add(condition);

						break;

				}
			}
		}


		#endregion
	}
}
