/*
 * Holds a user expression, an integer userType and a list of permission strings, and is built
 * either empty or from a JSON object. With JSON, the user expression is looked up by id through
 * the controller and reused if the controller returns a positive id, otherwise built fresh. A
 * missing userType falls back to 0 and missing permissions to an empty list. Both construction
 * paths set componentId from the Component attribute on the runtime type.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Reflection;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SmartWizard
{
    [SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment.Component(componentId: 60016)]
    public class SecurityControlValueCollection : SourceCode.WebDesigner.Framework.ObjectModel.Core.Model.ValidatedComponent
    {

        /// <summary>
        /// Hides the base parent and keeps it out of JSON serialization; the JSON constructor sets
        /// it and also passes parent to the base.
        /// </summary>
        [JsonIgnore]
        public new object parent { get; set; }

        public SecurityControlValueCollection() : base()
        {
            InitializeComponent();
        }

        public SecurityControlValueCollection(SourceCode.WebDesigner.Framework.ObjectModel.Core.ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject != null)
            {
                // user
                int user_ref = controller.GetComponentId(((dynamic)jsonObject).user, typeof(SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression));
                // A positive id makes GetObject return the instance the controller tracks; zero or
                // below builds a new Expression from the JSON fragment with this object as its
                // parent.
                if (user_ref > 0)
                {
                    this.user = controller.GetObject<SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression>(this, ((dynamic)jsonObject).user, user_ref);
                }
                else
                {
                    this.user = new Framework.ObjectModel.Core.ConfiguredSmartFields.Expression(controller, this, ((dynamic)jsonObject).user);
                }

                // userType
                this.userType = ((dynamic)jsonObject).userType != null ? ((dynamic)jsonObject).userType : GetDefaultValue("userType");

                // permissions
                this.permissions = ((dynamic)jsonObject).permissions != null ? ((JArray)((dynamic)jsonObject).permissions).ToObject<List<string>>() : new List<string>();


                // The id comes from the Component attribute on the runtime type, 60016 for this
                // class, not from the JSON.
                SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment.ComponentAttribute attrComponent = this.GetType().GetCustomAttribute<SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment.ComponentAttribute>();
                if (attrComponent != null)
                {
                    base.componentId = attrComponent.ComponentId;
                }
            }
            else
            {
                // Without JSON the object gets the same empty defaults as the parameterless
                // constructor.
                InitializeComponent();
            }

        }

        /// <summary>
        /// Leaves neither user nor permissions null, so callers can read them without null checks;
        /// userType keeps the int default 0.
        /// </summary>
        private void InitializeComponent()
        {


            // settings for the control
            this.user = new SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression();
            this.permissions = new List<string>();


            SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment.ComponentAttribute attrComponent = this.GetType().GetCustomAttribute<SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment.ComponentAttribute>();
            if (attrComponent != null)
            {
                base.componentId = attrComponent.ComponentId;
            }
        }

        /// <summary>
        /// Returns a boxed zero for value-type properties (0 for the int userType) and null for
        /// reference types; propName must name a public property.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            var prop = this.GetType().GetProperty(propName);
            Type t = prop.PropertyType;
            if (t.IsValueType)
            {
                return System.Activator.CreateInstance(t);
            }
            else
            {
                return null;
            }
        }

       
        public SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression user { get; set; }
        

        public int userType { get; set; }
        

        public List<string> permissions { get; set; }
    }
}
