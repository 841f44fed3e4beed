using System;

namespace SourceCode.Workflow.Authoring
{
	/// <summary>
	/// PartTypes that can exist in a K2fieldPart collecton 
	/// </summary>
	public enum PartType
	{
		/// <summary>
		/// ValueType is 0, so an unset PartType reads as ValueType.
		/// </summary>
		ValueType = 0,
		ProcessDataField = 1,
		ActivityDataField = 2,
		ActivityXmlField = 3,
		ProcessXmlField = 4,
		Constant = 5,
	}
}
