/*
 * A yes/no picker built from two options, chkTrue and chkFalse, placed in one group so that
 * checking one clears the other. Both the Value setter and the options' click handlers raise
 * ValueChanged, so listeners hear code and user changes alike. As a drag-drop target it claims a
 * drag only while the pointer is inside its own bounds, and leave and drop do nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Sourcecode.WebDesigner.Designer.DragDrop;
using System.Windows.Input;
using System.ServiceModel;
using SourceCode.WebDesigner.Designer;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Controls
{
    public partial class BooleanControl : UserControl, IDragDrop
    {
        private bool _isDisposed = false;

        /// <summary>
        /// Each parameterless instance gets a fresh GUID as its group name, so two BooleanControls
        /// on one screen do not clear each other's choice.
        /// </summary>
        public BooleanControl() : this(Guid.NewGuid().ToString())
        {}

        public BooleanControl(string id)
        {
            InitializeComponent();
            // Both options must share the same id to exclude each other; the captions come from
            // the plugin resources and can be replaced through ContentTrue and ContentFalse.
            chkFalse.GroupName = id;
            chkTrue.GroupName = id;
            chkFalse.Content = global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.BooleanFalseValue;
            chkTrue.Content = global::SourceCode.WebDesigner.DesignerPlugin.General.Resources.BooleanTrueValue;
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        public object ContentTrue
        {
            // The caption always comes back as a string, even when an object such as an element
            // was assigned.
            get { return chkTrue.Content.ToString(); }
            set { chkTrue.Content = value; }
        }

        public object ContentFalse
        {
            get { return chkFalse.Content.ToString(); }
            set { chkFalse.Content = value; }
        }

        #region IDragDrop Members

        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {

            // The position is relative to this control. X must lie strictly between 0 and
            // ActualWidth, while Y may equal ActualHeight, so with a width of 100 a pointer at X
            // 100 gets null.
            Point m = e.GetPosition(this);
            if (m.X > 0 && m.X < this.ActualWidth && m.Y > 0 && m.Y <= this.ActualHeight)
            {
                return this;
            }
            return null;

        }

        public event RoutedEventHandler ValueChanged;
        public bool Value
        {
            get
            {
                // Only the true option is read, so the result is false whenever chkTrue is
                // unchecked.
                return chkTrue.IsChecked.Value;
            }
            set
            {
                // ValueChanged fires on every set, even when the value is unchanged, and passes
                // null arguments, unlike the click handlers.
                if (value)
                {
                    chkTrue.IsChecked = true;
                    if (ValueChanged != null)
                        ValueChanged(this, null);
                }
                else
                {
                    chkFalse.IsChecked = true;
                    if (ValueChanged != null)
                        ValueChanged(this, null);
                }

            }
        }

        private void chkFalse_Click(object sender, RoutedEventArgs e)
        {
            if (ValueChanged != null)
                ValueChanged(this, e);
        }

        private void chkTrue_Click(object sender, RoutedEventArgs e)
        {
            if (ValueChanged != null)
                ValueChanged(this, e);
        }

        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {
        }

        #endregion


    }
}
