using System;
using System.ComponentModel;

using SourceCode.Data.Properties;

namespace SourceCode.Data.Design
{
	/// <summary>
	/// Category whose text is the resource of the given key, so the property grid groups by the localized name.
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	internal sealed class ResCategoryAttribute : CategoryAttribute
	{
		public ResCategoryAttribute(String category)
			: base(category)
		{
		}

		protected override String GetLocalizedString(String value)
		{
			return Resources.ResourceManager.GetString(value, Resources.Culture);
		}
	}
}
