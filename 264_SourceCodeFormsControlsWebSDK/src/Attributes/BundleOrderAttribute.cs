using System;

namespace SourceCode.Forms.Controls.Web.SDK.Attributes
{
	/// <summary>
	/// States that the bundle BundleName loads after the bundle LoadsAfter (read by BundleOrdering).
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = true)]
	public class BundleOrderAttribute : Attribute
	{
		public string BundleName { get; set; }

		public string LoadsAfter { get; set; }
	}
}
