namespace SourceCode.Forms.Utilities
{
	using System.ComponentModel;

	/// <summary>
	/// Enumerates the performance counter which should be recorded and which are set for the category.
	/// These values must line up with sourcecode.framework/utilities/PerformanceOperation.cs
	/// </summary>
	/// <Note>
	/// Do not modify the values or change the order.
	/// </Note>
	public enum PerformanceOperation
	{
		/// <summary>
		/// Record the initialization of a runtime web client.
		/// </summary>
		[DescriptionAttribute("Record the initialization of a runtime web client.")]
		RuntimeWebClientInitialize = 0,

		/// <summary>
		/// Record the execution of a SmartObject.
		/// </summary>
		[DescriptionAttribute("Record the execution of a SmartObject.")]
		RuntimeSmartObjectExecution = 1,

		/// <summary>
		/// Record how long Ajax requests take.
		/// </summary>
		[DescriptionAttribute("Record how long Ajax requests take.")]
		DesignerAppStudioAJAXCall = 2
	}
}
