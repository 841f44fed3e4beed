/*
 * Models a named process definition that is built either empty or from a JSON object passed in by
 * a ComponentController. When JSON is given, it copies the folio string from it and keeps a
 * reference to the container it was created under.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process
{
    [Component(-2)]
    public class K2ProcessDefinition : NamedObject
    {
        /// <summary>
        /// Json.NET skips this property, so the container reference is not written out with this
        /// object.
        /// </summary>
        [JsonIgnore()]
        public object parent { get; set; }
        public K2ProcessDefinition()
        {
            this.InitializeComponent();
        }
        public K2ProcessDefinition(ComponentController controller, object parent, JObject jsonObject)
                :
                base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if ((jsonObject != null))
            {
                // A JSON object without a folio member gets GetDefaultValue's result instead,
                // which is null because folio is a string.
                this.folio = ((string)(((dynamic)jsonObject).folio != null ? ((dynamic)jsonObject).folio : GetDefaultValue(nameof(this.folio))));
            }
            else
            {
                this.InitializeComponent();
            }
        }
        private void InitializeComponent()
        {
        }
        public string folio{ get; set; }
        /// <summary>
        /// Looks up the property's type by reflection on the runtime class. It returns a zeroed
        /// instance for value types, for example 0 for an int, and null for reference types.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            var propType = this.GetType().GetProperty(propName).PropertyType;
            if (propType.IsValueType)
            {
                return System.Activator.CreateInstance(propType);
            }
            else
            {
                return null;
            }
        }
    }
}
