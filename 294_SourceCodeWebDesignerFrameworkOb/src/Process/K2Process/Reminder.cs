/*
 * Models a process reminder that holds a list of deadlines and a flag to suppress email. Built
 * from JSON, it reads both values through the controller and dynamic access; built without JSON,
 * it starts with an empty deadline list.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process
{
    /// <summary>
    /// Process > Reminder
    /// </summary>
    [Component(-2)]
    public class Reminder : ValidatedComponent
    {
        #region properties
        public VariantListCollection<Deadline> deadlines { get; set; }
        public bool dontSendEmail { get; set; }
        [JsonIgnore]
        public object parent { get; set; }
        #endregion
        #region Constructors
        public Reminder()
        {
            InitializeComponent();
        }

        public Reminder(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            
            this.parent = parent;
            if (jsonObject != null)
            {
                // The controller builds the deadline list from the JSON deadlines value, and this
                // reminder is passed in with it.
                deadlines = controller.CreateVariantList<Deadline>(this, ((dynamic)jsonObject).deadlines);
                // A missing dontSendEmail falls back to GetDefaultValue, which gives false for
                // this bool property.
                dontSendEmail = ((dynamic)jsonObject).dontSendEmail != null ? ((dynamic)jsonObject).dontSendEmail : GetDefaultValue("dontSendEmail");
            }
            else
            {
                InitializeComponent();
            }
            
        }
        #endregion
        

        private void InitializeComponent()
        {
            deadlines = new VariantListCollection<Deadline>();
           
        }

        /// <summary>
        /// Looks up the named property's type by reflection; value types get the instance Activator
        /// creates, and reference types get null.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            var t = this.GetType().GetProperty(propName).PropertyType;
            if (t.IsValueType)
            {
                return System.Activator.CreateInstance(t);
            }
            else
            {
                return null;
            }
        }
    }
}
