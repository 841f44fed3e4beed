/*
 * Chooses the row template for the logic column: a FilterItem whose Logic has no value gets
 * EmptyTemplate, and everything else, including objects that are not FilterItems, gets
 * ComboBoxTemplate.
 */
using System.Windows.Controls;
using System.Windows;

namespace SourceCode.Workflow.Wizards.SmartObjects.Filter
{
    public class LogicalSelector : DataTemplateSelector
    {
        public DataTemplate EmptyTemplate { get; set; }
        public DataTemplate ComboBoxTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is FilterItem)
            {
                if (!((FilterItem)item).Logic.HasValue)
                    return EmptyTemplate;
            }

            return ComboBoxTemplate;
        }
    }
}
