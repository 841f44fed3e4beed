using System;
using System.Resources;
using System.ComponentModel;

namespace SourceCode.Framework
{
	/// <summary>
	/// The CategoryAttribute object represents the class used to categorize the
	/// properties of a component, the actions of a component, and the events of
	/// a component. The CategoryAttribute class supports localization by looking up
	/// category strings in a resource file.
	/// </summary>
	public sealed class CategoryAttribute : System.ComponentModel.CategoryAttribute
	{
		private string resourceName;
		private System.Resources.ResourceManager resourceManager;

		/// <summary>
		/// Instantiates an instance of the CategoryAttributre class with resource info.
		/// </summary>
		public CategoryAttribute(string resourceBaseName, string resourceName, Type type) : base(resourceName)
		{
			this.resourceName = resourceName;
			// The resources are looked up in the assembly of the given type, so that type must
			// live in the assembly that holds the resource file named by resourceBaseName.
			this.resourceManager = new ResourceManager(resourceBaseName, type.Assembly);
		}

		/// <summary>
		/// Override GetLocalizedString to return a localized string.
		/// </summary>
		protected override string GetLocalizedString(string value)
		{
			// The base class calls this once with the name passed to base(resourceName). If no
			// resource is found, the raw name is shown as the category.
			string localizedString = resourceManager.GetString(value);
			if (localizedString == null)
				localizedString = value;
			return localizedString;
		}
	}


	/// <summary>
	/// The DescriptionAttribute class is used to represent the description of a component
	/// for the design environment. The DescriptionAttribute class supports localization
	/// by looking up attribute strings in a resource file.
	/// </summary>
	public sealed class DescriptionAttribute : System.ComponentModel.DescriptionAttribute
	{
		private string resourceName;
		private ResourceManager resourceManager;

		/// <summary>
		/// Instantiates an instance of the DescriptionAttribute class with resource info.
		/// </summary>
		public DescriptionAttribute (string resourceBaseName, string resourceName, Type type)
		{
			// The base constructor gets no text, so Description is always computed by the override
			// below.
			this.resourceName = resourceName;
			this.resourceManager = new ResourceManager(resourceBaseName, type.Assembly);
		}

		/// <summary>
		/// Override Description to return a localized string.
		/// </summary>
		public override string Description
		{
			get 
			{
				// The lookup runs on every read and uses the current UI culture. If the key is
				// missing, the resource name itself is returned.
				string localizedString = resourceManager.GetString(resourceName);
				if (localizedString == null)
					localizedString = resourceName;
				return localizedString;
			}
		}
	}

	/// <summary>
	/// The DisplayNameAttribute class is used to represent the display name of an item.
	/// The DisplayNameAttribute class supports localization by looking up attribute strings
	/// in a resource file.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property |
		AttributeTargets.Parameter, Inherited=false, AllowMultiple=false)]
		//AttributeUsage is used to specify the set of program elements that are valid for this attribute. 
		//Inherited is set to false to state that an attribute, so marked, cannot be inherited by subclasses. 
		//AllowMultiple is set to false to state that an attribute, so marked, is prohibited more than once per program element.

	public sealed class DisplayNameAttribute : System.ComponentModel.DisplayNameAttribute
	{
		private string resourceName;
		private ResourceManager resourceManager;

		/// <summary>
		/// Instantiates an instance of the DisplayNameAttribute class with resource info.
		/// </summary>
		public DisplayNameAttribute(string resourceBaseName, string resourceName, Type type)
		{
			this.resourceName = resourceName;
			this.resourceManager = new ResourceManager(resourceBaseName, type.Assembly);
		}

		/// <summary>
		/// Override DisplayName to return a localized string.
		/// </summary>
		public override string DisplayName
		{
			get 
			{
				// Same fallback as the description: a missing key shows the resource name as the
				// display name.
				string localizedString = resourceManager.GetString(resourceName);
				if (localizedString == null)
					localizedString = resourceName;
				return localizedString;
			}
		}
	}
}
