using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using System;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process
{
    [Component(-2)]
    public class ArtefactNode<IConfigurationType, IUIType, IChildType> : Artefact<IConfigurationType, IUIType> where IConfigurationType : class, new() where IUIType : class, new() where IChildType : class, new()
    {
        /// <summary>
        /// Excluded from serialization so the saved JSON does not carry a reference back to the
        /// parent.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public dynamic parent { get; set; }

        /// <summary>
        /// Do not use this constructor.
        /// </summary>
        public ArtefactNode()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Should be used by all processes that extend this class.
        /// Creates the VariantList of IChildType items from the json children.
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="parent"></param>
        /// <param name="jsonObject"></param>
        public ArtefactNode(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject != null)
            {
                // The children list is built from the "children" property of the JSON through
                // dynamic binding, so a missing property reaches CreateVariantList as null rather
                // than failing at compile time.
                children = controller.CreateVariantList<IChildType>(this, ((dynamic)jsonObject).children);
            }
            else
            {
                // With no JSON, children still gets an empty list, so callers never see a null
                // collection from either constructor.
                this.InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
            children = new VariantListCollection<IChildType>();
        }

        private object GetDefaultValue(String propName)
        {
            // GetProperty returns null for an unknown name, so PropertyType then throws.
            Type enlistedType = this.GetType().GetProperty(propName).PropertyType;
            // Value types get their zero-initialized default, for example 0 for int; reference
            // types get null.
            if (enlistedType.IsValueType)
            {
                return Activator.CreateInstance(enlistedType);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// An array of Child types.
        /// </summary>
        public VariantListCollection<IChildType> children { get; set; }
    }
}
