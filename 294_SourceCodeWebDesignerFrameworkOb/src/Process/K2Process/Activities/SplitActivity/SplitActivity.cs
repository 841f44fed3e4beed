/*
 * Defines the split activity and its configuration as two components, each tagged with its own
 * component id. Both follow one pattern: the JSON constructor passes controller, parent and JSON
 * to its base, keeps the parent outside serialization, and copies the id from ComponentAttribute
 * into componentId, as the parameterless constructor also does. The configuration also reads a
 * doCustomLogic flag from the JSON, falling back to the property type's default when the key is
 * missing.
 */
using System;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Reflection;
using Core = SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.SmartObjects.Client;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activities.SplitActivity
{
    [Component(40007)]
    public class SplitActivity : Activity
    {
        //This property really shouldn't exist, but we need it because of the way we were deserializing the way we were deserializing.  
        [JsonIgnore]
        public object parent { get; set; }

        public SplitActivity()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both branches leave componentId set from the attribute; a null jsonObject still reaches
        /// the base constructor first.
        /// </summary>
        public SplitActivity(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            //Get component attribute id
            if (jsonObject != null)
            {
                ComponentAttribute componentAttribute = GetType().GetCustomAttribute<ComponentAttribute>();
                if (componentAttribute != null)
                {
                    this.componentId = componentAttribute.ComponentId;
                }

            }
            //initialize properties and properties collections
            else
            {
                InitializeComponent();
            }

        }

        #region Methods
        private void InitializeComponent()
        {
            //Get component attribute id
            ComponentAttribute componentAttribute = GetType().GetCustomAttribute<ComponentAttribute>();
            if (componentAttribute != null)
            {
                this.componentId = componentAttribute.ComponentId;
            }
        }

        private object GetDefaultValue(string propName)
        {
            System.Type type = this.GetType().GetProperty(propName).PropertyType;
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            return null;
        }
        #endregion
    }

    /// <summary>
    /// Carries an id distinct from SplitActivity's, so the reflection lookup yields a different
    /// componentId for each type.
    /// </summary>
    [Component(40008)]
    public class SplitActivityConfiguration : ActivityConfiguration
    {
        /// <summary>
        /// Set only by the JSON constructor; the parameterless constructor leaves it false.
        /// </summary>
        public bool doCustomLogic { get; set; }
        //This property really shouldn't exist, but we need it because of the way we were deserializing the way we were deserializing.  
        [JsonIgnore]
        public object parent { get; set; }

        public SplitActivityConfiguration()
        {
            InitializeComponent();
        }

        public SplitActivityConfiguration(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            //Get component attribute id
            if (jsonObject != null)
            {

                // On a dynamic JObject a missing key reads as null, so
                // GetDefaultValue("doCustomLogic") supplies false for this bool property; a
                // present token is converted to bool at run time on assignment.
                doCustomLogic = (((dynamic)jsonObject).doCustomLogic != null) ? ((dynamic)jsonObject).doCustomLogic : GetDefaultValue("doCustomLogic");

                ComponentAttribute componentAttribute = GetType().GetCustomAttribute<ComponentAttribute>();
                if (componentAttribute != null)
                {
                    this.componentId = componentAttribute.ComponentId;
                }

            }
            //initialize properties and properties collections
            else
            {
                InitializeComponent();
            }

        }

        #region Methods
        private void InitializeComponent()
        {
            //Get component attribute id
            ComponentAttribute componentAttribute = GetType().GetCustomAttribute<ComponentAttribute>();
            if (componentAttribute != null)
            {
                this.componentId = componentAttribute.ComponentId;
            }
        }

        /// <summary>
        /// Looks the property up by name on the runtime type; for a value type such as bool it
        /// builds the zero value, otherwise it returns null.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            System.Type type = this.GetType().GetProperty(propName).PropertyType;
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            return null;
        }
        #endregion
    }
}
