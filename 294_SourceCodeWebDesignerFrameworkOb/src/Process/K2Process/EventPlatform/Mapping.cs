using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using System;
using System.Reflection;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.EventPlatform;


namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.EventPlatform
{
    /// <summary>
    /// A wrapper for Mapping.Data. <br/>
    /// Preferably use this instead of Mapping.Data.
    /// </summary>
    [Component(90003)]
    public class Mapping : ValidatedComponent
    {
        #region Fields

        /// <summary>
        /// Kept out of serialization, since the parent holds this mapping and writing it back would
        /// loop.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        #endregion    

        public Data data { get; set; }

        #region Constructors

        /// <summary>
        /// Creates a new instance of a <see cref="Mapping"/> object.
        /// </summary>
        public Mapping()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Creates a new instance of a <see cref="Mapping"/> object.
        /// </summary>
        public Mapping(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject )
        {
            this.parent = parent;
            if (jsonObject != null)
            {
                dynamic json = jsonObject;
                // A positive id means a Data with this JSON is already known to the controller, so
                // the shared instance is fetched; zero or less builds a new Data owned by this
                // mapping.
                int dataId = controller.GetComponentId(json.data, typeof(Data));
                if (dataId > 0)
                {
                    data = controller.GetObject<Data>(this, json.data, dataId);

                }
                else
                {
                    data = new Data(controller, this, json.data);
                }
                // The type number comes from the [Component] attribute on the runtime type, so a
                // subclass carrying its own attribute gets its own number.
                ComponentAttribute attr = this.GetType().GetCustomAttribute<SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment.ComponentAttribute>();
                if (attr != null)
                {
                    componentId = attr.ComponentId;
                }
            }
            else
            {
                // A null JSON object falls back to the same empty state as the parameterless
                // constructor.
                InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
            data = new Data();

            ComponentAttribute attr = this.GetType().GetCustomAttribute<SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment.ComponentAttribute>();
            if (attr != null)
            {
                componentId = attr.ComponentId;
            }
        }

        // Return the default value of the type in parameter.
        // This can be used to get the default value of a type param.
        private object GetDefaultValue(string propName)
        {
            // Returns the zero value for value types and null for reference types; throws if
            // propName is not a public property.
            Type type = this.GetType().GetProperty(propName).PropertyType;

            // Get the default value.
            if (type.IsValueType)
                return Activator.CreateInstance(type);
            return null;
        }
        #endregion

        #region Methods

        #endregion
    }
}
