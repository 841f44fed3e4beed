/*
 * Models a process line as an ArtefactLinkUI component that keeps a reference to its parent
 * object, kept out of JSON output, and leaves the rest of its state to the base constructor when
 * built from JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process
{
    /// <summary>
    /// Process > Line
    /// </summary>
    [Component(-1)]
    public class LineUI : ArtefactLinkUI
    {
        #region properties
        /// <summary>
        /// Excluded from serialization so that writing the line to JSON does not also write the
        /// object that contains it.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }
        #endregion
        #region Constructors
        public LineUI()
        {
            InitializeComponent();
        }

        public LineUI(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            
            this.parent = parent;
            if (jsonObject == null)
            {
                InitializeComponent();
            }
        }
        #endregion

        private void InitializeComponent()
        {
        }

        /// <summary>
        /// Returns the type default for the named property: a new instance for value types, such as
        /// false for a bool, and null for reference types.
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
