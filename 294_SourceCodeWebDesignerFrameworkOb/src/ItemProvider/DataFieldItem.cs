/*
 * Models a data field reference as a designer component item that is built either empty or from a
 * JSON object. The JSON constructor passes the controller, parent and JSON to ItemBase and keeps
 * the parent locally. It then copies dataFieldReference and parentName from the JSON, using
 * GetDefaultValue when a key is absent.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ItemProvider;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using System.ComponentModel;
using static SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.DataFieldTypes;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider
{
    [Component]
    public class DataFieldItem : ItemBase<DataFieldItem, DataFieldTypes>
    {
        /// <summary>
        /// Ignored by the JSON serializer, so the parent link exists only in memory.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }
        #region Constructor

        public DataFieldItem() => InitializeComponent();

        public DataFieldItem(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject != null)
            {
                // When the JSON has no dataFieldReference key, GetDefaultValue supplies the
                // fallback, and for a string property that fallback is null.
                var pdv = ((dynamic)jsonObject).dataFieldReference != null ? ((dynamic)jsonObject).dataFieldReference : GetDefaultValue(nameof(dataFieldReference));
                this.dataFieldReference = pdv;
                var pdv1 = ((dynamic)jsonObject).parentName != null ? ((dynamic)jsonObject).parentName : GetDefaultValue(nameof(parentName));
                this.parentName = pdv1;
            }
            else InitializeComponent();
        }
        #endregion

        #region Components
        private void InitializeComponent()
        {
        }

        #endregion

        #region Helper Methods

        private object GetDefaultValue(string propName)
        {
            // Looks the property up by name through reflection, and callers pass nameof so the
            // name always matches a real property. A value type such as int would yield a fresh
            // default of 0, and any reference type yields null.
            var type = GetType().GetProperty(propName).PropertyType;

            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }

            return null;
        }

        #endregion
        public string dataFieldReference { get; set; }
        public string parentName { get; set; }
    }
}
