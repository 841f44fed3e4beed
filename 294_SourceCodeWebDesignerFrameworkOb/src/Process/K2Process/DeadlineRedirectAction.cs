/*
 * Holds a workflow deadline's list of destination expressions as a designer component. The list is
 * built empty by the parameterless constructor or when no JSON is given; otherwise the controller
 * builds it from the JSON "destinations" value. A reflection helper returns the default value for
 * any named property of the runtime type.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;


namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process
{

    [Component(-1)]
    public class DeadlineRedirectAction : ValidatedComponent
    {

        /// <summary>
        /// JsonIgnore keeps the back-reference to the owning object out of Newtonsoft
        /// serialization.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        #region Constructors

        public DeadlineRedirectAction()
        {
            InitializeComponent();
        }

        public DeadlineRedirectAction(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            if (jsonObject != null)
            {

                // The dynamic access reads the "destinations" member of the JSON. The controller
                // then turns it into a typed expression list owned by this component.
                destinations = controller.CreateVariantList<Expression>(this, ((dynamic)jsonObject).destinations);
            }
            else
            {

                // Null JSON still yields an empty collection rather than null.
                InitializeComponent();
            }
        }

        void InitializeComponent()
        {
            destinations = new VariantListCollection<Expression>();
        }
        #endregion
        #region Methods

        private object GetDefaultValue(string propName)
        {
            // The lookup uses the runtime type, so subclass properties resolve. For an int
            // property this returns 0, and for a collection property it returns null.
            Type propType = this.GetType().GetProperty(propName).PropertyType;
            // Check that we're dealing with value types.
            if (propType.IsValueType)
            {
                // Dealing with a default instance of a value type.
                return Activator.CreateInstance(propType);
            }
            else
            {
                // Reference type, return null.
                return null;
            }
        }
        #endregion
        #region Properties

        public VariantListCollection<Expression> destinations { get; set; }

        #endregion
    }
}
