/*
 * Builds a list of checkboxes, one per AddItem call, and turns the checked ones into a single
 * string joined by the delimiter given to the constructor. Setting that string checks the boxes
 * whose text matches each part. Every item's ValueChanged is forwarded as the list's own
 * ValueChanged, and during drag and drop the control claims the drag while the pointer is inside
 * its bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer
{
    public partial class CheckBoxListControl : UserControl, DragDrop.IDragDrop
    {
        string _listDelimiter = null;

        #region Properties

        /// <summary>
        /// Example with delimiter ";" and items A, B, C where A and C are checked: get returns
        /// "A;C", and with nothing checked it returns an empty string.
        /// </summary>
        public string SelectedItemData 
        {
            get
            {
                List<string> _items = new List<string>();
                foreach (CheckBoxListItemControl item in ItemsStack.Children)
                {
                    if (item.IsSelected) _items.Add(item.Value);
                }
                return string.Join(_listDelimiter, _items);
            }
            set
            {
                // Matching boxes are checked but none is cleared, so call ClearValues first to
                // replace a selection. IsChecked is set directly, bypassing IsSelected and its
                // ValueChanged raise. Parts that match no item are ignored.
                foreach (string newValue in value.Split(new string[] { _listDelimiter },StringSplitOptions.None))
                {
                    foreach (CheckBoxListItemControl item in ItemsStack.Children)
                    {
                        if (item.Value == newValue) item.Selection.IsChecked = true;
                    }
                }
            }

        }

        #endregion

        #region Event Handlers

        public event RoutedEventHandler ValueChanged;
        
#endregion

        #region Methods

        public void ClearValues()
        {
            foreach (CheckBoxListItemControl item in ItemsStack.Children)
            {
                item.Selection.IsChecked = false;
            }
        }

        #endregion

        #region constructors

        public CheckBoxListControl(string listDelimiter)
        {
            InitializeComponent();
            _listDelimiter = listDelimiter;
        }

        #endregion

        public void AddItem(string text)
        {
            CheckBoxListItemControl _item = new CheckBoxListItemControl(this, text);
            _item.ValueChanged += _checkBoxItem_ValueChanged;
            ItemsStack.Children.Add(_item);
        }

        /// <summary>
        /// Re-raises with the list as sender and null args, so listeners cannot tell which item
        /// changed.
        /// </summary>
        void _checkBoxItem_ValueChanged(object sender, RoutedEventArgs e)
        {
            if (ValueChanged != null) this.ValueChanged(this, null);
        }

        public DragDrop.IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            Point senderPoint = e.GetPosition(this);
            // The point is relative to this control, so a pointer at (10, 5) inside a 200 by 100
            // control returns this. The left and top edges at 0 count as outside, while the bottom
            // edge counts as inside.
            if (senderPoint.X > 0 && senderPoint.X < this.ActualWidth && senderPoint.Y > 0 && senderPoint.Y <= this.ActualHeight)
            {
                return this;
            }
            else
            {
                return null;
            }
        }

        private bool _isdisposed;
        public bool IsDisposed
        {
            get
            {
                return _isdisposed;
            }
        }

        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {

        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {
        }

    }
}
