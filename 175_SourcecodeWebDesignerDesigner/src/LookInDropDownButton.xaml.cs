/*
 * A drop-down button that lists search destination types taken from XML elements and passes the
 * chosen one to the control that owns it. SetSearchOptions must supply the elements and SetParent
 * the owner before the button is clicked. A click builds a fresh list popup in which each
 * element's attributes and value are packed into the item tag. Choosing an item closes the popup
 * and calls SetSearchType on the owner, and the popup's Closed handler then unhooks the handlers
 * and disposes the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using Sourcecode.WebDesigner.Designer.MVC;
using System.Xml.Linq;

namespace Sourcecode.WebDesigner.Designer
{
    public partial class LookInDropDownButton : UserControl, IDropdownParent
    {
        private IEnumerable<XElement> _destinationTypes = null;
        private Popup _popUp = null;
        /// <summary>
        /// Holds either a LookInControl or an ActivityWhoControl; the selection handler treats
        /// anything that is not a LookInControl as an ActivityWhoControl.
        /// </summary>
        private object _lookInControlParent = null;

        public LookInDropDownButton()
        {
            InitializeComponent();
        }

        public void SetSearchOptions(IEnumerable<XElement> destinationTypes)
        {
            _destinationTypes = destinationTypes;
        }

        public void CancelDropdown()
        {
            if (_popUp != null)
            {
                // Closing the popup raises its Closed event, whose handler from the click method
                // cleans up the list.
                _popUp.IsOpen = false;
            }
        }

        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            OnClickAnimation.Begin();

            DropDownListControl lb = new DropDownListControl(true, this);
            lb.Width = this.ActualWidth;
            foreach (XElement xe in _destinationTypes)
            {
                // Tag is "Type,Label,Value,ExtraData"; the selection handler splits it on commas
                // and reads index 3.
                lb.AddItem(xe.Value, xe.Attributes().Single(tmp => tmp.Name == "Type").Value + "," + xe.Attributes().Single(tmp => tmp.Name == "Label").Value +
                    "," + xe.Value + "," + xe.Attributes().Single(tmp => tmp.Name == "ExtraData").Value);
            }
            // Each click creates a new list and popup, and _popUp always refers to the most recent
            // one.
            _popUp = Page.MainPage.ShowPopup(lb, this, false, PopupAnimations.Slide, new Point(0.0d, 0.0d));
            // Declared as null first so the anonymous method can refer to itself.
            EventHandler del = null;
            del = delegate(object a, EventArgs b)
            {
                ClickElseAnimation.Begin();
                _popUp.IsOpen = false;
                // The tag is read back by position, so its parts must not themselves contain
                // commas. The value is passed as the first argument, followed by the type, label
                // and extra data.
                string[] vals = (lb.SelectedItem.Tag as string).Split(new char[]{','});
                if (_lookInControlParent is LookInControl)
                {
                    (_lookInControlParent as LookInControl).SetSearchType(vals[2], vals[0], vals[1], vals[3]);
                }
                else
                {
                    (_lookInControlParent as ActivityWhoControl).SetSearchType(vals[2], vals[0], vals[1], vals[3]);
                }
                // The list item text is the element's value, and LINQ's Single throws unless the
                // element has exactly one Type, Label and ExtraData attribute.
                del = null;
            };
            lb.ItemSelected += del;

            EventHandler del2 = null;
            del2 = delegate(object a, EventArgs b)
            {
                // Runs once the popup closes, whether through a selection or CancelDropdown, and
                // removes both handlers so neither the list nor the popup is still referenced.
                lb.ItemSelected -= del;
                lb.Dispose();
                lb = null;
                _popUp.Closed -= del2;
                _popUp = null;
                del2 = null;
            };
            _popUp.Closed += del2;
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            MouseOverAnimation.Begin();
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            MouseLeaveAnimation.Begin();
        }

        internal void SetParent(LookInControl lookInControl)
        {
            _lookInControlParent = lookInControl;
        }

        internal void SetParent(ActivityWhoControl lookInControl)
        {
            _lookInControlParent = lookInControl;
        }
    }
}
