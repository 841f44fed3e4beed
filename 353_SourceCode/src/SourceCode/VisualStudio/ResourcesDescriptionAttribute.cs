using System;
using System.ComponentModel;

namespace SourceCode.VisualStudio
{
	/// <summary>
	/// A property grid description read from the package's string resources; a missing resource shows the key.
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	internal sealed class ResourcesDescriptionAttribute : DescriptionAttribute
	{
		private bool replaced;

		public ResourcesDescriptionAttribute(string description)
			: base(description)
		{
		}

		public override string Description
		{
			get
			{
				if (!replaced)
				{
					replaced = true;
					DescriptionValue = SR.GetString(base.Description) ?? base.Description;
				}
				return base.Description;
			}
		}
	}
}
