using System;

namespace SourceCode.Forms.Controls.Web.SDK.Attributes
{
	/// <summary>
	/// Names an embedded stylesheet of a control type, the scope it registers in, its place in the bundle and the bundle
	/// it joins (the control's default bundle when none is named).
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class ClientCssAttribute : Attribute
	{
		[Flags]
		public enum Scopes
		{
			Runtime = 1,
			DesignTime = 2,
			Design = DesignTime,
			Preview = 4,
			Control = 8,
			Server = 16,
			Workspace = 32
		}

		public ClientCssAttribute(string fullResourceName)
		{
			FullResourceName = fullResourceName;
		}

		public ClientCssAttribute(string fullResourceName, Scopes scope)
			: this(fullResourceName)
		{
			Scope = scope;
		}

		public ClientCssAttribute(string path, Scopes scope, int order, string bundleName)
			: this(path, scope)
		{
			Order = order;
			BundleName = bundleName;
		}

		public string FullResourceName { get; private set; }

		public Scopes Scope { get; set; }

		public int Order { get; set; }

		public string BundleName { get; set; }
	}
}
