/*
 * Lists the value types a workflow data field can hold; each member but Path carries a
 * DescriptionAttribute that points at a resource key instead of fixed text.
 */
using System;
using SourceCode.Framework;
using System.Resources;

namespace SourceCode.Workflow.Authoring
{
	/// <summary>
	/// Members take implicit values from Boolean = 0 to Path = 9, so inserting one shifts every
	/// later number.
	/// </summary>
	public enum DataTypes
	{
		/// <summary>
		/// The arguments are the resource base name, a key of the form DataTypes_ plus the member
		/// name, and this enum's type.
		/// </summary>
		[DescriptionAttribute("SourceCode.Workflow.Properties.Resources", "DataTypes_Boolean", typeof(DataTypes))]
		Boolean,
		[DescriptionAttribute("SourceCode.Workflow.Properties.Resources", "DataTypes_Date", typeof(DataTypes))]
		Date,
		[DescriptionAttribute("SourceCode.Workflow.Properties.Resources", "DataTypes_Decimal", typeof(DataTypes))]
		Decimal,
		[DescriptionAttribute("SourceCode.Workflow.Properties.Resources", "DataTypes_Double", typeof(DataTypes))]
		Double,
		[DescriptionAttribute("SourceCode.Workflow.Properties.Resources", "DataTypes_Integer", typeof(DataTypes))]
		Integer,
		[DescriptionAttribute("SourceCode.Workflow.Properties.Resources", "DataTypes_Long", typeof(DataTypes))]
		Long,
		[DescriptionAttribute("SourceCode.Workflow.Properties.Resources", "DataTypes_String", typeof(DataTypes))]
		String,
		[DescriptionAttribute("SourceCode.Workflow.Properties.Resources", "DataTypes_Binary", typeof(DataTypes))]
		Binary,
		[DescriptionAttribute("SourceCode.Workflow.Properties.Resources", "DataTypes_Memo", typeof(DataTypes))]
		Memo,
		// A data field that holds a file path, wrapped as a mail attachment like a binary one.
		Path,
	}
}
