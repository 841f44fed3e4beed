/*
 * Holds the drawing data for one link (colour, the two port ids, path, label position and label
 * offsets), filled from a JSON object. The JSON constructor reads each field by key through
 * dynamic access. Any field whose key is absent gets its property type's default from
 * GetDefaultValue, which looks the type up by reflection. Without JSON, every property keeps its
 * default.
 */
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process
{
    [Component(-2)]
    public class ArtefactLinkUI : ArtefactUI
    {
        /// <summary>
        /// Kept out of JSON output so the owning object is not written into the link's own data.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        public ArtefactLinkUI()
        {
            InitializeComponent();
        }

        public ArtefactLinkUI(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            if (jsonObject != null)
            {
                // Each line uses the JSON value when the key is present and the type default
                // otherwise; for example, a missing labelX gives 0, a missing showLabel gives
                // false and a missing color gives null.
                color = ((dynamic)jsonObject).color != null ? ((dynamic)jsonObject).color : GetDefaultValue("color");
                fromPortId = ((dynamic)jsonObject).fromPortId != null ? ((dynamic)jsonObject).fromPortId : GetDefaultValue("fromPortId");
                toPortId = ((dynamic)jsonObject).toPortId != null ? ((dynamic)jsonObject).toPortId : GetDefaultValue("toPortId");
                customPath = ((dynamic)jsonObject).customPath != null ? ((dynamic)jsonObject).customPath : GetDefaultValue("customPath");
                path = ((dynamic)jsonObject).path != null ? ((dynamic)jsonObject).path : GetDefaultValue("path");
                labelX = ((dynamic)jsonObject).labelX != null ? ((dynamic)jsonObject).labelX : GetDefaultValue("labelX");
                labelY = ((dynamic)jsonObject).labelY != null ? ((dynamic)jsonObject).labelY : GetDefaultValue("labelY");
                showLabel = ((dynamic)jsonObject).showLabel != null ? ((dynamic)jsonObject).showLabel : GetDefaultValue("showLabel");
                labelOffsetX = ((dynamic)jsonObject).labelOffsetX != null ? ((dynamic)jsonObject).labelOffsetX : GetDefaultValue("labelOffsetX");
                labelOffsetY = ((dynamic)jsonObject).labelOffsetY != null ? ((dynamic)jsonObject).labelOffsetY : GetDefaultValue("labelOffsetY");
                customLabelOffset = ((dynamic)jsonObject).customLabelOffset != null ? ((dynamic)jsonObject).customLabelOffset : GetDefaultValue("customLabelOffset");
            }
            else
            {
                // InitializeComponent has an empty body, so a link built without JSON keeps every
                // property at its type default.
                InitializeComponent();
            }
        }

        private void InitializeComponent()
        {

        }

        private object GetDefaultValue(string propName)
        {
            // The name must exactly match a public property of the runtime type, because
            // GetProperty returns null for an unknown name and the next access then throws.
            var type = GetType().GetProperty(propName).PropertyType;
            if (type.IsValueType)
            {
                // Value types get their zero value, such as 0 for int and false for bool;
                // reference types such as string fall through to null.
                return System.Activator.CreateInstance(type);
            }
            return null;
        }

        /// <summary>
        /// These property names match the JSON keys the constructor reads.
        /// </summary>
        public string color { get; set; }
        public string fromPortId { get; set; }
        public string toPortId { get; set; }
        public bool customPath { get; set; }
        public string path { get; set; }
        public int labelX { get; set; }
        public int labelY { get; set; }
        public bool showLabel { get; set; }
        public int labelOffsetX { get; set; }
        public int labelOffsetY { get; set; }
        public bool customLabelOffset { get; set; }
    }
}
