using System;
using System.Windows;
using System.Windows.Media;
using SourceCode.WebDesigner.Designer.ObjectModel;
namespace SourceCode.WebDesigner.DesignerPlugin.Forms.Helpers
{
    public static class ExstentionMethods
    {
        /// <summary>
        /// Walks up the visual tree one parent at a time and returns the nearest ancestor of type
        /// T, or null when the root is reached first. The child itself is never tested.
        /// </summary>
        public static T FindParent<T>(this FrameworkElement child) where T : FrameworkElement
        {
            var parent = VisualTreeHelper.GetParent(child) as FrameworkElement;

            if (parent == null) return null;

            if (parent is T) return parent as T;

            return parent.FindParent<T>();
        }
        /// <summary>
        /// Returns the value of the ExtraData property at the 
        /// passed index.  If the index is out of range it returns NULL
        /// </summary>
        public static string GetExtraDataValue(this ContextRuleTemplate @this, int index)
        {
            // ExtraData holds pipe-separated values, so "a|b|c" at index 1 gives "b".
            string[] data = @this.ExtraData.Split('|');
            if (data.Length > 0 && index > -1 && index < data.Length)
                return data[index];
            return null;
        }
    }
}
