/*
 * Declares item shapes for the workflow item provider. The data field, forms and inline function
 * items each extend IItemBase, passing their own interface as the first type argument and an
 * item-type enum as the second. IDataFieldItem uses DataFieldTypes, while the other two use
 * WorkflowContextBrowserItemTypes. IInlineParameter has no base type and describes one argument of
 * an inline function item.
 */
using System.Collections.Generic;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.ItemProvider;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;
using SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process;
namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.ItemProvider
{
	/// <summary>
#pragma warning disable 1591
	/// </summary>
	[GenerateCode("ObjectModel/Workflow/ItemProvider/itemProviderWorkflowClasses.json")]
	[GetterBinding("dataFieldReference", "title", TypeScriptTypes.@string, null, IsPropertyReference=true, TypeScriptOptional=false, TypeScriptSetter=true)]
	public interface IDataFieldItem : IItemBase<IDataFieldItem, DataFieldTypes>
	{

		/// <summary>
		/// dataFieldReference is tracked and is also named as a string in the type-level
		/// GetterBinding, so renaming it means updating that attribute too.
		/// </summary>
		[TrackingReference()]
		string dataFieldReference { get; set; }


		///<pragmatype>tscoreonly</pragmatype>
		[TypeScriptOptional()]
		string parentName { get; set; }
	}
#pragma warning restore 1591


	/// <summary>
#pragma warning disable 1591
	/// </summary>
	[GenerateCode("ObjectModel/Workflow/ItemProvider/itemProviderWorkflowClasses.json")]
	public interface IFormsItem : IItemBase<IFormsItem, WorkflowContextBrowserItemTypes>
	{

		/// <summary>
		/// formGuid and smoGuid are strings, not Guid values, so this type does not check their
		/// format.
		/// </summary>
		string formGuid { get; set; }


		string smoGuid { get; set; }
	}
#pragma warning restore 1591


	/// <summary>
#pragma warning disable 1591
	/// </summary>
	[GenerateCode("ObjectModel/Workflow/ItemProvider/itemProviderWorkflowClasses.json")]
	public interface IInlineFunctionItem : IItemBase<IInlineFunctionItem, WorkflowContextBrowserItemTypes>
	{
		/// <summary>
		/// This has the same assemblyId, className and methodReturnType members as
		/// IInlineFunctionField. Here, though, parameters are IInlineParameter rather than
		/// IInlineFunctionParameter, and their configuredValue is a string instead of an
		/// IExpression.
		/// </summary>
		List<IInlineParameter> parameters { get; set; }


		int assemblyId { get; set; }


		string className { get; set; }


		string methodReturnType { get; set; }


		string description { get; set; }
	}
#pragma warning restore 1591


	/// <summary>
#pragma warning disable 1591
	/// </summary>
	[GenerateCode("ObjectModel/Workflow/ItemProvider/itemProviderWorkflowClasses.json")]
	public interface IInlineParameter
	{

		string title { get; set; }


		/// <summary>
		/// type reuses WorkflowContextBrowserItemTypes, the same enum that IFormsItem and
		/// IInlineFunctionItem pass to IItemBase. EnumLookupBinding refers to displayType only by
		/// string.
		/// </summary>
		[EnumLookupBinding("displayType")]
		WorkflowContextBrowserItemTypes type { get; set; }


		string parameterType { get; set; }


		///<pragmatype>tscoreonly</pragmatype>
		[TypeScriptOptional()]
		string configuredValue { get; set; }
	}
#pragma warning restore 1591
}
