/*
 * Workflow toolbox item built either empty or from JSON. With JSON, it passes controller, parent
 * and JSON to the base class, keeps the parent, and reads section, using a type-based default when
 * the key is absent.
 */
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ItemProvider;
using System;
using System.ComponentModel;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider
{
    [Component()]
    public class ToolboxItem<IImplementation> : ItemBase<IImplementation, WorkflowToolboxItemTypes>
        where IImplementation : class, new()
    {
        /// <summary>
        /// JsonIgnore keeps this parent reference out of Json.NET serialization.
        /// </summary>
        [JsonIgnore()]
        public object parent { get; set; }

        public ToolboxItem()
        {
            InitializeComponent();
        }

        public ToolboxItem(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            // We are initializing with an object graph of some sort
            if (jsonObject != null)
            {
                // A missing key reads as null, so section falls back to GetDefaultValue, which
                // yields null because string is a reference type.
                this.section = (((dynamic)jsonObject).section != null ? ((dynamic)jsonObject).section : GetDefaultValue("section"));
                // Returning here skips InitializeComponent, so it runs only when no JSON was
                // given.
                return;
            }

            // Put any defaults for configuration used by the component
            this.InitializeComponent();
        }

        private void InitializeComponent()
        {
        }

        public string section { get; set; }

        private object GetDefaultValue(string propName)
        {
            var t = GetType().GetProperty(propName).PropertyType;
            // Value types get a default instance, such as 0 for int; reference types get null.
            if (t.IsValueType)
            {
                return Activator.CreateInstance(t);
            }
            return null;
        }
    }
}
