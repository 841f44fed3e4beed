/*
 * Defines a ListView subclass that re-exposes scroll changes through its own ScrollChanged event.
 * Its static constructor makes WPF resolve the default style keyed by FilterListView rather than
 * ListView's.
 */
using System.Windows;
using System.Windows.Controls;
using SourceCode.SmartObjects.Authoring;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.Filters;

namespace SourceCode.Workflow.Wizards.SmartObjects.Filter
{
    public class FilterListView : ListView
    {
        static FilterListView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FilterListView),
                new FrameworkPropertyMetadata(typeof(FilterListView)));
        }

          private ScrollViewer _scroller = null;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        /// <summary>
        /// Forwards the original event args with this control as sender.
        /// </summary>
        private void Scroller_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (ScrollChanged != null)
                ScrollChanged(this, e);
        }

        public event ScrollChangedEventHandler ScrollChanged;
    }
}
