using System.Collections.Generic;
using SourceCode.Forms.Controls.Web.Shared;

namespace SourceCode.Forms.Controls.Web.SDK
{
	/// <summary>
	/// Extends IControl with a way to list the control's bundles.
	/// </summary>
	public interface IBundleControl : IControl
	{
		/// <summary>
		/// Get a list of the current bundles for this control.
		/// </summary>
		/// <returns>A list of BundleInfo objects containing information about the control.</returns>
		IEnumerable<BundleInfo> GetBundleList();
	}
}
