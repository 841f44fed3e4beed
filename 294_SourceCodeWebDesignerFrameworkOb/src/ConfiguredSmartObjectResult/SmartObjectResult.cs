/*
 * Holds a configured SmartObject result, made of a target control name and a list of result items,
 * built either empty or from a JSON object through a component controller.
 */
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using System;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartObjectResult
{
    [Component]
    public class SmartObjectResult
    {
        public string targetControl { get; set; }
        public VariantListCollection<SmartObjectResultItems> resultItems { get; set; }

        public SmartObjectResult()
        {
            InitializeComponent();
        }

        public SmartObjectResult(ComponentController controller, object parent, JObject jsonObject)
        {
            if (jsonObject != null)
            {
                // A missing or null targetControl falls back to the property type's default, and
                // since string is a reference type that default is null.
                targetControl = ((dynamic)jsonObject).targetControl != null ? ((dynamic)jsonObject).targetControl : GetDefaultValue(nameof(targetControl));
                resultItems = controller.CreateVariantList<SmartObjectResultItems>(this, ((dynamic)jsonObject).resultItems);
            }
            else
            {
                // Without JSON the item list still starts as an empty collection, as in the
                // parameterless constructor.
                InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
            resultItems = new VariantListCollection<SmartObjectResultItems>();
        }

        /// <summary>
        /// Finds the property by name through reflection and returns a new default instance for
        /// value types (for example 0 for int) and null for reference types.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            var type = GetType().GetProperty(propName).PropertyType;

            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }

            return null;
        }
    }
}
