using System;

namespace SourceCode.Forms.Controls.Web.Shared.Attributes
{
	/// <summary>
	/// Describes, on an assembly of web artifacts, its handler pages, the packages it depends on and the addresses it
	/// calls across domains.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly)]
	public class WebAttribute : Attribute
	{
		public string[] Handlers { get; set; }

		public string[] Dependancies { get; set; }

		public string[] CrossDomainURLS { get; set; }
	}
}
