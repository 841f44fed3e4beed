/*
 * Builds a named workflow artefact that holds a UI object and a configuration object, whose types
 * are chosen by the caller. The parameterless constructor creates both objects empty. The
 * controller constructor keeps the parent and builds each object from its JSON key through the
 * controller. It falls back to new instances when a key or the whole JSON is null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using System;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process
{
    [Component(-2)]
    public class Artefact<IConfigurationType, IUIType> 
        :NamedObject
        where IConfigurationType : class, new()
        where IUIType : class, new()
    {
        
        /// <summary>
        /// Kept out of JSON serialization, so the parent is only set in code.
        /// </summary>
        [JsonIgnore]
        public dynamic parent { get; set; }





        public IUIType ui { get; set; }
        public IConfigurationType configuration { get; set; }


        public Artefact()
        {
            InitializeComponent();
        }


        public Artefact(ComponentController controller, dynamic parent, JObject jsonObject) 
            : base(controller, (object)parent, jsonObject)
        {
            this.parent = parent;

            if (jsonObject != null) //if the object has json then we should set it
            {
                // Each key is checked on its own: JSON with only "ui" gets a controller-built ui
                // and a fresh configuration.
                ui = ((dynamic)jsonObject).ui != null ? controller.GetObject<IUIType>(this, ((dynamic)jsonObject).ui) : new IUIType();
                configuration = ((dynamic)jsonObject).configuration != null ? controller.GetObject<IConfigurationType>(this, ((dynamic)jsonObject).configuration): new IConfigurationType();
            }
            else
                InitializeComponent();

        }

        #region Private MEthods

        private void InitializeComponent(){
            ui = new IUIType();
            configuration = new IConfigurationType();
        }

        /// <summary>
        /// Uses reflection on the property's type: a value type such as int yields 0, a reference
        /// type yields null.
        /// </summary>
        private dynamic GetDefaultValue(string propName)
        {
            Type t = this.GetType().GetProperty(propName).PropertyType;
            if (t.IsValueType)
                return Activator.CreateInstance(t);
            else
                return null;
        }

        #endregion
    }
}
