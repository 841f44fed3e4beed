using System;

namespace SourceCode.Forms.Controls.Web.SDK.Attributes
{
	/// <summary>
	/// The embedded control type definition (XML) of a control; on a type, that type implements it.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = true)]
	public class ControlTypeDefinitionAttribute : Attribute
	{
		public ControlTypeDefinitionAttribute(string definitionResource)
		{
			DefinitionResource = definitionResource;
		}

		public string DefinitionResource { get; private set; }

		public Type ImplemenationType { get; set; }
	}
}
