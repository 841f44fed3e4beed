/*
 * Holds an environment id, plugin id, category id and hash, left empty or filled from a JSON
 * object through dynamic member access. Any key missing from the JSON falls back to its property
 * type's default via reflection. The define keeps the SuppressMessage attributes in the build,
 * since that attribute only applies when CODE_ANALYSIS is defined.
 */
#define CODE_ANALYSIS

using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using System;
using System.Diagnostics.CodeAnalysis;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.ItemProvider
{
	[Component(-1)]
	public class CategoryHash
	{
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "environment")]
		public int environmentId
		{
			get;
			set;
		}

		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "plugin")]
		public int pluginId
		{
			get;
			set;
		}

		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "category")]
		public string categoryId
		{
			get;
			set;
		}

		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "hash")]
		public int hash
		{
			get;
			set;
		}

		public CategoryHash()
		{
			this.InitializeComponent();
		}

		/// <param name="controller"></param>
		/// <param name="parent"></param>
		/// <param name="jsonObject"></param>
		public CategoryHash(ComponentController controller, Object parent, JObject jsonObject)
		{
			if (jsonObject != null)
			{
				dynamic json = jsonObject;
				// An absent key reads as null through dynamic access and so takes the default,
				// while a present token goes through the explicit cast; for example, JSON 7 gives
				// environmentId 7, and a missing key gives 0.
				environmentId = (int)(json.environmentId != null ? json.environmentId : GetDefaultValue("environmentId"));
				pluginId = (int)(json.pluginId != null ? json.pluginId : GetDefaultValue("pluginId"));
				categoryId = (string)(json.categoryId != null ? json.categoryId : GetDefaultValue("categoryId"));
				hash = (int)(json.hash != null ? json.hash : GetDefaultValue("hash"));
			}
			else
			{
				this.InitializeComponent();
			}
		}

		private void InitializeComponent()
		{
		}

		/// <summary>
		/// The name must match a public property on the runtime type; value types yield their zero
		/// value, so int gives 0, and the string property gives null.
		/// </summary>
		private  Object GetDefaultValue(string propName)
		{
			Type type = GetType().GetProperty(propName).PropertyType;
			if (type.IsValueType)
			{
				return Activator.CreateInstance(type);
			}
			else
				return null;
		}
	}
}
