/*
 * Describes the result of a SmartObject call as nested lists. An ISmartObjectResult holds a list
 * of ISmartObjectResultItems, and each of those holds a list of ISmartObjectResultItem entries
 * with a name, a value and a returnControl. None of the three interfaces has a base type, and
 * targetControl is the only member marked TypeScriptOptional.
 */
using System.Collections.Generic;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;
namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.ConfiguredSmartObjectResult
{
	/// <summary>
#pragma warning disable 1591
	/// </summary>
	[GenerateCode("ObjectModel/Workflow/ItemProvider/itemProviderWorkflowClasses.json")]
	public interface ISmartObjectResult
	{

		[TypeScriptOptional()]
		string targetControl { get; set; }


		List<ISmartObjectResultItems> resultItems { get; set; }
	}
#pragma warning restore 1591

	/// <summary>
#pragma warning disable 1591
	/// </summary>
	[GenerateCode("ObjectModel/Workflow/ItemProvider/itemProviderWorkflowClasses.json")]
	public interface ISmartObjectResultItem
	{

		string name { get; set; }


		/// <summary>
		/// value is a string, so any typed result is carried as text on each item.
		/// </summary>
		string value { get; set; }


		string returnControl { get; set; }
	}
#pragma warning restore 1591


	/// <summary>
#pragma warning disable 1591
	/// </summary>
	[GenerateCode("ObjectModel/Workflow/ItemProvider/itemProviderWorkflowClasses.json")]
	public interface ISmartObjectResultItems
	{

		List<ISmartObjectResultItem> resultItems { get; set; }
	}
#pragma warning restore 1591
}
