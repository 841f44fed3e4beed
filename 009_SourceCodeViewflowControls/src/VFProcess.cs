/*
 * Canvas that hosts a process diagram's activities and connector lines and keeps its own Width and
 * Height equal to the extent of its children. The constructor creates the Lines and Activities
 * lists and stores the same instances in both the private fields and the dependency properties, so
 * items added through either one land in a single list. After each layout pass,
 * VFProcess_LayoutUpdated takes the largest Top plus height and the largest Left plus width over
 * all children.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;

namespace SourceCode.Viewflow.Controls
{
    public class VFProcess : Canvas
    {
        public static readonly DependencyProperty DisplayNameProperty =
            DependencyProperty.Register("DisplayName", typeof(object), typeof(VFProcess), null);

        public static readonly DependencyProperty ActivitiesProperty =
            DependencyProperty.Register("Activities", typeof(List<VFActivity>), typeof(VFProcess), null);

        public static readonly DependencyProperty LinesProperty =
            DependencyProperty.Register("Lines", typeof(List<VFLine>), typeof(VFProcess), null);

        private List<VFLine> _lines;
        private List<VFActivity> _activities;

        public VFProcess()
        {
            this._lines = new List<VFLine>();
            this._activities = new List<VFActivity>();
            this.Lines = this._lines;
            this.Activities = this._activities;

            this.LayoutUpdated += new EventHandler(VFProcess_LayoutUpdated);
        }
        /// <summary>
        /// The size starts at 0 by 0, so an empty canvas collapses to zero and children at negative
        /// offsets cannot push it below zero. For example, a child at Top 100 rendered 40 high and
        /// another at Top 20 rendered 200 high give a Height of 220.
        /// </summary>
        void VFProcess_LayoutUpdated(object sender, EventArgs e)
        {
            Size size = new Size(0d, 0d);

            try
            {
                foreach (UIElement child in Children)
                {
                    if (child.RenderSize.Height + (double)child.GetValue(Canvas.TopProperty) > size.Height)
                    {
                        size.Height = child.RenderSize.Height + (double)child.GetValue(Canvas.TopProperty);
                    }

                    if (child.RenderSize.Width + (double)child.GetValue(Canvas.LeftProperty) > size.Width)
                    {
                        size.Width = child.RenderSize.Width + (double)child.GetValue(Canvas.LeftProperty);
                    }
                }
                
                // This runs after every layout pass, so the size follows children that move or
                // resize later.
                this.Height = size.Height;
                this.Width = size.Width;
                
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                size = Size.Empty;
            }
        }

        #region Properties

        public List<VFActivity> Activities
        {
            get
            {
                return (List<VFActivity>)GetValue(ActivitiesProperty);
            }
            set
            {
                SetValue(ActivitiesProperty, value);
            }
        }
        public List<VFLine> Lines
        {
            get
            {
                return (List<VFLine>)GetValue(LinesProperty);
            }
            set
            {
                SetValue(LinesProperty, value);
            }
        }

        #endregion

        public override void OnApplyTemplate()
        {
            try
            {
                base.OnApplyTemplate();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
