/*
 * Shows a clickable row inside a shared StackPanel with a title, a description tooltip and a
 * 16-pixel icon chosen by type code. Hover storyboards play only while the row is unselected. A
 * left click runs SelectItem, which clears the first selected row among the panel's children and
 * then selects this one. Each change to IsSelected toggles the selection rectangle and writes the
 * changed row into the panel's Tag.
 */
namespace SourceCode.WebDesigner.Designer.Events.CRM.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;
    using MouseEventArgs = System.Windows.Input.MouseEventArgs;
    using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;
    using Sourcecode.WebDesigner.Designer.WizardIcons;
    
    public partial class EntityItemControl : UserControl, IDisposable
    {
        // The view's hover storyboards, which WPF keeps in the resources and gives no field.
        private System.Windows.Media.Animation.Storyboard MouseEnterAnimation { get { return (System.Windows.Media.Animation.Storyboard)Resources["MouseEnterAnimation"]; } }
        private System.Windows.Media.Animation.Storyboard MouseLeaveAnimation { get { return (System.Windows.Media.Animation.Storyboard)Resources["MouseLeaveAnimation"]; } }

        private StackPanel _parent;
        private bool _isSelected = false;

        public EntityItemControl(string heading, string description, string id, StackPanel parent, string CRMTypeCode)
        {
            InitializeComponent();

            Title.Text = heading;
            Description.Text = description;
            Id = id;
            _parent = parent;

            // The icon name is built from the type code, so a code of "account" loads
            // "ico_16_account.png".
            Icon.Content = new ServerWizardIcon("ico_16_" + CRMTypeCode + ".png", Sourcecode.WebDesigner.Designer.ServerWizardIconSizes.s16);

            ToolTipService.SetToolTip(Description,description);
        }

        public string Id { get; set; }
        public bool IsSelected {
            get
            {
                return _isSelected;
            }
            set
            {
                // Setting the current value again does nothing, so neither the animation nor the
                // Tag write runs.
                if (value != _isSelected)
                {
                    _isSelected = value;
                    SelectionRectangle.Visibility = _isSelected ? Visibility.Visible : Visibility.Collapsed;

                    if (_isSelected == false)
                    {
                        // Hover animations were skipped while selected, so the leave storyboard
                        // plays here on deselection.
                        MouseLeaveAnimation.Begin();
                    }
                    ((FrameworkElement)_parent).Tag = this;
                }
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            _parent = null;
        }
        #endregion

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            if(_isSelected == false)
            {
                MouseEnterAnimation.Begin();
            }
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_isSelected == false)
            {
                MouseLeaveAnimation.Begin();
            }
        }
        
        private void SelectItem()
        {
            // Every child is cast to EntityItemControl, so the panel must hold only these rows.
            foreach (EntityItemControl item in _parent.Children)
            {
                if (item.IsSelected == true)
                {
                    item.IsSelected = false;
                    // Selection always goes through here, so at most one row is selected and the
                    // search can stop at the first.
                    break;
                }
            }

            // This runs after the deselect, so the panel's Tag ends up holding this row, not the
            // old one.
            IsSelected = true;
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SelectItem();
        }

    }
}
