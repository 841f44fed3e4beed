/*
 * Defines a designer item that holds a directive name. When constructed from a JSON object it
 * reads directiveName from it, falling back to the property type's default; without JSON it runs
 * an empty initializer.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ItemProvider;
using System;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider
{
    [Component]
    public class RulesDesignerItem : ItemBase<RulesDesignerItem, RulesDesignerItemTypes>
    {
        /// <summary>
        /// Kept out of JSON serialization.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        #region Properties
        public string directiveName { get; set; }
        #endregion Properties

        public RulesDesignerItem()
        {
            InitializeComponent();
        }

        public RulesDesignerItem(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject != null)
            {
                // If the JSON lacks directiveName or it is null, GetDefaultValue yields null,
                // because string is a reference type.
                directiveName = ((dynamic)jsonObject).directiveName != null ? ((dynamic)jsonObject).directiveName : GetDefaultValue("directiveName");
            }
            else
            {
                InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
        }

        /// <summary>
        /// propName must name a public property of this type. Value types get a new zeroed
        /// instance, for example 0 for int; reference types get null.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            System.Type type = GetType();
            System.Reflection.PropertyInfo info = type.GetProperty(propName);
            System.Type propType = info.PropertyType;

            if (propType.IsValueType)
                return Activator.CreateInstance(propType);

            return null;
        }
    }
}
