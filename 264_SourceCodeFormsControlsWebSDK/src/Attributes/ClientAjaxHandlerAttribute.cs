using System;

namespace SourceCode.Forms.Controls.Web.SDK.Attributes
{
	/// <summary>
	/// The virtual path under which ControlsAjaxModule routes requests to the handler it decorates.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class ClientAjaxHandlerAttribute : Attribute
	{
		public ClientAjaxHandlerAttribute(string virtualPath)
		{
			VirtualPath = virtualPath;
		}

		public string VirtualPath { get; private set; }
	}
}
