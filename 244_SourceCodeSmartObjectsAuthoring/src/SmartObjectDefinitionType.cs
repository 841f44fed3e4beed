using System;
using SourceCode.Framework;

namespace SourceCode.SmartObjects.Authoring
{
	/// <summary>
	/// Defines the type of object defintion and therefore its usage.
	/// </summary>
	public enum SmartObjectDefinitionType
	{
		/// <summary>
		/// Represents a user type of Smart Object which will be visible in the SmartObject environment.
		/// </summary>
		User,
		/// <summary>
		/// Represents a lookup type of Smart Object that will be used for lookup purposes by the User Smart Object for e.g. lookup fields.
		/// </summary>
		LookUp,
		/// <summary>
		/// Represents a system type of Smart Object that will be used for internal system operations not visible in the SmartObject environment.
		/// </summary>
		System,
		/// <summary>
		/// Represents a composite type of Smart Object
		/// </summary>
		Composite,
		/// <summary>
		/// Represents an out of the box report
		/// </summary>
		OutOfBoxReport,
		/// <summary>
		/// Represents support for custom Smart object types
		/// </summary>
		None,
		/// <summary>
		/// Represents support for internal (hidden) Smart object types
		/// </summary>
		Internal,
		/// <summary>
		/// Represents the Workflow Analytics Smart Object type
		/// </summary>
		WorkflowAnalytics,
		Xml,
	}
}
