/*
 * Holds a SmartObject method grouping's system name and title, filled from a JSON object when one
 * is given, with each absent field falling back to its property type's default.
 */
using System;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow;
using SourceCode.SmartObjects.Client;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider
{
    [Component(0)]
    public class SmartObjectMethodGrouping
    {
        public SmartObjectMethodGrouping() { InitializeComponent(); }
        public SmartObjectMethodGrouping(ComponentController controller, object parent, JObject jsonObject)
        {
            if (jsonObject != null)
            {
                dynamic json = jsonObject;
                // The cast converts the JSON token to a string, so {"title":"Orders"} yields title
                // "Orders" and leaves sysName null.
                this.sysName = (string)((json.sysName != null) ? json.sysName : GetDefaultValue("sysName"));
                this.title = (string)((json.title != null) ? json.title : GetDefaultValue("title"));
            }
            else
            {
                // With no JSON, both properties keep their initial null.
                InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
        }

        /// <summary>
        /// Finds the property by reflection and returns a new default instance for value types,
        /// otherwise null; a name matching no public property throws NullReferenceException.
        /// </summary>
        private System.Object GetDefaultValue(string propName)
        {
            var propertyType = this.GetType().GetProperty(propName).PropertyType;
            if (propertyType.IsValueType)
            {
                return Activator.CreateInstance(propertyType);
            }
            else
            {
                return null;
            }
        }

        public string sysName
        {
            get;
            set;
        }

        public string title
        {
            get;
            set;
        }
    }
}
