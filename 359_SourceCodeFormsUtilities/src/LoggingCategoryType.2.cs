namespace SourceCode.Forms.Utilities
{
	using System.Diagnostics;

	/// <summary>
	/// Indicates the category of information being traced.
	/// </summary>
	/// <Note>
	/// Individual logging settings (when overriding the global logging settings) do not allow values greater than 100 for this value to be filtered.
	/// Do not modify the values or change the order.
	/// </Note>
	public enum LoggingCategoryType
	{
		/// <summary>
		/// General application tracing events are written to this category.
		/// </summary>
		[DebuggerDisplayAttribute("Application")]
		Application = 0,

		/// <summary>
		/// Tracing events related to WCF requests are written to this category.
		/// </summary>
		[DebuggerDisplayAttribute("Request")]
		Request = 1,

		/// <summary>
		/// Tracing events containing exceptions that were handled and logged out are written to this category.
		/// </summary>
		[DebuggerDisplayAttribute("Error")]
		Error = 2,

		/// <summary>
		/// Events related to administration or configuration of the platform are written to this category.
		/// </summary>
		[DebuggerDisplayAttribute("Administration")]
		Administration = 3,

		/// <summary>
		/// Events related to administration are written to the AppStudio runtime log.
		/// </summary>
		[DebuggerDisplayAttribute("AppStudio")]
		AppStudio = 4,

		/// <summary>
		/// Events related to administration are written to the AppDesigner log.
		/// </summary>
		[DebuggerDisplayAttribute("AppDesigner")]
		AppDesigner = 5,

		/// <summary>
		/// Events related to administration are written to the AppRuntime log.
		/// </summary>
		[DebuggerDisplayAttribute("AppRuntime")]
		AppRuntime = 6,

		/// <summary>
		/// Events related to the form designer are written to this category.
		/// </summary>
		[DebuggerDisplayAttribute("FormDesigner")]
		FormDesigner = 7,

		/// <summary>
		/// Events related to the form runtime are written to this category.
		/// </summary>
		[DebuggerDisplayAttribute("FormRuntime")]
		FormRuntime = 8,

		/// <summary>
		/// Events related to the rule designer are written to this category.
		/// </summary>
		[DebuggerDisplayAttribute("RuleDesigner")]
		RuleDesigner = 9,

		/// <summary>
		/// Events related to the SmartObject designer are written to this category.
		/// </summary>
		[DebuggerDisplayAttribute("SODesigner")]
		SODesigner = 10,

		/// <summary>
		/// Events related to the view designer are written to this category.
		/// </summary>
		[DebuggerDisplayAttribute("ViewDesigner")]
		ViewDesigner,

		/// <summary>
		/// Events originating from the various Categories Client Service services are written to this category.
		/// </summary>
		[DebuggerDisplayAttribute("Categories")]
		Categories,

		/// <summary>
		/// Events relating to performance counters.
		/// </summary>
		[DebuggerDisplayAttribute("Performance")]
		Performance,

		/// <summary>
		/// Events relating to the summary performance counters.
		/// </summary>
		[DebuggerDisplayAttribute("PerformanceSummary")]
		PerformanceSummary,

		/// <summary>
		/// Events related to caching.
		/// </summary>
		[DebuggerDisplayAttribute("Caching")]
		Caching,

		/// <summary>
		/// Events related to security.
		/// </summary>
		[DebuggerDisplayAttribute("Security")]
		Security,

		/// <summary>
		/// Events related to combined resources.
		/// </summary>
		[DebuggerDisplayAttribute("CombinedResources")]
		CombinedResources,

		/// <summary>
		/// Events related to bundling of resources.
		/// </summary>
		[DebuggerDisplayAttribute("Bundling")]
		Bundling,

		/// <summary>
		/// Events related to logging of freebase form runtime files.
		/// </summary>
		[DebuggerDisplayAttribute("FormRuntimeFile")]
		FormRuntimeFile,

		/// <summary>
		/// Events related to conversion of less to css.
		/// </summary>
		[DebuggerDisplayAttribute("LessConversion")]
		LessConversion,

		/// <summary>
		/// Events related to file watcher changes.
		/// </summary>
		[DebuggerDisplayAttribute("FileWatcher")]
		FileWatcher,

		/// <summary>
		/// Events related to style profile designer
		/// </summary>
		[DebuggerDisplayAttribute("StyleProfileDesigner")]
		StyleProfileDesigner,
	}
}
