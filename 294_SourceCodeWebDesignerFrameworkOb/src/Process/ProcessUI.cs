/*
 * Holds a process element's canvas position (top, left), built either empty or from a JSON object
 * that is also passed to the base component. Each coordinate comes from the matching JSON field,
 * or from its property type's default when the field is absent.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process
{
    [Component(-2)]
    public class ProcessUI: ValidatedComponent
    {
        /// <summary>
        /// parent - the default container that holds this component.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        public int top { get; set; }

        public int left { get; set; }

        public ProcessUI() 
        { 
            InitializeComponent();                        
        }

        public ProcessUI(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject != null)
            {
                // A missing "top" field reads as null under dynamic access, so the fallback yields
                // 0 for this int property; a present value is converted to int at runtime.
                this.top = ((dynamic)jsonObject).top != null ? ((dynamic)jsonObject).top : GetDefaultValue("top");
                this.left = ((dynamic)jsonObject).left != null ? ((dynamic)jsonObject).left : GetDefaultValue("left");
            }
            else
            {
                // InitializeComponent is empty, so top and left stay 0 here.
                InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
            
        }

        /// <summary>
        /// propName must name a public property; for value types such as int, CreateInstance
        /// returns their zero value, e.g. 0.
        /// </summary>
        private dynamic GetDefaultValue(string propName)
        {
            Type t = this.GetType().GetProperty(propName).PropertyType;
            if (t.IsValueType)
            {
                return Activator.CreateInstance(t);
            }
            return null;
        }
    }
}
