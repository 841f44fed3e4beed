/*
 * Wraps a list of SmartObjectResultItem entries for a configured SmartObject result. The JSON
 * constructor asks the ComponentController to build the list from the resultItems token, and the
 * parameterless path creates an empty collection instead.
 */
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using Newtonsoft.Json.Linq;
using System;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartObjectResult
{
	[Component(-1)]
	public class SmartObjectResultItems
	{
        public SmartObjectResultItems()
        {
            InitializeComponent();
        }

        public SmartObjectResultItems(ComponentController controller, object parent, JObject jsonObject)
        {
            if (jsonObject != null)
            {
                // The list is created with this instance as its owner, and the early return skips
                // InitializeComponent so the parsed list is not replaced.
                this.resultItems = controller.CreateVariantList<SmartObjectResultItem>(this, ((dynamic)jsonObject).resultItems);

                return;
            }

            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.resultItems = new VariantListCollection<SmartObjectResultItem>();
        }

        /// <summary>
        /// For the collection-typed property this returns null, because that property is a
        /// reference type.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            var type = GetType()
                .GetProperty(propName)
                .PropertyType;

            return type.IsValueType
                ? Activator.CreateInstance(type)
                : null;
        }
        public VariantListCollection<SmartObjectResultItem> resultItems { get; set; }
	}
}
