namespace SourceCode.Forms.Utilities
{
	using System.ComponentModel;

	/// <summary>
	/// Enumerates the performance category which should be recorded.
	/// These values must line up with sourcecode.framework/utilities/PerformanceCategory.cs
	/// </summary>
	/// <Note>
	/// Do not modify the values or change the order.
	/// </Note>
	public enum PerformanceCategory
	{
		/// <summary>
		/// The type of forms being hosted.
		/// </summary>
		[DescriptionAttribute("The type of forms being hosted.")]
		FormsRuntimeWeb = 0,

		/// <summary>
		/// The total number of client connections.
		/// </summary>
		[DescriptionAttribute("The total number of client connections.")]
		FormsRuntimeWebClient = 1,

		/// <summary>
		/// The type of forms being generated.
		/// </summary>
		[DescriptionAttribute("The type of forms being generated.")]
		FormsDesignerWeb = 2,

		/// <summary>
		/// The total number of designer connections.
		/// </summary>
		[DescriptionAttribute("The total number of designer connections.")]
		FormsDesignerWebClient = 3,

		/// <summary>
		/// The performance category which refers to performance counters in the forms client
		/// </summary>
		[DescriptionAttribute("The performance category which refers to performance counters in the forms client.")]
		FormsClient = 4,

		/// <summary>
		/// The performance category which refers to performance counters in the forms manager
		/// </summary>
		[DescriptionAttribute("The performance category which refers to performance counters in the forms manager.")]
		FormsManager = 5,

		/// <summary>
		/// The performance category which refers to performance counters in the forms client server
		/// </summary>
		[DescriptionAttribute("The performance category which refers to performance counters in the forms client server.")]
		FormsClientServer = 6,

		/// <summary>
		/// The performance category which refers to performance counters in the forms management server
		/// </summary>
		[DescriptionAttribute("The performance category which refers to performance counters in the forms management server.")]
		FormsManagementServer = 7
	}
}
