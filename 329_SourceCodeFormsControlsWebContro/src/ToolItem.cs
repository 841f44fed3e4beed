/*
 * Describes one toolbar entry: an id used as the editor tool name and in the default-id JSON, its
 * label, a group number, and flags for default selection and custom handling.
 */
namespace SourceCode.Forms.Controls.Web.ControlPack
{
    using System.Web.Script.Serialization;

    public class ToolItem
    {
        public string referenceId { get; set; }

        public bool isDefault { get; set; }

        public string iconClassName { get; set; }

        public string text { get; set; }

        public int group { get; set; }

        public string toolType { get; set; }

        public string className { get; set; }

        public string title { get; set; }

        public bool hasArrow { get; set; }

        public string displayText { get; set; }

        public bool isCustom { get; set; }
    }
}
