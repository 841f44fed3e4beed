/*
 * Models a process configuration as a validated component with no serialized properties of its
 * own. Construction passes controller, parent and JSON to the base and keeps the parent in a
 * JsonIgnore property.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using System;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process
{
    [ComponentAttribute(-2)]
    public class Configuration : ValidatedComponent
    {

        #region Constructors

        public Configuration()
        {
            InitializeComponent();
        }

        public Configuration(ComponentController controller, object parent, JObject jsonObject)
           : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            //Only initialize if JSON object sent down
            if (jsonObject == null)
            { 
                InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
            
        }
        #endregion

        #region Private Methods

        private object GetDefaultValue(string propName)
        {
            var type = this.GetType().GetProperty(propName).PropertyType;

            // Value types give their zero-initialized instance (a bool property gives false); any
            // other type gives null.
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }

            return null;
        }

        #endregion
        
        #region Parents

        [JsonIgnore]
        public object parent { get; set; }

        #endregion
    }
}
