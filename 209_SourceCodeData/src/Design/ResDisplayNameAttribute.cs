using System;
using System.ComponentModel;

using SourceCode.Data.Properties;

namespace SourceCode.Data.Design
{
	/// <summary>
	/// Display name read from the resource of the given key the first time it is asked for.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event)]
	internal sealed class ResDisplayNameAttribute : DisplayNameAttribute
	{
		private Boolean _replaced;

		public ResDisplayNameAttribute(String displayName)
			: base(displayName)
		{
		}

		public override String DisplayName
		{
			get
			{
				if (!this._replaced)
				{
					this._replaced = true;
					base.DisplayNameValue = Resources.ResourceManager.GetString(base.DisplayName, Resources.Culture);
				}
				return base.DisplayName;
			}
		}
	}
}
