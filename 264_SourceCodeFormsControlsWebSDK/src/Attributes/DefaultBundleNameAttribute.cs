using System;

namespace SourceCode.Forms.Controls.Web.SDK.Attributes
{
	/// <summary>
	/// The bundle a control type's scripts and stylesheets join when their own attributes name none.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class DefaultBundleNameAttribute : Attribute
	{
		public DefaultBundleNameAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}
}
