/*
 * Numbers the script and style includes that a control can request, starting at None. The members
 * after None take no explicit values, so each one equals its position: jQueryMouseWheel is 1,
 * AnimationNotify is 12 and ClientCss is 13. Inserting or reordering members shifts every later
 * number, which matters wherever these values are stored or compared as integers.
 */
namespace SourceCode.Forms.Controls.Web.ControlPack
{
	#region Public Enum

	/// <summary>
	/// Scripts not registered by the framework, which need to be entered in
	/// the constructor must be passed in here.
	/// </summary>
	public enum IncludeType : int
	{
		/// <summary>
		/// Used when you need to declare situations with no includes.
		/// </summary>
		None = 0,

		/// <summary>
		/// jQuery Mouse Wheel support
		/// </summary>
		/// <remarks>http://plugins.jquery.com/mousewheel/</remarks>
		jQueryMouseWheel,

		/// <summary>
		/// SimpleBar jQuery plugin
		/// </summary>
		SimpleBar,

		/// <summary>
		/// KendoUI
		/// </summary>
		/// <remarks>https://github.com/kendo-labs/kendo-components</remarks>
		KendoUI,

		/// <summary>
		/// Velocity
		/// </summary>
		Velocity,

		/// <summary>
		/// Tree Utility script for binding data to a Tree
		/// </summary>
		TreeUtil,

		/// <summary>
		/// Event Utility script for jQuery
		/// </summary>
		EventUtil106,

		/// <summary>
		/// Data Source configuration script
		/// </summary>
		DataSourceConfig,

		/// <summary>
		/// Multi Data Source Event Helper script
		/// </summary>
		MultiDataSourceEventHelper,

		/// <summary>
		/// Settings Utility script for Runtime and Interaction settings
		/// </summary>
		SettingsUtil,

		/// <summary>
		/// SearchBar (SearchBar.js)
		/// </summary>
		SearchBar,

		/// <summary>
		/// UserProfileLoader.js
		/// </summary>
		UserProfileLoader,

		/// <summary>
		/// AnimationNotify.js
		/// </summary>
		AnimationNotify,

		/// <summary>
		/// The kinds of a control pack's own includes, which it names in its ClientScript, ClientCss and
		/// ClientResources attributes: stylesheets, scripts, JSON, templates, its widget, and the scripts of its
		/// property and control regions
		/// </summary>
		ClientCss,
		/// <summary>
		/// The count continues from ClientCss at 13 and ends with Controls at 24.
		/// </summary>
		Css,
		Style,
		ControlPackKendoCss,
		JavaScript,
		KendoUIScript,
		ControlRegionScripts,
		Widget,
		Json,
		Template,
		Properties,
		Controls
	}

	#endregion Public Enum
}
