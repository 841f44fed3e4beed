/*
 * Holds a form state's id, name and makeDefault flag, built from a JSON object. The JSON
 * constructor reads each field through dynamic member access and calls GetDefaultValue for any
 * field that is absent or null. A null JObject skips the reads, so every property keeps its type's
 * default.
 */
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.ProcessDefinitions.FormsPD
{
    [Component(0)]
    public class FormState
    {
        public FormState() 
        {
            InitializeComponent();
        }

        public FormState(ComponentController controller, object parent, JObject jsonObject)
        {
            if (jsonObject != null)
            {
                id = ((dynamic)jsonObject).id != null ? ((dynamic)jsonObject).id : GetDefaultValue("id");
                name = ((dynamic)jsonObject).name != null ? ((dynamic)jsonObject).name : GetDefaultValue("name");
                // A missing makeDefault becomes false through GetDefaultValue, since bool is a
                // value type.
                makeDefault = ((dynamic)jsonObject).makeDefault != null ? ((dynamic)jsonObject).makeDefault : GetDefaultValue("makeDefault");
            }
            else
            {
                InitializeComponent();
            }
        }

        #region Component Level Code
        /////////////////////////////////
        /// Write any component specific code here that will not be overwritten by the generation tool.
        /// Please note, that all code should be in the partial class if possible.
        /////////////////////////////////

        #endregion

        #region Generated Code
        /////////////////////////////////
        /// Auto generated code goes here.
        /////////////////////////////////

        private void InitializeComponent()
        {

        }

        /// <summary>
        /// Finds the named property by reflection and returns its type's zero value: false for
        /// bool, or null for reference types such as string.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            var type = GetType().GetProperty(propName).PropertyType;
            return type.IsValueType ? System.Activator.CreateInstance(type) : null;
        }


        public string id { get; set; }

        public string name { get; set; }

        public bool makeDefault { get; set; }

        #endregion
    }
}
