/*
 * Subclasses ContextMenu so that default style lookup uses its own type, letting a theme style
 * keyed by K2ContextMenu apply.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
namespace SourceCode.Workflow.WizardFramework.Controls
{
    public class K2ContextMenu : ContextMenu
    {
        static K2ContextMenu()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(K2ContextMenu), new FrameworkPropertyMetadata(typeof(K2ContextMenu)));
        }
        public K2ContextMenu()
        {
        }
    }
}
