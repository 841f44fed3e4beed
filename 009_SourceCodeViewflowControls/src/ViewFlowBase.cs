/*
 * Base control for diagram elements. It gives each element a StartDate and the standard dispose
 * pattern, and adds a comparer that orders elements by StartDate.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;

namespace SourceCode.Viewflow.Controls
{
    public class ViewFlowBase : Control, IDisposable
    {
        public static readonly DependencyProperty StartDateProperty = DependencyProperty.Register("StartDate", typeof(DateTime), typeof(ViewFlowBase), null);

        #region Properties
        
        public DateTime StartDate
        {
            get
            {
                return (DateTime)GetValue(StartDateProperty);
            }
            set
            {
                SetValue(StartDateProperty, value);
            }
        }
        
        #endregion

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Empty hook for subclasses to override. Dispose passes true and the finalizer passes
        /// false.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        ~ViewFlowBase()
        {
            Dispose(false);
        }
    }

    public class ViewFlowBaseComparer : IComparer<ViewFlowBase>
    {
        /// <summary>
        /// An earlier StartDate sorts first. If either argument is null the result is 1, so x ranks
        /// after y, even when both are null.
        /// </summary>
        public int Compare(ViewFlowBase x, ViewFlowBase y)
        {
            int i = 1;
            if (x != null && y != null)
            {
                i = x.StartDate.CompareTo(y.StartDate);
            }
            return i;
        }
    }
}
