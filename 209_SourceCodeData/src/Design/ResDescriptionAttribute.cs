using System;
using System.ComponentModel;

using SourceCode.Data.Properties;

namespace SourceCode.Data.Design
{
	/// <summary>
	/// Description read from the resource of the given key the first time it is asked for.
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	internal sealed class ResDescriptionAttribute : DescriptionAttribute
	{
		private Boolean _replaced;

		public ResDescriptionAttribute(String description)
			: base(description)
		{
		}

		public override String Description
		{
			get
			{
				if (!this._replaced)
				{
					this._replaced = true;
					base.DescriptionValue = Resources.ResourceManager.GetString(base.Description, Resources.Culture);
				}
				return base.Description;
			}
		}
	}
}
