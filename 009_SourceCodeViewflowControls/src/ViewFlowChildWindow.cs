/*
 * ChildWindow whose constructor sets DefaultStyleKey to its own type, so the theme style keyed by
 * ViewFlowChildWindow supplies its look.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace SourceCode.Viewflow.Controls
{
    public class ViewFlowChildWindow : ChildWindow
    {
        public ViewFlowChildWindow() : base()
        {
            try
            {
                this.DefaultStyleKey = typeof(ViewFlowChildWindow);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
