using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SourceCode.Management.Controls.Tree.NodeControls
{
    /// <summary>
    /// A cell that shows and sets the node's check state. Before rows get a new state,
    /// CheckStateChanging lets a handler apply the state itself and cancel the plain setting.
    /// </summary>
    public class NodeCheckBox : NodeControl
    {
        public event EventHandler<CheckStateEventArgs> CheckStateChanging;

        public bool EditEnabled { get; set; }

        public string CheckboxEnabledPropertyName { get; set; }

        public CheckState GetCheckState(TreeNodeAdv node)
        {
            var value = GetValue(node);
            if (value is CheckState)
                return (CheckState)value;
            return value as bool? == true ? CheckState.Checked : CheckState.Unchecked;
        }

        /// <summary>
        /// Whether the row shows a check box; a node that names no such property has one.
        /// </summary>
        public bool IsCheckboxEnabled(TreeNodeAdv node)
        {
            return string.IsNullOrEmpty(CheckboxEnabledPropertyName) || GetPropertyValue(node, CheckboxEnabledPropertyName) as bool? == true;
        }

        public void SetCheckState(IEnumerable<TreeNodeAdv> nodes, CheckState state)
        {
            var list = nodes.Where(IsCheckboxEnabled).ToList();
            if (!EditEnabled || list.Count == 0)
                return;
            var args = new CheckStateEventArgs(list.Select(GetPath).ToList(), state);
            CheckStateChanging?.Invoke(this, args);
            if (args.Cancelled)
                return;
            foreach (var node in list)
            {
                var value = GetValue(node);
                SetValue(node, value is bool ? (object)(state == CheckState.Checked) : state);
            }
        }

        private static TreePath GetPath(TreeNodeAdv node)
        {
            var path = new List<object>();
            for (var n = node; n != null && n.Parent != null; n = n.Parent)
                path.Insert(0, n.Tag);
            return new TreePath(path.ToArray());
        }
    }
}
