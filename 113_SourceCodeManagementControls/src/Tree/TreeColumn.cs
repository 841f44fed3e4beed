using System.Windows.Forms;

namespace SourceCode.Management.Controls.Tree
{
    /// <summary>
    /// A column of a tree view: its header, width and sort direction. Node controls name the
    /// column they draw in (NodeControl.ParentColumn).
    /// </summary>
    public class TreeColumn
    {
        private int _width = 50;

        public string Header { get; set; }

        public string TooltipText { get; set; }

        public SortOrder SortOrder { get; set; }

        public int MinColumnWidth { get; set; }

        /// <summary>
        /// The width, never below MinColumnWidth.
        /// </summary>
        public int Width
        {
            get { return _width; }
            set { _width = value < MinColumnWidth ? MinColumnWidth : value; }
        }

        public bool IsVisible { get; set; } = true;

        public int Index { get; internal set; } = -1;
    }
}
