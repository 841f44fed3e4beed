using System;

namespace SourceCode.Forms.Controls.Web.SDK.Attributes
{
	/// <summary>
	/// Names an embedded JSON resource of a control type and the scope it registers in.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class ClientResourcesAttribute : Attribute
	{
		[Flags]
		public enum Scopes
		{
			Runtime = 1,
			DesignTime = 2,
			Both = Runtime | DesignTime
		}

		public ClientResourcesAttribute(string fullResourceName)
		{
			FullResourceName = fullResourceName;
		}

		public string FullResourceName { get; private set; }

		public Scopes Scope { get; set; }
	}
}
