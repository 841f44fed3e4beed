/*
 * Models a component holding an id, subject, version and a list of field mappings, built either
 * empty or from a JSON object. Both construction paths set componentId from the ComponentAttribute
 * on the runtime type. JSON values that are absent fall back to their property type's default
 * through GetDefaultValue.
 */
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SetDataFields;
using System;
using System.ComponentModel;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.EventPlatform
{
    [Component(90002)]
    public class Data : ValidatedComponent
    {
        /// <summary>
        /// A link to the parent (Workflow) of this object
        /// </summary>
        [JsonIgnore]
        public dynamic parent { get; set; }

        public Data():base()
        {
            InitializeComponent();
        }

        public Data(ComponentController controller, dynamic parent, JObject jsonObject)
			: base(controller, (object)parent, jsonObject)
        {
			this.parent = parent;
			
			if (jsonObject != null)
			{
				// A missing JSON property reads as null, so each scalar falls back to its type
				// default: null for id and subject.
				this.id = (((dynamic)jsonObject).id != null) ? ((dynamic)jsonObject).id : GetDefaultValue("id");
				this.subject = (((dynamic)jsonObject).subject != null) ? ((dynamic)jsonObject).subject : GetDefaultValue("subject");
				// With no version in the JSON, GetDefaultValue("version") creates a default int,
				// so version becomes 0.
				this.version = (((dynamic)jsonObject).version != null) ? ((dynamic)jsonObject).version : GetDefaultValue("version");
				// The controller builds the mapping list from the JSON fields array, with this
				// object passed as owner.
				this.fields = controller.CreateVariantList<SetDataFieldMapping>(this, ((dynamic)jsonObject).fields);
				
				//Set the Id of the object to the GUID/Template defined in the component attribute
				var attr = base.GetType().GetCustomAttribute(typeof(ComponentAttribute), true) as ComponentAttribute;
				// The JSON branch skips InitializeComponent, so componentId has to be set here as
				// well.
				if (attr != null) this.componentId = attr.ComponentId;
			}
			else
			{
				// A null JSON object gives the same state as the parameterless constructor.
				InitializeComponent();
			}

        }
		
		private void InitializeComponent()
		{
			//Initialize Collections
			this.fields = new VariantListCollection<SetDataFieldMapping>();

			//Set the Id of the object to the GUID/Template defined in the component attribute
			var attr = base.GetType().GetCustomAttribute(typeof(ComponentAttribute), true) as ComponentAttribute;
			if (attr != null) this.componentId = attr.ComponentId;
		}

		private dynamic GetDefaultValue(string propName)
		{
			// propName must name a public property, since GetProperty otherwise returns null and
			// reading PropertyType throws.
			System.Type propType = this.GetType().GetProperty(propName).PropertyType;
            if (propType.IsValueType)
            {
                return Activator.CreateInstance(propType);
            }
			return null;
		}

        public string id { get; set; }
        public string subject { get; set; }
        public int version { get; set; }
        public VariantListCollection<SetDataFieldMapping> fields { get; set; }
    }
}
