/*
 * Item hands the controller, parent and JSON to ItemBase first, and then keeps the parent in a
 * property marked JsonIgnore so that Json.NET skips it when serializing.
 */
#define CODE_ANALYSIS

using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using System;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.ItemProvider
{
	[Component(-1)]
	public class Item : ItemBase<Item, DefaultItemTypes>
	{
        [JsonIgnore]
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "parent")]
        public Object parent
        {
            get;
            set;
        }

		public Item()
		{
			this.InitializeComponent();
		}

		/// <param name="controller"></param>
		/// <param name="parent"></param>
		/// <param name="jsonObject"></param>
		public Item(ComponentController controller, Object parent, JObject jsonObject)
			: base(controller, parent, jsonObject)
		{
            // This is set only after the base constructor has run, so code inside that constructor
            // still sees this property as null.
            this.parent = parent;
			if (jsonObject == null)
			{
				this.InitializeComponent();
			}
		}

		private void InitializeComponent()
		{
		}

		/// <summary>
		/// This uses reflection to return the zero value for a value-type property, such as 0 for
		/// int, or null for reference types.
		/// </summary>
		private Object GetDefaultValue(string propName)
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
