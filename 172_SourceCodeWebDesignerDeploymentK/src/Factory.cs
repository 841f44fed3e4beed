/*
 * Static helpers that build authoring objects for process deployment. They cover wizard and
 * property wizard definitions taken from registered configuration entries, simple rules,
 * comparison expressions, conditional and function field parts with their inputs, and conditional
 * outcome rules. Each method builds one object, sets the given parts on it and returns it.
 * CreateFunctionFieldPart goes through CreateDefaultFunctionFieldPart, which in turn calls
 * CreateWizardDefinition.
 */
using SourceCode.Framework;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SimpleRules;
using SourceCode.Workflow.Functions.Design;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using SourceCode.Workflow.Authoring;
using SourceCode.Configuration;

namespace SourceCode.WebDesigner.Deployment.K2Process
{
	public class Factory
	{
		/// <summary>
		/// Creates a short-lived instance of the wizard registered under the name only to read its
		/// Definition. It then sets the status and disposes the instance when it is IDisposable;
		/// the definition is read before disposal and is what gets returned.
		/// </summary>
		public static WizardDefinition CreateWizardDefinition(string registeredWizardName, WizardStatus wizardStatus)
		{
			var wizard = (IWizard)ConfigurationManager.Wizards[registeredWizardName].CreateInstance();
			var wizardDefinition = wizard.Definition;
			wizardDefinition.Status = wizardStatus;

			if (wizard is IDisposable)
				(wizard as IDisposable).Dispose();

			return wizardDefinition;
		}
		public static SimpleRule CreateSimpleRule(ExpressionLevelPair expressionLevelPair)
		{
			// The collection initializer adds the pair to the new rule's existing Expressions
			// collection, so the rule holds exactly one expression.
			var rule = new SimpleRule
			{
				Expressions =
					{
						expressionLevelPair
					}
			};

			return rule;
		}
		public static ConditionalFieldPart CreateConditionalFieldPart(K2Field conditionField, K2Field thenField, K2Field elseField)
		{
			var fieldPart = new ConditionalFieldPart();
			fieldPart.IsList = true;
			fieldPart.Condition = conditionField;
			fieldPart.Then = thenField;
			fieldPart.Else = elseField;

			return fieldPart;
		}
		public static ComparisonExpression CreateComparisonExpression(Expression left, ComparisonOperator comparisonOperator, Expression right)
		{
			var exp = new ComparisonExpression
			{
				Left = left,
				Operator = comparisonOperator,
				Right = right
			};

			return exp;
		}
		/// <summary>
		/// Inputs are appended in list order after the default part is built; a null functionInputs
		/// throws in the foreach.
		/// </summary>
		public static FunctionFieldPart CreateFunctionFieldPart(string fieldPartName, string assemblyFullName, string methodName, Type valueType, Type returnType, List<FunctionInput> functionInputs)
		{
			var fieldPart = CreateDefaultFunctionFieldPart(fieldPartName, assemblyFullName, methodName);

			foreach (var input in functionInputs)
			{
				fieldPart.Inputs.Add(input);
			}

			fieldPart.IsList = true;
			fieldPart.ValueType = valueType;
			fieldPart.ReturnType = returnType;

			return fieldPart;
		}
		internal static FunctionFieldPart CreateDefaultFunctionFieldPart(string fieldPartName, string assemblyFullName, string methodName)
		{
			var fieldPart = new FunctionFieldPart();
			fieldPart.Name = methodName;
			fieldPart.WizardDefinition = CreateWizardDefinition("Function FieldPart Wizard".ToString(), WizardStatus.Unchanged);
			// MethodPath is set only when both names are non-blank: assembly "A" and method "M"
			// give "A|M", while a whitespace method name leaves MethodPath unset.
			if ((!string.IsNullOrWhiteSpace(assemblyFullName)) && (!string.IsNullOrWhiteSpace(methodName)))
				fieldPart.MethodPath = string.Format(CultureInfo.InvariantCulture, "{0}|{1}", assemblyFullName, methodName);

			return fieldPart;
		}
		public static FunctionInput CreateFunctionInput(string functionInputName, Type functionInputType, K2Field functionInputValue)
		{
			var input = new FunctionInput
			{
				Value = functionInputValue,
				Type = functionInputType,
				Name = functionInputName
			};

			return input;
		}
		public static ConditionalOutcomeEventSucceedingRule CreateConditionalOutcomeEventSucceedingRule(K2Field outcomes, Type valueType, bool isList)
		{
			// ValueType and IsList are applied through rule.Outcomes after it is assigned; the
			// activity succeeding and activity finish rule builders below follow the same steps.
			var rule = new ConditionalOutcomeEventSucceedingRule
			{
				Outcomes = outcomes
			};
			rule.Outcomes.ValueType = valueType;
			rule.Outcomes.IsList = isList;

			return rule;
		}
		public static ConditionalOutcomeActivitySucceedingRule CreateConditionalOutcomeActivitySucceedingRule(K2Field outcomes, Type valueType, bool isList)
		{
			var rule = new ConditionalOutcomeActivitySucceedingRule
			{
				Outcomes = outcomes
			};
			rule.Outcomes.ValueType = valueType;
			rule.Outcomes.IsList = isList;

			return rule;
		}
		public static ConditionalOutcomeActivityFinishRule CreateConditionalOutcomeActivityFinishRule(K2Field outcomes, Type valueType, bool isList)
		{
			var rule = new ConditionalOutcomeActivityFinishRule
			{
				Outcomes = outcomes
			};
			rule.Outcomes.ValueType = valueType;
			rule.Outcomes.IsList = isList;
			return rule;
		}
		/// <summary>
		/// Same create, read and dispose pattern as CreateWizardDefinition. The definition is also
		/// linked back to its configuration entry through RegisteredItem after the instance is
		/// disposed.
		/// </summary>
		public static PropertyWizardDefinition CreatePropertyWizardDefinition(string registeredPropertyWizardName)
		{
			var propertyWizard = ConfigurationManager.PropertyWizards[registeredPropertyWizardName];
			var propertyWizardInstance = (IPropertyWizard)propertyWizard.CreateInstance();
			var propertyWizardDefinition = propertyWizardInstance.Definition;

			if (propertyWizardInstance is IDisposable)
				(propertyWizardInstance as IDisposable).Dispose();

			propertyWizardDefinition.RegisteredItem = propertyWizard;
			return propertyWizardDefinition;
		}

		/// <summary>
		/// Returns the first element that is a T in enumeration order, or default(T) when none
		/// matches or the collection is empty. For example, for [string, 5, 7] with T = int it
		/// returns 5.
		/// </summary>
		public static T FindOfType<T>(ICollection collection )
		{
			foreach (var item in collection)
			{
				if (item is T)
				{
					return ((T)item);
				}
			}
			return default(T);
		}
	}
}
