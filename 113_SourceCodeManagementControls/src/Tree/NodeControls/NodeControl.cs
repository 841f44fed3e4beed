using System.Reflection;

namespace SourceCode.Management.Controls.Tree.NodeControls
{
    /// <summary>
    /// A cell of a tree view row: it shows, in its column, the value that the row's node holds
    /// under DataPropertyName.
    /// </summary>
    public abstract class NodeControl
    {
        public TreeColumn ParentColumn { get; set; }

        public int LeftMargin { get; set; }

        public VerticalAlignment VerticalAlign { get; set; } = VerticalAlignment.Center;

        public string DataPropertyName { get; set; }

        /// <summary>
        /// The value of the named property of the node's model object; null when either is missing.
        /// </summary>
        public virtual object GetValue(TreeNodeAdv node)
        {
            return GetPropertyValue(node, DataPropertyName);
        }

        public virtual void SetValue(TreeNodeAdv node, object value)
        {
            var property = FindProperty(node, DataPropertyName);
            if (property != null && property.CanWrite)
                property.SetValue(node.Tag, value, null);
        }

        protected static object GetPropertyValue(TreeNodeAdv node, string propertyName)
        {
            var property = FindProperty(node, propertyName);
            return property == null ? null : property.GetValue(node.Tag, null);
        }

        private static PropertyInfo FindProperty(TreeNodeAdv node, string propertyName)
        {
            if (node == null || node.Tag == null || string.IsNullOrEmpty(propertyName))
                return null;
            return node.Tag.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
        }
    }
}
