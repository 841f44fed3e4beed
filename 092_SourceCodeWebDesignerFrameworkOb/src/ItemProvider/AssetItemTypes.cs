/*
 * Numbers asset item kinds from 1, each from the previous member plus one: category is 1, form 2,
 * deployedWorkflow 3.
 */
using System.Diagnostics.CodeAnalysis;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.ItemProvider
{
	public enum AssetItemTypes
	{
		/// <summary>
		/// The attributes only silence the code-analysis casing rule CA1709 and leave the values
		/// unchanged.
		/// </summary>
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "category")]
		category = 1,

		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "form")]
		form = category + 1,

		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "deployed")]
		deployedWorkflow = form + 1
	}
}
