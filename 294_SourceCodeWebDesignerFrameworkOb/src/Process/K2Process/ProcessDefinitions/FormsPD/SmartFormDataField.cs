/*
 * Declares a data field component with no state of its own. Neither constructor changes the
 * object. The JSON constructor ignores its controller, parent and JSON arguments.
 */
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.ProcessDefinitions.FormsPD
{
    [Component(0)]
    public class SmartFormDataField
    {
        public SmartFormDataField()
        {
            InitializeComponent();
        }

        public SmartFormDataField(ComponentController controller, object parent, JObject jsonObject)
        {
            // Only the null case calls InitializeComponent. That method is empty, so a non-null
            // JSON object produces the same result.
            if (jsonObject == null)
            {
                InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
        }

        private object GetDefaultValue(string propName)
        {
            // Value types yield their default instance and others yield null. A name with no
            // matching public property makes this line throw.
            var pt = this.GetType().GetProperty(propName).PropertyType;
            if (pt.IsValueType)
                return System.Activator.CreateInstance(pt);
            else
                return null;
        }
    }
}
