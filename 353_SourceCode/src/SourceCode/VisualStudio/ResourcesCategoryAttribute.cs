using System;
using System.ComponentModel;

namespace SourceCode.VisualStudio
{
	/// <summary>
	/// A property grid category read from the package's string resources; a missing resource shows the key.
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	internal sealed class ResourcesCategoryAttribute : CategoryAttribute
	{
		public ResourcesCategoryAttribute(string category)
			: base(category)
		{
		}

		protected override string GetLocalizedString(string value)
		{
			return SR.GetString(value) ?? value;
		}
	}
}
