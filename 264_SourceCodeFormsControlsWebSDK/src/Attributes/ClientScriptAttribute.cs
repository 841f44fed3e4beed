using System;

namespace SourceCode.Forms.Controls.Web.SDK.Attributes
{
	/// <summary>
	/// Names an embedded script of a control type, the scope it registers in, its place in the bundle and the bundle it
	/// joins (the control's default bundle when none is named).
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class ClientScriptAttribute : Attribute
	{
		[Flags]
		public enum Scopes
		{
			Runtime = 1,
			DesignTime = 2,
			Design = DesignTime,
			Both = Runtime | DesignTime,
			Control = 4,
			Server = 8,
			All = Both | Control | Server
		}

		public ClientScriptAttribute(string fullResourceName)
		{
			FullResourceName = fullResourceName;
		}

		public ClientScriptAttribute(string fullResourceName, Scopes scope)
			: this(fullResourceName)
		{
			Scope = scope;
		}

		public string FullResourceName { get; private set; }

		public Scopes Scope { get; set; }

		public int Order { get; set; }

		public string BundleName { get; set; }
	}
}
