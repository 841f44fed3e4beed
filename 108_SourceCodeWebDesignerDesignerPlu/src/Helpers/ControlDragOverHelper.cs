/*
 * Decides whether a drag that is moving over an expression builder or a date-time picker should be
 * handed to that builder's own drag-over logic. Each overload first tests the mouse position
 * against the target's rendered size and returns null when the pointer is outside. The date-time
 * overload also checks the dragged item, and for a matching item it swaps which of the two
 * controls is visible before delegating. The result is whatever metadata the expression builder
 * reports, or null when the drag is not taken.
 */
namespace SourceCode.WebDesigner.DesignerPlugin.General.Helpers
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using SourceCode.WebDesigner.DesignerPlugin.General.Controls;
    using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;
    using Sourcecode.WebDesigner.Designer.DragDrop;
    using SourceCode.WebDesigner.Designer.ObjectModel;

    public static class ControlDragOverHelper
    {
        #region ControlDragOver

        /// <summary>
        /// Controls the drag over.
        /// </summary>
        /// <param name="control">The control.</param>
        /// <param name="dragData">The drag data.</param>
        /// <param name="e">The MouseEventArgs instance containing the event data.</param>
        /// <returns>The dropped data meta data.</returns>
        public static IDragDrop ControlDragOver(WatermarkExpressionBuilder control, object dragData, MouseEventArgs e)
        {
            IDragDrop retVal = null;
            // The position is taken relative to the control, so the bounds check below compares
            // against its own ActualWidth and ActualHeight.
            Point p = e.GetPosition(control);

            // Zero on either axis counts as outside, and so does X equal to ActualWidth, but Y
            // equal to ActualHeight counts as inside.
            if ((p.X > 0 && p.X < control.ActualWidth) &&
                (p.Y > 0 && p.Y <= control.ActualHeight))
            {
                retVal = control.OnDragOver(dragData, e);
            }

            return retVal;
        }

        /// <summary>
        /// The same bounds test is made against the picker, but the drag is always handed to the
        /// paired expression builder.
        /// </summary>
        public static IDragDrop ControlDragOver(DateTimePickerControl dateTimePicker, WatermarkExpressionBuilder expressionBuilder, object dragData, MouseEventArgs e)
        {
            IDragDrop retVal = null;
            Point p = e.GetPosition(dateTimePicker);

            if ((p.X > 0 && p.X < dateTimePicker.ActualWidth) &&
                (p.Y > 0 && p.Y <= dateTimePicker.ActualHeight))
            {
                // Anything other than a context rule template is refused even when the pointer is
                // over the picker.
                if (!(dragData is ContextRuleTemplate))
                {
                    return null;
                }

                // The type name is lower-cased before comparing, so "System.DateTime" and
                // "SYSTEM.DATETIME" both match.
                if ((dragData as ContextRuleTemplate).Type.ToLower() != "system.datetime")
                {
                    return null;
                }

                // The builder is shown and the picker collapsed before delegating, so that the
                // dropped value lands in the visible builder.
                expressionBuilder.Visibility = System.Windows.Visibility.Visible;
                dateTimePicker.Visibility = System.Windows.Visibility.Collapsed;

                return expressionBuilder.OnDragOver(dragData, e);
            }

            return retVal;
        }

        #endregion ControlDragOver
    }
}
