/*
 * Two component classes build a smart wizard runtime model from JSON. SmartWizardRuntime holds a
 * list of SmartWizardRuntimeStep items, and SmartWizardRuntimeStep reads id, name and target. Each
 * class has a parameterless constructor and a (controller, parent, JObject) constructor. When the
 * JSON is null, that constructor does what the parameterless one does. Each sets componentId from
 * the Component attribute on its runtime type.
 */
using System;
using System.Reflection;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using System.ComponentModel;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.Runtime
{
    #region SmartWizardRuntime

    [Component(60022)]
    public class SmartWizardRuntime : ValidatedComponent
    {


        #region ComponentProperties

        public VariantListCollection<SmartWizardRuntimeStep> steps { get; set; }

        #endregion

        #region IgnoreProperties

        /// <summary>
        /// The back-reference is excluded from serialization, so writing a parent does not also
        /// write the parent it points back to.
        /// </summary>
        [JsonIgnore]
        public dynamic parent { get; set; }

        #endregion

        #region ComponentConstructors

        public SmartWizardRuntime()
        {
            InitializeComponent();
        }

        public SmartWizardRuntime(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            if (jsonObject != null)
            {
                // The controller builds the step list from the JSON "steps" member and passes this
                // object as the steps' parent.
                steps = controller.CreateVariantList<SmartWizardRuntimeStep>(this, ((dynamic)jsonObject).steps);

            

                // Copies the id from the Component attribute (60022 for this class). If a type has
                // no attribute, componentId keeps whatever value the base set.
                ComponentAttribute componentAttribute = GetType().GetCustomAttribute<ComponentAttribute>();
                if (componentAttribute != null)
                {
                    componentId = componentAttribute.ComponentId;
                }
            }
            else
            {
                // Null JSON gives an empty, non-null step list, the same as the parameterless
                // constructor.
                InitializeComponent();
            }
        }

        #endregion

        #region ComponentMethods

        private void InitializeComponent()
        {
            steps = new VariantListCollection<SmartWizardRuntimeStep>();

            ComponentAttribute componentAttribute = GetType().GetCustomAttribute<ComponentAttribute>();
            if (componentAttribute != null)
            {
                componentId = componentAttribute.ComponentId;
            }
        }

        /// <summary>
        /// Returns a zeroed instance for value types and null otherwise: "id" (int) gives 0 and
        /// "name" (string) gives null. An unknown property name throws, because GetProperty returns
        /// null.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            Type propType = GetType().GetProperty(propName).PropertyType;

            if (propType.IsValueType)
                return Activator.CreateInstance(propType);

            return null;
        }

        #endregion
    }

    #endregion
    #region SmartWizardRuntimeStep

    [Component(60023)]
    public class SmartWizardRuntimeStep : ValidatedComponent
    {


        #region ComponentProperties

        public int id { get; set; }

        public string name { get; set; }

        public string target { get; set; }

        #endregion

        #region IgnoreProperties

        [JsonIgnore]
        public dynamic parent { get; set; }

        #endregion

        #region ComponentConstructors

        public SmartWizardRuntimeStep()
        {
            InitializeComponent();
        }

        public SmartWizardRuntimeStep(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            if (jsonObject != null)
            {
                // Absent JSON members fall back to the type default. A missing id becomes 0, and a
                // missing name or target becomes null.
                id = ((dynamic)jsonObject).id != null ? ((dynamic)jsonObject).id : GetDefaultValue("id");
                name = ((dynamic)jsonObject).name != null ? ((dynamic)jsonObject).name : GetDefaultValue("name");
                target = ((dynamic)jsonObject).target != null ? ((dynamic)jsonObject).target : GetDefaultValue("target");

                

                ComponentAttribute componentAttribute = GetType().GetCustomAttribute<ComponentAttribute>();
                if (componentAttribute != null)
                {
                    componentId = componentAttribute.ComponentId;
                }
            }
            else
            {
                InitializeComponent();
            }
        }

        #endregion

        #region ComponentMethods

        /// <summary>
        /// Only componentId is set here; id, name and target keep their language defaults.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentAttribute componentAttribute = GetType().GetCustomAttribute<ComponentAttribute>();
            if (componentAttribute != null)
            {
                componentId = componentAttribute.ComponentId;
            }
        }

        private object GetDefaultValue(string propName)
        {
            Type propType = GetType().GetProperty(propName).PropertyType;

            if (propType.IsValueType)
                return Activator.CreateInstance(propType);

            return null;
        }

        #endregion
    }


    #endregion
}
