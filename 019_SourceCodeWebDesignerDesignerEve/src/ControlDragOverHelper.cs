/*
 * Decides whether a drag is over a drop target and, if so, hands it to a
 * WatermarkExpressionBuilder. Both overloads test the pointer against the target's own bounds and
 * return null when it is outside. The second overload also accepts only ContextRuleTemplate data
 * of type System.DateTime and then swaps the date picker for the expression builder.
 */
using System.Windows.Input;

using Sourcecode.WebDesigner.Designer.DragDrop;
using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;

using SourceCode.WebDesigner.Designer.ObjectModel;

namespace SourceCode.WebDesigner.Designer.Events.Controls
{
    public static class ControlDragOverHelper
    {
        public static IDragDrop ControlDragOver(WatermarkExpressionBuilder control, object dragData, MouseEventArgs e)
        {
            IDragDrop result = null;
            // Make sure we are dragging over the expression box.
            System.Windows.Point pt = e.GetPosition(control);
            // Left and top edges are excluded but the bottom edge is included: with width 100 and
            // height 20, x = 100 is outside while y = 20 is inside.
            if (pt.X > 0 && pt.X < control.ActualWidth && pt.Y > 0 && pt.Y <= control.ActualHeight)
            {
                result = control.OnDragOver(dragData, e);
            }
            return result;
        }

        public static IDragDrop ControlDragOver(DateTimePickerControl dateTimePicker, WatermarkExpressionBuilder expressionBuilder, object dragData, MouseEventArgs e)
        {
            IDragDrop result = null;
            System.Windows.Point pt = e.GetPosition(dateTimePicker);
            if (pt.X > 0 && pt.X < dateTimePicker.ActualWidth && pt.Y > 0 && pt.Y <= dateTimePicker.ActualHeight)
            {
                // show additional pane
                ContextRuleTemplate template = dragData as ContextRuleTemplate;
                // ToLower makes the type check case-insensitive, so "System.DateTime" matches; any
                // other data returns null and leaves both controls as they were.
                if (template == null || template.Type.ToLower() != "system.datetime")
                    return null;

                // The builder is made visible and the picker hidden before the builder handles the
                // drag, and this swap is not undone here.
                expressionBuilder.Visibility = System.Windows.Visibility.Visible;
                dateTimePicker.Visibility = System.Windows.Visibility.Collapsed;
                
                result = expressionBuilder.OnDragOver(dragData, e);
            }
            return result;
        }
    }
}
