/*
 * Defines the choices for finding and using a template, numbered from 0 in declaration order.
 */
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SourceCode.Forms.Controls.Web
{
	#region Public Enum

	/// <summary>
	/// Behaviour of the template that is usually loaded.
	/// </summary>
	public enum TemplateBehaviour
	{
		/// <summary>
		/// Attempt to get the template from the theme first and then control or generic
		/// </summary>
		Default,

		/// <summary>
		/// Don't load the control or generic templates
		/// </summary>
		ThemeControl,

		/// <summary>
		/// Don't load the theme or generic template
		/// </summary>
		Control,

		/// <summary>
		/// Don't load the control template
		/// </summary>
		ThemeGeneric,

		/// <summary>
		/// Don't load the theme template
		/// </summary>
		Generic,

		/// <summary>
		/// The control packs' own behaviours: they say how the control uses the template's markup (merged into the
		/// control's, shared by all steps, taken as raw HTML, or as an option), and are found as Default is.
		/// </summary>
		MergeControl,
		/// <summary>
		/// Counted on from MergeControl at 5, so Shared is 6, UseRawHtml is 7 and Option is 8;
		/// reordering the members changes these values.
		/// </summary>
		Shared,
		UseRawHtml,
		Option
	}

	#endregion Public Enum
}
