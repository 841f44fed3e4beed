/*
 * A TreeView subclass with no behavior beyond an empty constructor.
 */
using SourceCode.Workflow.WizardFramework;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace SourceCode.Workflow.Plugins.UI
{
    public class LoadingItem : TreeView
    {
        public LoadingItem()
        {

        }
    }
}
