using System;

namespace SourceCode.Forms.Controls.Web.SDK.Attributes
{
	/// <summary>
	/// The embedded resource definition (XML) that lists the files ControlResourceHandler deploys for a type.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class ResourceDefinitionAttribute : Attribute
	{
		public ResourceDefinitionAttribute(string definitionResource)
		{
			DefinitionResource = definitionResource;
		}

		public string DefinitionResource { get; private set; }
	}
}
