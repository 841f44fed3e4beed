/*
 * Declares the data shapes for configured smart fields in a workflow model. Each is an interface
 * whose type-level GenerateCode points at the same JSON source, and whose Component pairs a
 * LookupTypes value with either an assembly-qualified handler type name or null. Fifteen of the
 * interfaces extend IConfiguredSmartField, while IInlineFunctionParameter and
 * ISmartObjectFieldMethodFilter extend IValidatedComponent. Fields nest into trees: an HTML
 * element field holds child fields of any kind, and an inline function field holds parameters
 * bound to expressions. A SmartObject field holds one method, which holds its return property,
 * input properties, parameters and two kinds of filter. VotingOutcomeValues supplies the choices
 * for the voting outcome field and is generated from a different JSON source.
 */
using System;
using System.Collections.Generic;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;
using SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredRules;
using SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process.Events.SmartWizard;
namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.ConfiguredSmartFields
{

	/// <summary>
#pragma warning disable 1591
	/// </summary>
	///<LookupBinding className="SourceCode.WebDesigner.Deployment.K2Process.SmartFields.HtmlFieldHandler" assemblyName="SourceCode.WebDesigner.Deployment.K2Process" />
	[GenerateCode("ObjectModel/Workflow/ConfiguredSmartFields/configuredSmartFieldClasses.json")]
    [Component(LookupTypes.HtmlFieldHandler, "SourceCode.WebDesigner.Deployment.K2Process.SmartFields.HtmlFieldHandler, SourceCode.WebDesigner.Deployment.K2Process, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d")]
	public interface IHtmlElementField : IConfiguredSmartField
	{

		/// <summary>
		/// Together with attributes, text and children, this member describes one node. Because
		/// children accepts any IConfiguredSmartField, including further IHtmlElementField
		/// instances, one field can describe a tree of any depth.
		/// </summary>
		string name { get; set; }


		List<IHtmlElementAttribute> attributes { get; set; }


		string text { get; set; }


		/// <summary>
		/// PropertyDefinition with IsComponent=false is set only on children here, not on the
		/// attributes list above. The list is therefore declared as not being a component even
		/// though its items are IConfiguredSmartField values.
		/// </summary>
		[PropertyDefinition(IsComponent=false)]
		List<IConfiguredSmartField> children { get; set; }
	}
#pragma warning restore 1591


	/// <summary>
#pragma warning disable 1591
	/// </summary>
	///<LookupBinding className="SourceCode.WebDesigner.Deployment.K2Process.SmartFields.InlineFunctionFieldHandler" assemblyName="SourceCode.WebDesigner.Deployment.K2Process" />
	[GenerateCode("ObjectModel/Workflow/ConfiguredSmartFields/configuredSmartFieldClasses.json")]
    [Component(LookupTypes.InlineFunctionHandler, "SourceCode.WebDesigner.Deployment.K2Process.SmartFields.InlineFunctionFieldHandler, SourceCode.WebDesigner.Deployment.K2Process, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", AuthoringTypes = new string[] {"SourceCode.Workflow.Functions.Design.FunctionFieldPart"})]
	public interface IInlineFunctionField : IConfiguredSmartField
	{
		///<pragmatype>tscoreonly</pragmatype>
		[TypeScriptOptional()]
		List<IInlineFunctionParameter> parameters { get; set; }


		// functionName, assemblyId and className are plain values, not TrackingReference strings
		// like the references on the SmartObject fields. Nothing in this type ties them to another
		// model item.
		string functionName { get; set; }


		// assemblyId is an int, so an instance whose value was never set reads as 0 rather than
		// null.
		int assemblyId { get; set; }


		string className { get; set; }


		// The return type is kept as text rather than as a Type, so any match against it is a
		// string comparison.
		string methodReturnType { get; set; }
	}
#pragma warning restore 1591


	/// <summary>
#pragma warning disable 1591
	/// </summary>
	[GenerateCode("ObjectModel/Workflow/ConfiguredSmartFields/configuredSmartFieldClasses.json")]
    [Component(LookupTypes.InlineFunctionParameter, null)]
	public interface IInlineFunctionParameter : IValidatedComponent
	{

		/// <summary>
		/// A parameter extends IValidatedComponent rather than IConfiguredSmartField. name, type,
		/// parameterType and value are always present on the TypeScript side, while description and
		/// title are optional there.
		/// </summary>
		string name { get; set; }


		///<pragmatype>tscoreonly</pragmatype>
		[TypeScriptOptional()]
		string description { get; set; }


		/// <summary>
		/// type uses the ConfiguredSmartFieldTypes enum while parameterType is free text. Both are
		/// stored, so code reading one cannot assume the other matches it.
		/// </summary>
		ConfiguredSmartFieldTypes type { get; set; }


		string parameterType { get; set; }


		///<pragmatype>tscoreonly</pragmatype>
		[TypeScriptOptional()]
		string title { get; set; }


		/// <summary>
		/// value is typed IExpression. This is the same type used for rightProperty on
		/// ISmartObjectFieldFilter and for value on SmartObject parameters and properties.
		/// </summary>
		IExpression value { get; set; }
	}
#pragma warning restore 1591


	/// <summary>
#pragma warning disable 1591
	/// </summary>
	///<LookupBinding className="SourceCode.WebDesigner.Deployment.K2Process.SmartFields.ItemReferenceFieldHandler" assemblyName="SourceCode.WebDesigner.Deployment.K2Process" />
	[GenerateCode("ObjectModel/Workflow/ConfiguredSmartFields/configuredSmartFieldClasses.json")]
	[GetterBinding("itemReferenceDefinitionReference", "title", TypeScriptTypes.@string, "itemReferenceTitle", IsPropertyReference=true)]
    [Component(LookupTypes.ItemReferenceHandler, "SourceCode.WebDesigner.Deployment.K2Process.SmartFields.ItemReferenceFieldHandler, SourceCode.WebDesigner.Deployment.K2Process, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", AuthoringTypes = new string[] {"SourceCode.Workflow.Design.ItemReferenceFieldPart"})]
	public interface IItemReferenceField : IConfiguredSmartField
	{

		// The three references here are TrackingReference strings, unlike customItemReferenceTitle
		// and the client-side-only names below. The type-level GetterBinding names
		// itemReferenceDefinitionReference as a string, so renaming this property means updating
		// that attribute too.
		[TrackingReference()]
		string itemReferenceDefinitionReference { get; set; }


		[TrackingReference()]
		string smartObjectPropertyReference { get; set; }


		[TrackingReference()]
		string smartObjectReference { get; set; }


		///<pragmatype>tscoreonly</pragmatype>
		[TypeScriptOptional()]
		string customItemReferenceTitle { get; set; }


		// ClientSideOnly sets smartObjectName, smartObjectMethodName and smartObjectPropertyName
		// apart from the tracked references above. All three are also TypeScriptOptional.
		[ClientSideOnly()]
		///<pragmatype>tscoreonly</pragmatype>
		[TypeScriptOptional()]
		string smartObjectName { get; set; }


		[ClientSideOnly()]
		///<pragmatype>tscoreonly</pragmatype>
		[TypeScriptOptional()]
		string smartObjectMethodName { get; set; }


		[ClientSideOnly()]
		///<pragmatype>tscoreonly</pragmatype>
		[TypeScriptOptional()]
		string smartObjectPropertyName { get; set; }


		// externalReferencePropertyReference is the only member of this interface that is both
		// ClientSideOnly and a TrackingReference.
		[ClientSideOnly()]
		///<pragmatype>tscoreonly</pragmatype>
		[TrackingReference()]
		[TypeScriptOptional()]
		string externalReferencePropertyReference { get; set; }
	}
#pragma warning restore 1591


	/// <summary>
#pragma warning disable 1591
	/// </summary>
	///<LookupBinding className="SourceCode.WebDesigner.Deployment.K2Process.SmartFields.SmartFormFieldHandler" assemblyName="SourceCode.WebDesigner.Deployment.K2Process" />
	[GenerateCode("ObjectModel/Workflow/ConfiguredSmartFields/configuredSmartFieldClasses.json")]
	[GetterBinding("smartFormFieldReference", "displayName", TypeScriptTypes.@string, null, IsPropertyReference=true)]
    [Component(LookupTypes.SmartFormFieldHandler, "SourceCode.WebDesigner.Deployment.K2Process.SmartFields.SmartFormFieldHandler, SourceCode.WebDesigner.Deployment.K2Process, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", AuthoringTypes = new string[] {"SourceCode.Workflow.Design.Forms.FieldParts.FormPart"})]
	public interface ISmartFormField : IConfiguredSmartField
	{

		// This is the only member of the field. The type-level GetterBinding refers to it by the
		// string smartFormFieldReference, so a rename must change that attribute as well.
		[TrackingReference()]
		string smartFormFieldReference { get; set; }
	}
#pragma warning restore 1591


	/// <summary>
#pragma warning disable 1591
	/// </summary>
	///<LookupBinding className="SourceCode.WebDesigner.Deployment.K2Process.SmartFields.SmartObjectFieldHandler" assemblyName="SourceCode.WebDesigner.Deployment.K2Process" />
	[GenerateCode("ObjectModel/Workflow/ConfiguredSmartFields/configuredSmartFieldClasses.json")]
    [Component(LookupTypes.SmartObjectFieldHandler, "SourceCode.WebDesigner.Deployment.K2Process.SmartFields.SmartObjectFieldHandler, SourceCode.WebDesigner.Deployment.K2Process, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", AuthoringTypes = new string[] {"SourceCode.Workflow.Design.SmartObjectFieldPart"})]
	public interface ISmartObjectField : IConfiguredSmartField
	{
		///<pragmatype>tscoreonly</pragmatype>
		[TypeScriptOptional()]
		[TrackingReference()]
		string externalReference { get; set; }


		///<pragmatype>tscoreonly</pragmatype>
		[TypeScriptOptional()]
		[TrackingReference()]
		string methodReference { get; set; }


		///<pragmatype>tscoreonly</pragmatype>
		[TypeScriptOptional()]
		[TrackingReference()]
		string propertyReference { get; set; }


		// method is the entry into the nested call description: ISmartObjectFieldMethod carries
		// the return property, input properties, parameters and filters. The three optional
		// tracked strings above sit beside it on the field itself.
		ISmartObjectFieldMethod method { get; set; }
	}
#pragma warning restore 1591


	/// <summary>
#pragma warning disable 1591
	/// </summary>
	[GenerateCode("ObjectModel/Workflow/ConfiguredSmartFields/configuredSmartFieldClasses.json")]
    [Component(LookupTypes.SmartObjectFieldFilter, null)]
	public interface ISmartObjectFieldFilter : IConfiguredSmartField
	{

		/// <summary>
		/// filterType and logicalOperator are plain strings, so this type does not restrict which
		/// values they may hold.
		/// </summary>
		string filterType { get; set; }


		/// <summary>
		/// This is the preset left property of the filter
		/// </summary>
		[TrackingReference()]
		string leftProperty { get; set; }


		/// <summary>
		/// leftProperty is a tracked string, but rightProperty is a tracked IExpression, so the two
		/// sides of the comparison have different shapes.
		/// </summary>
		string logicalOperator { get; set; }


		/// <summary>
		/// This is the preset right property of the filter
		/// </summary>
		[TrackingReference()]
		IExpression rightProperty { get; set; }
	}
#pragma warning restore 1591


	/// <summary>
#pragma warning disable 1591
	/// </summary>
	[GenerateCode("ObjectModel/Workflow/ConfiguredSmartFields/configuredSmartFieldClasses.json")]
    [Component(LookupTypes.SmartObjectFieldMethod, null)]
	public interface ISmartObjectFieldMethod : IConfiguredSmartField
	{

		/// <summary>
		/// This is the trackingId of the SmartObjectDescription that will be called
		/// </summary>
		///<pragmatype>tscoreonly</pragmatype>
		[TypeScriptOptional()]
		[TrackingReference()]
		string externalReference { get; set; }


		/// <summary>
		/// returnProperty is a single ISmartObjectFieldProperty, while inputProperties is a list of
		/// the same type. Both directions therefore share one shape: an optional tracked reference
		/// plus an optional IExpression value.
		/// </summary>
		ISmartObjectFieldProperty returnProperty { get; set; }


		List<ISmartObjectFieldProperty> inputProperties { get; set; }


		/// <summary>
		/// ISmartObjectFieldParameter has the same two members as ISmartObjectFieldProperty but is
		/// a distinct type. A method can also carry both methodFilter, an ISmartObjectFieldFilter,
		/// and filter, an ISmartObjectFieldMethodFilter, and both are optional.
		/// </summary>
		List<ISmartObjectFieldParameter> parameters { get; set; }


		///<pragmatype>tscoreonly</pragmatype>
		[TypeScriptOptional()]
		ISmartObjectFieldFilter methodFilter { get; set; }


		///<pragmatype>tscoreonly</pragmatype>
		[TypeScriptOptional()]
		ISmartObjectFieldMethodFilter filter { get; set; }
	}
#pragma warning restore 1591


	/// <summary>
#pragma warning disable 1591
	/// </summary>
	[GenerateCode("ObjectModel/Workflow/ConfiguredSmartFields/configuredSmartFieldClasses.json")]
    [Component(LookupTypes.SmartObjectFieldMethodFilter, null)]
	public interface ISmartObjectFieldMethodFilter : IValidatedComponent
	{

		/// <summary>
		/// Unlike ISmartObjectFieldFilter, this type extends IValidatedComponent. It stores a
		/// configured filter, saved UI values, list options and input mappings instead of a
		/// left/right comparison.
		/// </summary>
		string filterType { get; set; }


		IConfiguredFilter configuredFilter { get; set; }


		/// <summary>
		/// Both dictionaries here are keyed by string and carry PropertyDefinition with
		/// IsComponent=false. savedUIValues maps each key to an IExpression.
		/// </summary>
		[PropertyDefinition(IsComponent=false)]
		Dictionary<string, IExpression> savedUIValues { get; set; }


		ISmartObjectListOptions configuredListOptions { get; set; }


		/// <summary>
		/// inputMappings maps each string key to an IPropertyMapperRowValueCollection rather than
		/// to a single expression.
		/// </summary>
		[PropertyDefinition(IsComponent=false)]
		Dictionary<string, IPropertyMapperRowValueCollection> inputMappings { get; set; }
	}
#pragma warning restore 1591


	/// <summary>
#pragma warning disable 1591
	/// </summary>
	[GenerateCode("ObjectModel/Workflow/ConfiguredSmartFields/configuredSmartFieldClasses.json")]
    [Component(LookupTypes.SmartObjectFieldParameter, null)]
	public interface ISmartObjectFieldParameter : IConfiguredSmartField
	{

		///<pragmatype>tscoreonly</pragmatype>
		[TypeScriptOptional()]
		[TrackingReference()]
		string externalReference { get; set; }


		///<pragmatype>tscoreonly</pragmatype>
		[TypeScriptOptional()]
		IExpression value { get; set; }
	}
#pragma warning restore 1591


	/// <summary>
#pragma warning disable 1591
	/// </summary>
	[GenerateCode("ObjectModel/Workflow/ConfiguredSmartFields/configuredSmartFieldClasses.json")]
    [Component(LookupTypes.SmartObjectFieldProperty, null)]
	public interface ISmartObjectFieldProperty : IConfiguredSmartField
	{

		///<pragmatype>tscoreonly</pragmatype>
		[TypeScriptOptional()]
		[TrackingReference()]
		string externalReference { get; set; }


		///<pragmatype>tscoreonly</pragmatype>
		[TypeScriptOptional()]
		IExpression value { get; set; }
	}
#pragma warning restore 1591


	/// <summary>
#pragma warning disable 1591
	/// </summary>
	///<LookupBinding className="SourceCode.WebDesigner.Deployment.K2Process.SmartFields.SmartWizardFieldHandler" assemblyName="SourceCode.WebDesigner.Deployment.K2Process" />
	[GenerateCode("ObjectModel/Workflow/ConfiguredSmartFields/configuredSmartFieldClasses.json")]
    [Component(LookupTypes.SmartWizardFieldHandler, "SourceCode.WebDesigner.Deployment.K2Process.SmartFields.SmartWizardFieldHandler, SourceCode.WebDesigner.Deployment.K2Process, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d")]
	public interface ISmartWizardField : IConfiguredSmartField
	{

		/// <summary>
		/// id is the only member in this file marked RequiredProperty, and it is also a tracked
		/// reference.
		/// </summary>
		[RequiredProperty()]
		[TrackingReference()]
		string id { get; set; }
	}
#pragma warning restore 1591


	/// <summary>
#pragma warning disable 1591
	/// </summary>
	///<LookupBinding className="SourceCode.WebDesigner.Deployment.K2Process.SmartFields.TextFieldHandler" assemblyName="SourceCode.WebDesigner.Deployment.K2Process" />
	[GenerateCode("ObjectModel/Workflow/ConfiguredSmartFields/configuredSmartFieldClasses.json")]
    [Component(LookupTypes.TextFieldHandler, "SourceCode.WebDesigner.Deployment.K2Process.SmartFields.TextFieldHandler, SourceCode.WebDesigner.Deployment.K2Process, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", AuthoringTypes = new string[] {"SourceCode.Workflow.Design.ValueTypePart"})]
	public interface ITextField : IConfiguredSmartField
	{

		// text is the whole content of this field, unlike IHtmlElementField, where text sits
		// beside name, attributes and children.
		string text { get; set; }
	}
#pragma warning restore 1591


	/// <summary>
#pragma warning disable 1591
	/// </summary>
	///<LookupBinding className="SourceCode.WebDesigner.Deployment.K2Process.SmartFields.UserFieldHandler" assemblyName="SourceCode.WebDesigner.Deployment.K2Process" />
	[GenerateCode("ObjectModel/Workflow/ConfiguredSmartFields/configuredSmartFieldClasses.json")]
    [Component(LookupTypes.UserFieldHandler, "SourceCode.WebDesigner.Deployment.K2Process.SmartFields.UserFieldHandler, SourceCode.WebDesigner.Deployment.K2Process, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", AuthoringTypes = new string[] {"SourceCode.Workflow.Design.UserFieldPart"})]
	public interface IUserField : IConfiguredSmartField
	{
		///<pragmatype>tscoreonly</pragmatype>
		[TypeScriptOptional()]
		string email { get; set; }


		///<pragmatype>tscoreonly</pragmatype>
		[TypeScriptOptional()]
		string systemName { get; set; }


		///<pragmatype>tscoreonly</pragmatype>
		[TypeScriptOptional()]
		string label { get; set; }


		///<pragmatype>tscoreonly</pragmatype>
		[TypeScriptOptional()]
		string displayName { get; set; }


		///<pragmatype>tscoreonly</pragmatype>
		[TypeScriptOptional()]
		string identityType { get; set; }
	}
#pragma warning restore 1591


	/// <summary>
#pragma warning disable 1591
	/// </summary>
	///<LookupBinding className="SourceCode.WebDesigner.Deployment.K2Process.SmartFields.VotingOutcomeFieldHandler" assemblyName="SourceCode.WebDesigner.Deployment.K2Process" />
	[GenerateCode("ObjectModel/Workflow/ConfiguredSmartFields/configuredSmartFieldClasses.json")]
    [Component(LookupTypes.VotingOutcomeFieldHandler, "SourceCode.WebDesigner.Deployment.K2Process.SmartFields.VotingOutcomeFieldHandler, SourceCode.WebDesigner.Deployment.K2Process, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d")]
	public interface IVotingOutcomeField : IConfiguredSmartField
	{

		/// <summary>
		/// VotingOutcomeValues starts at 1, so the default value 0 of an unset value matches no
		/// named member.
		/// </summary>
		VotingOutcomeValues value { get; set; }
	}
#pragma warning restore 1591


	/// <summary>
#pragma warning disable 1591
	/// </summary>
	///<LookupBinding className="SourceCode.WebDesigner.Deployment.K2Process.SmartFields.WorkflowContextFieldHandler" assemblyName="SourceCode.WebDesigner.Deployment.K2Process" />
	[GenerateCode("ObjectModel/Workflow/ConfiguredSmartFields/configuredSmartFieldClasses.json")]
	[Component(LookupTypes.WorkflowContextField, "SourceCode.WebDesigner.Deployment.K2Process.SmartFields.WorkflowContextFieldHandler, SourceCode.WebDesigner.Deployment.K2Process, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", AuthoringTypes = new string[] {"SourceCode.Workflow.Design.WorkflowContextFieldPart", "SourceCode.Workflow.Design.ViewFlowUrlFieldPart", "SourceCode.Workflow.Design.SerialNoFieldPart", "SourceCode.Workflow.Design.DecoratorPart"})]
	public interface IWorkflowContextField : IConfiguredSmartField
	{
		// fieldName is the one member without TypeScriptOptional. This field's Component lists
		// four authoring types, the most of any type here, while IWorkflowItemContextField keeps
		// only the optional parentName.
		string fieldName { get; set; }


		///<pragmatype>tscoreonly</pragmatype>
		[TypeScriptOptional()]
		string parentName { get; set; }
	}
#pragma warning restore 1591


	/// <summary>
#pragma warning disable 1591
	/// </summary>
	[GenerateCode("ObjectModel/Workflow/ConfiguredSmartFields/configuredSmartFieldClasses.json")]
    [Component(LookupTypes.WorkflowContextFieldVirtual, null)]
	public interface IWorkflowItemContextField : IConfiguredSmartField
	{
		///<pragmatype>tscoreonly</pragmatype>
		[TypeScriptOptional()]
		string parentName { get; set; }
	}
#pragma warning restore 1591


	/// <summary>
#pragma warning disable 1591
	/// </summary>
	[GenerateCode("ObjectModel/Workflow/ItemProvider/WorkflowEnums.json")]
	public enum VotingOutcomeValues
	{
		/// <summary>
		/// The numbers are explicit, so reordering the members does not change the stored values.
		/// The display text is given as a key string to EnumDisplayValue.
		/// </summary>
		[EnumDisplayValue("wizard_Task_Voting_Respond_All")]
		allOutcomes = 1,

		/// <summary>
		/// A new member needs a number other than 1 or 2; reusing one would make stored values
		/// ambiguous.
		/// </summary>
		[EnumDisplayValue("wizard_Task_Voting_Respond_Only_One")]
		oneOutcomeOnly = 2,
	}
#pragma warning restore 1591
}
