using System.Drawing;

namespace SourceCode.Management.Controls.Tree.NodeControls
{
    /// <summary>
    /// A cell that shows the node's text, with its tooltip, colour and hyperlink look read from
    /// the node's properties named here.
    /// </summary>
    public class NodeTextBox : NodeControl
    {
        public bool IncrementalSearchEnabled { get; set; }

        public string TooltipTextPropertyName { get; set; }

        public string ForeColorPropertyName { get; set; }

        public string IsHyperlinkPropertyName { get; set; }

        public StringTrimming Trimming { get; set; }

        public bool TrimMultiLine { get; set; }

        public bool UseHandCursor { get; set; }

        public Font Font { get; set; }

        public Color ForeColor { get; set; } = SystemColors.ControlText;

        public string GetLabel(TreeNodeAdv node)
        {
            var value = GetValue(node);
            return value == null ? string.Empty : value.ToString();
        }

        public string GetToolTip(TreeNodeAdv node)
        {
            return GetPropertyValue(node, TooltipTextPropertyName) as string;
        }

        /// <summary>
        /// The node's own colour where it names one, else the cell's.
        /// </summary>
        public Color GetForeColor(TreeNodeAdv node)
        {
            var value = GetPropertyValue(node, ForeColorPropertyName);
            return value is Color ? (Color)value : ForeColor;
        }

        public bool IsHyperlink(TreeNodeAdv node)
        {
            return GetPropertyValue(node, IsHyperlinkPropertyName) as bool? == true;
        }
    }
}
