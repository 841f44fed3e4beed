using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using System;
using System.ComponentModel;
using System.Linq;
using SourceCode.SmartObjects.Client;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider
{
    /// <summary>
    /// ToolboxWorkflowLogicalShapeItem class used to deserialize the object coming from the
    /// workflow designer.
    /// </summary>
    [Component(0)]
    public class ToolboxWorkflowLogicalShapeItem : ToolboxItem<ToolboxWorkflowLogicalShapeItem>
    {
        /// <summary>
        /// This is a reference to the parent object, which should be the parent toolbox category.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }
        public ToolboxWorkflowLogicalShapeItem()
        {
            InitializeComponent();
   
        }
        public ToolboxWorkflowLogicalShapeItem(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject != null)
            {
                // A property missing from the JSON reads as null through dynamic access, so only
                // missing names fall back to the default here. Any value that is present is
                // converted to string at runtime by the dynamic binder.
                this.templateName =  (((dynamic)jsonObject).templateName != null) ? ((dynamic)jsonObject).templateName : GetDefaultValue("templateName");
                // A missing uniqueIdentifier becomes 0, the int default, rather than null, which
                // an int cannot hold.
                this.uniqueIdentifier =  (((dynamic)jsonObject).uniqueIdentifier != null ) ? ((dynamic)jsonObject).uniqueIdentifier : GetDefaultValue("uniqueIdentifier");
            }
            else
                InitializeComponent();
        }

        private void InitializeComponent()
        {
        }

        /// <summary>
        /// Returns the type's default for a value-type property (0 for int) and null for anything
        /// else.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            // GetProperty matches names case-sensitively, and a name with no matching public
            // property returns null and throws at the next line.
            Type type = this.GetType();
            
            if (type.GetProperty(propName).PropertyType.IsValueType)
                return Activator.CreateInstance(type.GetProperty(propName).PropertyType);

            return null;
        }
        /// <summary>
        /// String. Template name of the file to copy from the activity models.  This information should be returned in the toolbox item.
        /// </summary>
        public string templateName { get; set; }
        /// <summary>
        /// Integer. Id of the WorkFlow Item.  This should be set to "0".  This information should be returned in the toolbox item.
        /// </summary>
        public int uniqueIdentifier { get; set; }
    }
}
